/*
 * A tutorial step that, on entering, sets the game's view lock flag to the value given at
 * construction. Its predicate always returns true, and exiting or resetting adds nothing beyond
 * the base reset.
 */
using System;
using Microsoft.Xna.Framework;
using Detour.Screens;
using Detour.ScreenComponents;

namespace Detour.Tutorial
{
    public class SetViewLockNode : Node
    {

        bool ViewLock;
        
        public SetViewLockNode(bool locked) : base()
        {
            ViewLock = locked;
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
            Gm.ViewLockFlag = ViewLock;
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
