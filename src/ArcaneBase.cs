/*
 * Serializable record of one named arcane's hidden, found, triggered, destroyed, disabled and temp
 * flags.
 */
using UnityEngine;

[System.Serializable]
public class ArcaneBase
{
    public string arcaneName;
    public bool hidden;
    public bool found;
    public bool triggered;
    public bool destroyed;
    public bool disabled;
    public bool temp;
}
