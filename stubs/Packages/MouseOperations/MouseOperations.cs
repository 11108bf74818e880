// Stand-in for the MouseOperations desktop utility (injects OS mouse events): there is no
// desktop here, so an event goes nowhere.
public static partial class MouseOperations
{
    public enum MouseEventFlags
    {
        LeftDown,
        LeftUp
    }

    public static void MouseEvent(MouseEventFlags value)
    {
    }
}
