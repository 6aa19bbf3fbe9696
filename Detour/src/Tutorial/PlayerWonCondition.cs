/*
 * True only when WinnerGamertag names a player found by the game who is not AI; an unfound tag or
 * an AI winner gives false.
 */
using Microsoft.Xna.Framework;
using System;
using Detour.Tutorial;

namespace Detour.Tutorial
{
    public class PlayerWonCondition : Condition
    {
        public override bool Predicate()
        {
            Player p = DetourBase.Gm.FindPlayerByGamerTag(DetourBase.Gm.WinnerGamertag);
            if (p != null && !p.IsAI)
                return true;

            return false;
        }
    }
}
