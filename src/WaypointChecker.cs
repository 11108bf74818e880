/*
 * Activates a waypoint when the player comes within 1.5 units while it is on screen, fades it out,
 * and also activates every listed waypoint with a higher index; map waypoints are then removed
 * from the map controller's list.
 */
using UnityEngine;

public class WaypointChecker : MonoBehaviour
{
	private bool canCheck;

	public float checkInterval = 0.1f;

	public float checkTimer = 0.05f;

	public bool activated;

	public FadeToNothing ftn;

	public bool leadPoint;

	public int myIndex;

	public bool trail;

	public bool map;

	private void OnBecameVisible()
	{
		canCheck = true;
	}

	private void OnBecameInvisible()
	{
		canCheck = false;
	}

	private void Update()
	{
		if (!canCheck || activated)
		{
			return;
		}
		checkTimer -= Time.deltaTime;
		if (checkTimer <= 0f)
		{
			checkTimer = checkInterval;
		}
		// The distance is tested only on the frame the timer resets, so roughly once per
		// checkInterval.
		if (checkTimer == checkInterval && Vector2.Distance(Tracker.ST.player.transform.position, base.transform.position) <= 1.5f)
		{
			activated = true;
			if ((bool)ftn)
			{
				ftn.enabled = true;
				ftn.fadeSpeed = 1f;
			}
			if (leadPoint && map)
			{
				Tracker.ST.mapController.CancelMaker();
			}
			CheckOtherWayPoints();
			if (map && myIndex < Tracker.ST.mapController.wayPointList.Count)
			{
				// Removes the entry at position myIndex, guarded against an index past the end of
				// the list.
				Tracker.ST.mapController.wayPointList.RemoveAt(myIndex);
			}
		}
	}

	public void CheckOtherWayPoints()
	{
		// Skips destroyed (null) entries.
		for (int i = Tracker.ST.mapController.wayPointList.Count - 1; i > -1; i--)
		{
			if (!(Tracker.ST.mapController.wayPointList[i] == null) && Tracker.ST.mapController.wayPointList[i].myIndex > myIndex)
			{
				Tracker.ST.mapController.wayPointList[i].activated = true;
				if ((bool)Tracker.ST.mapController.wayPointList[i].ftn)
				{
					Tracker.ST.mapController.wayPointList[i].ftn.enabled = true;
					Tracker.ST.mapController.wayPointList[i].ftn.fadeSpeed = 1f;
				}
			}
		}
	}
}
