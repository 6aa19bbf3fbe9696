/*
 * Codes for mouse and menu input events, numbered 0x00 to 0x0f with no gaps or repeats.
 */
using Detour.NetFacade;
using Microsoft.Xna.Framework;

namespace Detour.ScreenComponents
{
    public enum GUIEventCode
    {
        // indicates no event has taken place so far.
        None = (int)0x00,
        MouseMoved = (int)0x01,
        LeftMouseClick = (int)0x02,
        LeftMouseDrag = (int)0x03,
        RightMouseClick = (int)0x04,
        RightMouseDrag = (int)0x05,
        MiddleMouseClick = (int)0x06,
        MiddleMouseDrag = (int)0x07,
        MouseScroll = (int)0x08,
        /// <summary>
        /// Menu navigation, selection and escape codes follow the mouse codes.
        /// </summary>
        MenuNext = (int)0x09,
        MenuPrev = (int)0x0a,
        MenuMetaNext = (int)0x0b,
        MenuMetaPrev = (int)0x0c,
        MenuSelect = (int)0x0d,
        Escape = (int)0x0e,
        ActionPressed = (int)0x0f
    }
}
