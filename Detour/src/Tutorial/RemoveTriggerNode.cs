/*
 * A tutorial node that, on entry, deletes one trigger by id from the running script's Triggers. It
 * passes immediately.
 */
using System;
using System.Collections.Generic;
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
    /// This node removes a given trigger if it exists when you enter it.
    /// </summary>
    public class RemoveTriggerNode : Node
    {
        /// <summary>
        /// The key of the trigger to delete.
        /// </summary>
        Script.TriggerId TrigId;
        public RemoveTriggerNode(Script.TriggerId id)
        {
            TrigId = id;
        }

        /// <summary>
        /// Forwards to the base Update, so the inherited backup timer keeps working.
        /// </summary>
        public override void Update()
        {
            base.Update();
        }

        public override bool Predicate()
        {
            return true;
        }

        public override void OnEnter()
        {
            // If the id is absent, Triggers is left untouched.
            if (Sc.TheScript.Triggers.ContainsKey(TrigId))
            {
                Sc.TheScript.Triggers.Remove(TrigId);
            }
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
