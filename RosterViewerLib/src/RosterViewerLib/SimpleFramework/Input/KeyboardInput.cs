/*
 * The two keyboard event kinds: key pressed and key released.
 */
namespace RosterViewerLib.SimpleFramework.Input
{
    internal enum KeyboardInput
    {
        KeyDown,
        KeyUp,
    }
}
