using System;
using Microsoft.Xna.Framework;

namespace Detour.Tutorial
{
    /// <summary>
    /// Moves the talking head's rotating bullseye onto a screen spot, where it stays until a
    /// ClearTargetNode. Passes at once.
    /// </summary>
    public class SetTargetNode : Node
    {
        Func<Point> Target;

        /// <summary>
        /// Bullseye at the given height, in the column it rests in off screen.
        /// </summary>
        public SetTargetNode(int y)
        {
            Target = () => new Point((int)ClearTargetNode.OffScreen.X, y);
        }

        /// <summary>
        /// Bullseye at a spot worked out on entry, e.g. a HUD element laid out at run time.
        /// </summary>
        public SetTargetNode(Func<Point> target)
        {
            Target = target;
        }

        public override bool Predicate()
        {
            return true;
        }

        public override void OnEnter()
        {
            Point pt = Target();
            Sc.TheCrease.BullseyeTarget = new Vector2(pt.X, pt.Y);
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
