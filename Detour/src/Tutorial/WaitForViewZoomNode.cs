using System;
using Microsoft.Xna.Framework.Input;
using Detour.ScreenComponents;
using Detour.Screens;


namespace Detour.Tutorial
{
    /// <summary>
    /// The node will wait until the view changes by a certain amount
    /// </summary>
    public class WaitForViewZoomNode : Node
    {
        /// <summary>
        /// Accumulates absolute zoom change, so zooming in 700 and back out 700 sums to 1400 and
        /// passes the 1300 threshold.
        /// </summary>
        float CurrentPos = 0f;
        float MovementSum = 0f;
        float MinMove = 1300f;


        public WaitForViewZoomNode()
        {
        }

        public override bool Predicate()
        {
            MovementSum += Math.Abs(p.ViewDistance - CurrentPos);
            // Each call adds only the change since the previous call.
            CurrentPos = p.ViewDistance;
            return (MovementSum > MinMove);
        }

        public override void OnEnter()
        {
            // Starting from the current distance stops the pre-entry view from counting as
            // movement.
            CurrentPos = p.ViewDistance;
        }

        public override void OnExit()
        {
        }

        public override void Reset()
        {
            // Only the sum is cleared; CurrentPos is set again on entry.
            MovementSum = 0f;
            base.Reset();
        }

    } // end class WaitForViewZoomNode : Node
} // end namespace Detour.Tutorial
