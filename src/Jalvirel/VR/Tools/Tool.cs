/*
 * Named tools; None is the first member and the default zero value.
 */
namespace Jalvirel.VR.Tools
{
    public enum Tool
    {
        None,
        Lines,
        Shapes,
        Tags,
        Assets,
        Materials,
        Multiplayer,
        Saver,
        Utilities,
        Settings,
        Selector
    }
}
