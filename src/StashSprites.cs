/*
 * Holds stash sprites grouped by tier, with one serializable sprite list per tier.
 */
using System.Collections.Generic;
using UnityEngine;

public class StashSprites : MonoBehaviour
{
	public List<StashList> stashSpritesTiers;
		[System.Serializable]
		public class StashList
		{
			public List<Sprite> stashSprites;
		}
}
