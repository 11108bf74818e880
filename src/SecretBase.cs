/*
 * Saved state of one secret, matched to its controller by secretName and kept in the scene's
 * secret list.
 */
using System;
using UnityEngine;

[System.Serializable]
public class SecretBase
{
    public string secretName;
    public string secretType;
    public bool attempted;
    public bool hidden;
    public bool found;
    public bool destroyed;
    public bool disabled;
    public bool pickAxeDestructible;
    public bool requiresPickAxe;
    public bool imageSetToggle;
}
