/*
 * Tutorial step that is satisfied once the game has a winner. At that point it marks the tutorial
 * done for the player; the update and reset steps defer to the base, and entering and leaving do
 * nothing.
 */
using System;
using Microsoft.Xna.Framework;
using Detour.Screens;

namespace Detour.Tutorial
{
    public class WaitForWinner : Node 
    {
        public WaitForWinner()
        {
        }

        public override void Update()
        {
            base.Update();
        }

        public override bool Predicate()
        {
            if (DetourBase.Gm.HasWinner)
            {
                // This side effect runs on every Predicate call made while a winner exists, not
                // only the first.
                DetourBase.Sc.MarkTutorialDoneForPlayer();
                return true;
            }

            return false;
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
