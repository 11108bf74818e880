/*
 * Serializable per-tutorial state: the current step index and the tutorial's name.
 */
using UnityEngine;

[System.Serializable]
public class TutorialBase
{
    public int currentIndex;
    public string thisTutorialName = "";
}
