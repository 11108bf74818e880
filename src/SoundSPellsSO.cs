using UnityEngine;

/// <summary>
/// Sound ids as indexes into SoundController.soundFXBank.
/// </summary>
public class SoundSPellsSO : ScriptableObject
{
    /// <summary>
    /// The stealth sounds: EntityController.ToggleStealth plays F2 on hiding and F3 on leaving
    /// stealth, as PlayerController.StealthBypass plays bank entries 11 and 12.
    /// </summary>
    public enum CurrentSoundSpell
    {
        F2_SoundEffect = 11,
        F3_SoundEffect = 12
    }
}
