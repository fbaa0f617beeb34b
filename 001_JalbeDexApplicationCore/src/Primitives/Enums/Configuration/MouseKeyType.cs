/*
 * Mouse inputs that can trigger an action, from None = 0, the default, to XButton2 = 7.
 */
namespace JalbeDex.ApplicationCore.Primitives.Enums.Configuration
{
    public enum MouseKeyType
    {
        None,
        LeftClick,
        RightClick,
        MiddleClick,
        ScrollUp,
        ScrollDown,
        XButton1,
        XButton2
    }
}
