/*
 * Tutorial node that writes its FreezeIt value to the game's FreezeCredits flag on entry.
 * Predicate is always true and OnExit leaves the flag as it is, so scripts pair a true node with a
 * later false one, as Tutorial13 and Tutorial24 do.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Detour.Tutorial
{
    public class SetFreezeCreditNode : Node
    {
        public bool FreezeIt;

        public SetFreezeCreditNode(bool freeze)
            : base()
        {
            FreezeIt = freeze;
        }

        public override bool Predicate()
        {
            return (true);
        }

        public override void OnEnter()
        {
            DetourBase.Gm.FreezeCredits = FreezeIt;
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
