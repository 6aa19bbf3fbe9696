using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;

namespace Detour.Tutorial
{
    /// <summary>
    /// This node will freeze the game.  No behavior
    /// </summary>
    public class FreezeNode : Node
    {
        public FreezeNode()
        {
        }


        /// <summary>
        /// Class method to aid in clearing the freeze
        /// </summary>
        public static void ClearFreeze()
        {
            // Thaw is a static helper, so code outside the script can lift a freeze that a
            // FreezeNode started.
            global::Detour.DetourBase.Gm.Thaw();
        }

        /// <summary>
        /// Predicate is always satisfied
        /// </summary>
        /// <returns>Are we active?</returns>
        public override bool Predicate()
        {
            // The node is entered as soon as it is reached. OnExit does nothing, so play stays
            // frozen until Thaw is called somewhere else.
            return true;
        }

        public override void OnEnter()
        {
            global::Detour.DetourBase.Gm.Freeze();
        }

        public override void OnExit()
        {
            //Do nothing
        }

        /// <summary>
        /// Reset the freeze game node.  Meaning that, it can be
        /// re-evaluated.
        /// </summary>
        public override void Reset()
        {
            //Default reset behavior
            base.Reset();
        }
    }
}
