/// <summary>
/// Values of ButtonLists.combatState. Narrative (0) is the state with no combat button bar open
/// for the gamepad; Select switches to the bar (1) and back.
/// </summary>
public static class WindowStates
{
    public const int Narrative = 0;
}
