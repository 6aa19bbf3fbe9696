/*
 * Tutorial step that, on entry, empties the current script's trigger list and turns triggers off
 * through Script.EnableTriggers(false); it has no exit work, and its predicate is always true.
 */
using System;
using Detour;
using Microsoft.Xna.Framework;

namespace Detour.Tutorial
{
    public class ClearTriggersNode : Node
    {
        public ClearTriggersNode()
            : base()
        {
        }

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
            DetourBase.Sc.TheScript.Triggers.Clear();
            Script.EnableTriggers(false);
        }

        public override void OnExit() { }

        public override void Reset()
        {
            base.Reset();
        }
    }
}
