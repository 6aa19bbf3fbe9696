using System;
using Microsoft.Xna.Framework.Input;
using Detour.ScreenComponents;
using Detour.Screens;


namespace Detour.Tutorial
{
    /// <summary>
    /// Some of the tutorials should save that the tutorial was passed
    /// </summary>
    public class TutorialCompletedNode : Node
    {
        /// <summary>
        /// Put this node in a script where finishing the level should be recorded for the player.
        /// </summary>
        public TutorialCompletedNode()
        {
        }

        public static void ClearFreeze()
        {
        }

        public override bool Predicate()
        {
            // Always true, so the script moves past this node immediately after OnEnter records
            // completion.
            return true;
        }

        public override void OnEnter()
        {                        
            Sc.MarkTutorialDoneForPlayer();
        }

        public override void OnExit()
        {
        }

        public override void Reset()
        {
            base.Reset();
        }
    } // end class TutorialCompletedNode : Node
} // end namespace 
