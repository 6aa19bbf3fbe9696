/*
 * A tutorial step with no state of its own; its only work is a call to HighlightTilesNode's static
 * ClearHighlights when the step is entered.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;

namespace Detour.Tutorial
{
    public class ClearHighlightTilesNode : Node
    {
        public ClearHighlightTilesNode()
        {
        }


        public override bool Predicate()
        {
            return true;
        }

        /// <summary>
        /// Clears the highlights
        /// </summary>
        public override void OnEnter()
        {
            // Clears at once on entry; the node then advances immediately.
            HighlightTilesNode.ClearHighlights();
        }

        public override void OnExit()
        {
        }

        /// <summary>
        /// There are no fields to restore, so only the base reset runs.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
        }
    }
}
