/*
 * A tutorial step that, on entering, turns the script's triggers on or off according to the flag
 * given at construction; its predicate always returns true.
 */
using System;

namespace Detour.Tutorial
{
    public class EnableTriggersNode : Node
    {
        bool Enabled;
        
        public EnableTriggersNode(bool enabled) : base()
        {
            Enabled = enabled;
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
            Script.EnableTriggers(Enabled);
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
