using Microsoft.Xna.Framework;

namespace Detour.Tutorial
{
    /// <summary>
    /// Sends the talking head's bullseye back off screen. Passes at once.
    /// </summary>
    public class ClearTargetNode : Node
    {
        /// <summary>
        /// Where the bullseye rests when nothing is targeted: above the top of the screen.
        /// </summary>
        public static Vector2 OffScreen = new Vector2(250, -200);

        public ClearTargetNode()
        {
        }

        public static void ClearTarget()
        {
            if (Sc != null && Sc.TheCrease != null)
            {
                Sc.TheCrease.BullseyeTarget = OffScreen;
            }
        }

        public override bool Predicate()
        {
            return true;
        }

        public override void OnEnter()
        {
            ClearTarget();
        }

        public override void OnExit()
        {
        }

        public override void Reset()
        {
            base.Reset();
        }
    }
}
