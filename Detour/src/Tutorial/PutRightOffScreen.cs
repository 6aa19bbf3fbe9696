using System;

namespace Detour.Tutorial
{
    /// <summary>
    /// An instant (non-interactive) loop-node that just puts the right guy off screen.
    /// </summary>
    public class PutRightOffScreen : Node
    {
        public PutRightOffScreen() { }

        public override bool Predicate() { return true; }

        /// <summary>
        /// Skips the move when no right-hand actor exists; the predicate is always true, so the
        /// node ends at once.
        /// </summary>
        public override void OnEnter() { if (DetourBase.Sc.TheRightActor != null) DetourBase.Sc.TheRightActor.PutRightHeadOffScreen(); }

        public override void OnExit() { }
    }
}
