/*
 * Instant tutorial node: its predicate is always true, and entering it moves the right-hand
 * actor's head off screen. ClearFreeze and OnExit do nothing.
 */
using System;

namespace Detour.Tutorial
{
    public class MoveRightHeadOffscreenNode : Node
    {
        public MoveRightHeadOffscreenNode()
        {
 
        }
        public static void ClearFreeze()
        {
        }

        public override bool Predicate()
        {
            return true;
        }
        public override void OnEnter()
        {

            DetourBase.Sc.TheRightActor.PutRightHeadOffScreen();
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
