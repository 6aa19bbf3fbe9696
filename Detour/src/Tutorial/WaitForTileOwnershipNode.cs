/*
 * Tutorial node whose Predicate turns true once any one of its listed board tiles is owned by the
 * given player position. The constructor supplies the first tile and AddPoint appends more, so the
 * list is never empty; entry, exit and reset add no behaviour of their own.
 */
using System;
using System.Collections.Generic;

namespace Detour.Tutorial
{
    public class WaitForTileOwnershipNode : Node
    {
        private Player.PlayerPositionType OwnerPos;
        private List<Microsoft.Xna.Framework.Point> TilePoints = new List<Microsoft.Xna.Framework.Point>();

        public WaitForTileOwnershipNode(int x, int y, Player.PlayerPositionType pos)
            : base()
        {
            TilePoints.Add(new Microsoft.Xna.Framework.Point(x, y));
            OwnerPos = pos;
        }

        public void AddPoint(int x, int y)
        {
            TilePoints.Add(new Microsoft.Xna.Framework.Point(x, y));
        }

        public override bool Predicate()
        {
            foreach (Microsoft.Xna.Framework.Point i in TilePoints)
            {
                // Points are (x, y) but the board is indexed row first; for example, point (3, 5)
                // reads Board[5][3]. The first matching tile ends the search.
                if (DetourBase.Sc.Board[i.Y][i.X].Owner == OwnerPos)
                {
                    return(true);
                }
            }
            return (false);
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
