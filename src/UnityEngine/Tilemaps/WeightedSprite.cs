/*
 * Serializable pair of a sprite and its integer weight.
 */
using System;

namespace UnityEngine.Tilemaps
{
    [Serializable]
    public struct WeightedSprite
    {
        public Sprite Sprite;
        public int Weight;
    }
}
