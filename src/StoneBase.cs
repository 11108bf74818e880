/*
 * Serializable record of one stone: its name, scene, position and activation flags.
 */
using System;
using UnityEngine;

[Serializable]
public class StoneBase
{
    //NAMES
    public string stoneName;
    public string sceneName;

    public float stoneX;
    public float stoneY;

    public bool activated;
    public bool keyStone;
}
