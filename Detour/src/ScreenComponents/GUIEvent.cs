/*
 * One GUI event: its code, mouse position when valid, and generic payloads.
 */
namespace Detour.ScreenComponents
{
    public class GUIEvent
    {
        public bool IsMouseValid;
        public int MouseX;
        public int MouseY;
        public GUIEventCode Code;
        public float F;
        public int I;
    }
}
