/*
 * Holds the script until the local gamer's look-at point has moved, in total across polls, more
 * than 2000 units.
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
    public class WaitForViewMovesNode : Node
    {
        private Vector3 CurrentPos;
        private float SumOfMoves = 0;
        /// <summary>
        /// This limit has no setter, so every instance uses 2000.
        /// </summary>
        private float MinMove = 2000;

        public WaitForViewMovesNode()
        {
        }

        public override bool Predicate()
        {
            // Distances add up whatever their direction. For example, moves of 800, 900 and 400
            // give 2100, and the node passes on the third poll.
            SumOfMoves += (p.LookAtPoint - CurrentPos).Length();
            CurrentPos = p.LookAtPoint;
            if (SumOfMoves > MinMove)
            {
                return true;
            }
            return false;
        }

        public override void OnEnter()
        {
            // Capturing the start point on entry keeps movement made before the node from
            // counting.
            CurrentPos = p.LookAtPoint;
            
        }

        public override void OnExit()
        {
        }
        public override void Reset()
        {
            // The total is zeroed here; the start point is captured again in OnEnter.
            SumOfMoves = 0;
            base.Reset();
        }
    }
}
