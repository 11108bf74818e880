/// <summary>
/// fontIndex values of GameVariables.CreatePopUpText. OABOVE is the font of the text notices
/// shown above the player (0); font 1 is used only for icon pop-ups.
/// </summary>
public static class PopTextLocs
{
    public const int OABOVE = 0;
}
