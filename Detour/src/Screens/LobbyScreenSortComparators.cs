/*
 * Three comparers that order lobby players, either by position alone or grouped by team and then
 * by colour or by position.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Detour.ScreenComponents;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;

namespace Detour.Screens
{
    public class PlayerFreeForAllComparison : Comparer<Player>
    {
        public override int Compare(Player x, Player y)
        {
            return x.PlayerPosition.CompareTo(y.PlayerPosition);
        }
    }

    public class PlayerTeamComparison : Comparer<Player>
    {
        public override int Compare(Player x, Player y)
        {
            // Team is scaled by 20 so it outweighs colour, e.g. team 1 with colour 2 gives 22 and
            // sorts after team 0 with colour 5 (5). This holds only while colour and position
            // values stay below 20.
            int xWeight = (20 * (int)x.PlayerTeam + (int)x.PositionColor);
            int yWeight = (20 * (int)y.PlayerTeam + (int)y.PositionColor);
            return xWeight.CompareTo(yWeight);
        }
    }

    public class PlayerMergeComparison : Comparer<Player>
    {
        public override int Compare(Player x, Player y)
        {
            int xWeight = (20 * (int)x.PlayerTeam + (int)x.PlayerPosition);
            int yWeight = (20 * (int)y.PlayerTeam + (int)y.PlayerPosition);
            return xWeight.CompareTo(yWeight);
        }
    }
}
