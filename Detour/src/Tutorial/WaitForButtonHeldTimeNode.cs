/*
 * Completes once a button has been held for a total time. Each Predicate call while it is held
 * adds DeltaT, and a release does not reset the sum: 1.5 s held, a release, then 1.0 s held meets
 * a 2.5 s target.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using System;
using Detour.Tutorial;

namespace Detour.Tutorial
{
    public class WaitForButtonHeldTimeNode : Node
    {
        private Buttons TheButton;
        private float AccumulatedTime = 0.0f;
        private float TargetTime = 2.5f;

        public WaitForButtonHeldTimeNode(Buttons b, float timeInSeconds) : base()
        {
            TheButton = b;
            TargetTime = timeInSeconds;
        }

        public override bool Predicate()
        {
            bool held = DetourBase.Gm.ALocalGamer.IsButtonHeld(TheButton);

            if (held)
            {
                AccumulatedTime += DetourBase.DeltaT;
            }

            return AccumulatedTime >= TargetTime;
        }

        public override void OnEnter()
        {
        }

        public override void OnExit()
        {
        }

        /// <summary>
        /// Reset is the only place the sum returns to zero.
        /// </summary>
        public override void Reset()
        {
            this.AccumulatedTime = 0.0f;
            base.Reset();
        }
    }
}
