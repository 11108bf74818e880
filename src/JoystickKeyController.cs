/*
 * Turns gamepad input, read each frame from the shared key mapper's per-button arrays, into press
 * flags on this UI object, and activates the object when one of its enabled keys fires. Update
 * first returns early while the mapper panel is open, a key is being assigned, the linked button
 * is not interactable, or the object is not highlighted when that is required. It then clears the
 * previous frame's flags, advances the hold timers with a radial progress display, and sets at
 * most one flag through an if/else chain ordered A, B, X, Y, Select, Start. ExecuteThisObject
 * sends a submit to a Button or Toggle, or a pointer-down otherwise, and then refreshes the shared
 * highlighter.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class JoystickKeyController : MonoBehaviour
{

	/// <summary>
	/// When left unassigned, no interactable check is made.
	/// </summary>
	public Button buttonNeeded;
	/// <summary>
	/// These choose which keys can trigger this object; the Pressed flags below are set for any
	/// key, whether or not it is enabled here.
	/// </summary>
	public bool xKey;
	public bool yKey;
	public bool bKey;
	public bool aKey;
	public bool selectKey;
	public bool startKey;

	public bool xKeyPressed;
	public bool yKeyPressed;
	public bool bKeyPressed;
	public bool aKeyPressed;
	public bool selectKeyPressed;
	public bool startKeyPressed;

	public float hAxis;
	public float yAxis;

	public bool usedWASD;

	public bool prepareForUpClick;
	public bool onlyIfSelected;

	public bool repeatOnHold;
	public bool onUp;
	/// <summary>
	/// Counts down in unscaled time while repeatOnHold is set. A fresh press sets it to 0.25, so a
	/// held key fires again once it reaches zero, and it is not reset after a repeat.
	/// </summary>
	public float repeatTimer;

	public float aTimer;
	public float bTimer;
	public float xTimer;
	public float yTimer;
	public float selectTimer;
	public float startTimer;

	/// <summary>
	/// A hold flag means that key fires only after being held for holdTimeNeeded seconds.
	/// </summary>
	public bool aHold;
	public bool bHold;
	public bool xHold;
	public bool yHold;
	public bool selectHold;
	public bool startHold;
	public float holdTimeNeeded = 1.5f; //default used for all buttons for timers;

	/// <summary>
	/// When set, the first activation only moves the highlighter to this object instead of running
	/// it.
	/// </summary>
	public bool selectKeyFirstTime;

	/// <summary>
	/// If any entry is active in the hierarchy, execution is blocked; null entries are skipped.
	/// </summary>
	public List<GameObject> blockedByActive = new List<GameObject> ();

	public bool cancelledByMovement;
	public bool cancelledBySelectMenu;
	/// <summary>
	/// Set by stick movement or the select menu, it swallows the next execution in
	/// ExecuteThisObject.
	/// </summary>
	public bool interrupted;
	
	void Update ()
	{
		//only if in play mode

		if (Tracker.ST.keyMapperController.transform.parent.gameObject.activeSelf)
			return;

		//don't allow any input if assigning key
		if (Tracker.ST.keyMapperController.assigningJoyKey || Tracker.ST.keyMapperController.assigningKeyboardKey)
			return;

		if (buttonNeeded && !buttonNeeded.interactable)
			return;

		if (onlyIfSelected) {
			if (Tracker.ST.buttonHighlighter.myTarget != gameObject)
				return;
		}
	
		if (repeatOnHold) {
			repeatTimer -= Time.unscaledDeltaTime;
		}

		if (cancelledByMovement)
		{
			// A 0.1 dead zone, so slight stick drift does not interrupt.
			if (Mathf.Abs(Tracker.ST.uiJoystickController.hAxis) > 0.1f || Mathf.Abs(Tracker.ST.uiJoystickController.yAxis) > 0.1f)
			{
				interrupted = true;
			}
		}

		if (cancelledBySelectMenu)
		{
			// This is overwritten every frame, so it tracks the menu state rather than latching
			// like the movement case.
			interrupted = Tracker.ST.uiJoystickController.showingAllKeys;
		}

		// Flags for non-hold keys are cleared each frame; a hold key's flag is left alone until
		// its timer reaches holdTimeNeeded.
		if (!aHold || (aHold && aTimer >= holdTimeNeeded))
			aKeyPressed = false;
		if (!bHold || (bHold && bTimer >= holdTimeNeeded))
			bKeyPressed = false;
		if (!xHold || (xHold && xTimer >= holdTimeNeeded))
			xKeyPressed = false;
		if (!yHold || (yHold && yTimer >= holdTimeNeeded))
			yKeyPressed = false;
		if (!selectHold || (selectHold && selectTimer >= holdTimeNeeded))
			selectKeyPressed = false;
		if (!startHold || (startHold && startTimer >= holdTimeNeeded))
			startKeyPressed = false;
		
		// The timer grows only while the key is held; releasing it resets the timer and hides the
		// radial.
		if (aHold && Tracker.ST.keyMapperController.gpadSouth [1]) {
			aTimer += Time.unscaledDeltaTime;
			UpdateRadial (aTimer);
		} else {
			aTimer = 0;
			if (aHold)
				Tracker.ST.radialLoadController.gameObject.SetActive (false);
		}
		
		if (bHold && Tracker.ST.keyMapperController.gpadEast [1]) {
			bTimer += Time.unscaledDeltaTime;
			UpdateRadial (bTimer);
		} else {
			bTimer = 0;
			if (bHold)
				Tracker.ST.radialLoadController.gameObject.SetActive (false);
		}
		
		if (xHold && Tracker.ST.keyMapperController.gpadWest [1]) {
			xTimer += Time.unscaledDeltaTime;
			UpdateRadial (xTimer);
		} else {
			xTimer = 0;
			if (xHold)
				Tracker.ST.radialLoadController.gameObject.SetActive (false);
		}
		
		if (yHold && Tracker.ST.keyMapperController.gpadNorth [1]) {
			yTimer += Time.unscaledDeltaTime;
			UpdateRadial (yTimer);
		} else {
			yTimer = 0;
			if (yHold)
				Tracker.ST.radialLoadController.gameObject.SetActive (false);
		}
		

		// Only the first matching branch runs, so A takes priority over B, and so on down the
		// chain.
		if (!aHold && Tracker.ST.keyMapperController.gpadSouth [0] ||
			(repeatOnHold && repeatTimer <= 0 && Tracker.ST.keyMapperController.gpadSouth [1]) ||
			(aHold && aTimer >= holdTimeNeeded)) {
			
			if (Tracker.ST.keyMapperController.gpadSouth [0]) {
				repeatTimer = 0.25f;
				if (repeatOnHold) //first time specifically do not do since they already clicked it
					return;
			}
			aKeyPressed = true;
			// Resetting the timer means a continued hold must fill the radial again before firing
			// a second time.
			if (aHold && aTimer >= holdTimeNeeded)
				aTimer = 0;
		} else if (!bHold && Tracker.ST.keyMapperController.gpadEast [0] ||
		           (repeatOnHold && repeatTimer <= 0 && Tracker.ST.keyMapperController.gpadEast [1]) ||
		           (bHold && bTimer >= holdTimeNeeded)) {
			
			if (Tracker.ST.keyMapperController.gpadEast [0]) {
				repeatTimer = 0.25f;
			}
			bKeyPressed = true;
			if (bHold && bTimer >= holdTimeNeeded)
				bTimer = 0;
		} else if ((Tracker.ST.keyMapperController.gpadWest [0] ||
		    (repeatOnHold && repeatTimer <= 0 && Tracker.ST.keyMapperController.gpadWest [1])) && !onUp) {
			
			if (Tracker.ST.keyMapperController.gpadWest [0])
				repeatTimer = 0.25f;
			
			xKeyPressed = true;
		} else if ((Tracker.ST.keyMapperController.gpadWest [2] ||
		    (repeatOnHold && repeatTimer <= 0 && Tracker.ST.keyMapperController.gpadWest [1])) && onUp) {
			
			if (Tracker.ST.keyMapperController.gpadWest [0])
				repeatTimer = 0.25f;
			
			xKeyPressed = true;
		} else if ((Tracker.ST.keyMapperController.gpadNorth [0] ||
		    (repeatOnHold && repeatTimer <= 0 && Tracker.ST.keyMapperController.gpadNorth [1])) && !onUp) {
			
			if (Tracker.ST.keyMapperController.gpadNorth [0])
				repeatTimer = 0.25f;
			
			yKeyPressed = true;
		} else if ((Tracker.ST.keyMapperController.gpadNorth [2] ||
		    (repeatOnHold && repeatTimer <= 0 && Tracker.ST.keyMapperController.gpadNorth [1])) && onUp) {
			
			if (Tracker.ST.keyMapperController.gpadNorth [0])
				repeatTimer = 0.25f;
			
			yKeyPressed = true;
		} else if (Tracker.ST.keyMapperController.gpadSelect [0] &&
		    !onUp && !Tracker.ST.keyMapperController.joystickControlView.activeSelf) {
			
			if (Tracker.ST.keyMapperController.gpadSelect [0])
				repeatTimer = 0.25f;
			
			selectKeyPressed = true;
		} else if (Tracker.ST.keyMapperController.gpadSelect [2] && onUp &&
		    !Tracker.ST.keyMapperController.joystickControlView.activeSelf) { 
			
			selectKeyPressed = true;
		} else if (Tracker.ST.keyMapperController.gpadStart [0] &&
		    (!Tracker.ST.keyMapperController.joystickControlView.activeSelf)) { 
			
			if (Tracker.ST.keyMapperController.gpadStart [0])
				repeatTimer = 0.25f;
			startKeyPressed = true;
		}

		// Execution needs a key that is both pressed and enabled on this object, and no blocking
		// object active.
		if (aKey && aKeyPressed || bKey && bKeyPressed || xKey && xKeyPressed || yKey && yKeyPressed || startKey && startKeyPressed || selectKey && selectKeyPressed) {

			if (CheckBlock ())
				return;

			ExecuteThisObject ();
		}
	}
	
	public void ExecuteThisObject ()
	{
		//allow to be used again
		selectKeyPressed = false;
		startKeyPressed = false;
		aKeyPressed = false;
		bKeyPressed = false;

		// An interruption consumes this one activation and then clears itself.
		if (interrupted) {
			interrupted = false;
			return;
		}
			
		if (selectKeyFirstTime && gameObject != Tracker.ST.buttonHighlighter.myTarget) {
			Tracker.ST.buttonHighlighter.myTarget = gameObject;
			Tracker.ST.buttonHighlighter.AdaptToObjectSize (gameObject, true);

			return;
		}
		
		Button tempButton = GetComponent<Button> ();
		Toggle tempToggle = GetComponent<Toggle> ();
		
		//Button
		if (tempButton && tempButton.onClick.GetPersistentEventCount () > 0) {
			
			print ("Button");
			ExecuteEvents.Execute (tempButton.gameObject, new BaseEventData (EventSystem.current), ExecuteEvents.submitHandler);
		} else if (tempToggle) {
			print ("Toggle");
			ExecuteEvents.Execute (tempToggle.gameObject, new BaseEventData (EventSystem.current), ExecuteEvents.submitHandler);
		} else {
			print ("Event");
			prepareForUpClick = true; //allows us to send an up signal as well in script
			PointerEventData pointer = new PointerEventData (EventSystem.current);
			EventTrigger trigger = GetComponent<EventTrigger> ();
			
			// The pointer is placed at the object's transform position.
			pointer.position = gameObject.transform.position;
			ExecuteEvents.Execute (gameObject, pointer, ExecuteEvents.pointerDownHandler);
		}


		// The highlighter is shown only when a controller is in use and not on Android.
		if (Tracker.ST.buttonHighlighter.myTarget && Tracker.ST.database.usingController && !Tracker.ST.database.onAndroid) {
			Tracker.ST.buttonHighlighter.gameObject.SetActive (true);
		}

		Tracker.ST.buttonHighlighter.AdaptToObjectSize (Tracker.ST.buttonHighlighter.myTarget, true);
	}
	
	public bool CheckBlock ()
	{
		for (int i = 0; i < blockedByActive.Count; i++) {
			if (blockedByActive [i] && blockedByActive [i].activeInHierarchy)
				return true;
		}
		
		return false;
	}
	
	public void UpdateRadial (float thisTimer)
	{
		// The radial stays hidden for the first third of the hold. With holdTimeNeeded 1.5 it
		// appears after 0.5 s, and at 1.0 s its fill is (1.0 - 0.5) / (1.5 - 0.5) = 0.5.
		if (thisTimer > holdTimeNeeded / 3.0f) {
			Tracker.ST.radialLoadController.gameObject.SetActive (true);
			float tempCalc = (thisTimer - holdTimeNeeded / 3.0f) / (holdTimeNeeded - holdTimeNeeded / 3.0f);
			Tracker.ST.radialLoadController.myImage.fillAmount = tempCalc;
			float scaleThis = Tracker.ST.uiController.canvasScale * Tracker.ST.settingsController.dpiValue * Tracker.ST.uiController.windowAdjustment;
			// The radial is placed 80 units left of and 8 units above this object, scaled by
			// canvas, DPI and window factors.
			Tracker.ST.radialLoadController.transform.position = new Vector3 (transform.position.x - 80 * scaleThis, transform.position.y + 8 * scaleThis, 0);
		} else {
			Tracker.ST.radialLoadController.gameObject.SetActive (false);
		}
	}
}
