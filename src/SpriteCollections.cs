using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This collections all sprites that are relevant to that enemy.
/// This basically somehow combines thier little variables and makes it
/// easier to work with during combat at runtime.
/// </summary>

public class SpriteCollections : MonoBehaviour
{
    //This basically collects all this enemies sprites into one list
    public List<Sprite> allEnemySprites;

}
