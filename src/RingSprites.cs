/*
 * Holds ring sprites grouped by tier, with one serializable sprite list per tier.
 */
using System.Collections.Generic;
using UnityEngine;

public class RingSprites : MonoBehaviour
{ 
	public List<RingList> ringSpritesTiers;
	[System.Serializable]
	public class RingList
	{
        public List<Sprite> ringSprites;
	}
}
