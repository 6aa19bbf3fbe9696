/*
 * Holds the script until the local gamer's focus lands on one tile. The tile can be given either
 * as two coordinates or as a Point.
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
    /// Go into the next node when the player has focused the given tile
    /// </summary>
    public class WaitForTileFocusNode : Node
    {
        private Point TilePoint;


        public WaitForTileFocusNode(int x, int y)
        {
            TilePoint = new Point(x, y);
        }

        public WaitForTileFocusNode(Point pt)
        {
            TilePoint = pt;
        }

        public override bool Predicate()
        {
            // Point equality requires both X and Y to match. The test runs on every poll and does
            // not latch, so focus has to be on the tile at the moment it is checked.
            if (p.FocusCoords == TilePoint)
            {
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
