using System;

/// <summary>
/// Saved state of one lever, pot or switch, kept in SceneBase.toggleBases and matched to its
/// ToggleController by toggleName.
/// </summary>
[Serializable]
public class ToggleBase
{
    public string toggleName;

    public bool toggleState;
    public bool used;
    public bool buried;
    public bool oneTime;
    public bool seen;
    public bool addedToCallorPottery;

    public int coins;
}
