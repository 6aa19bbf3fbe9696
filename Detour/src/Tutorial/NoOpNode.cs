/*
 * A placeholder node with no effect whose predicate is always true. Tutorial21 uses it as the
 * empty else branch of an IfNode.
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
    /// <summary>
    /// Does not do anything and does not clear freeze
    /// </summary>
    public class NoOpNode : Node
    {
        /// <summary>
        /// It adds no state beyond what the base Node provides.
        /// </summary>
        public NoOpNode()
            : base()
        {
        }

        public static void ClearFreeze()
        {
        }

        /// <summary>
        /// Always true, so the node passes as soon as it is checked.
        /// </summary>
        public override bool Predicate()
        {
            return true;
        }

        public override void OnEnter()
        {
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
