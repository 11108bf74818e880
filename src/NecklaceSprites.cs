/*
 * Holds necklace sprites grouped by tier, with one serializable sprite list per tier.
 */
using System.Collections.Generic;
using UnityEngine;

public class NecklaceSprites : MonoBehaviour
{ 
    public List<NecklaceList> necklaceSpritesTiers;
    [System.Serializable]
    public class NecklaceList
    {
        public List<Sprite> necklaceSprites;
    }
}
