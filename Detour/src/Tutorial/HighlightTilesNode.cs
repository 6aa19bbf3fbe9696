/*
 * Stores board points per node. On entry it copies them into the static Pts list shared by every
 * instance, so only the last entered node's points stay there until ClearHighlights empties the
 * list.
 */
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using Detour.Tutorial;

namespace Detour.Tutorial
{
    public class HighlightTilesNode : Node
    {
        public List<Point> MyPts = new List<Point>();
        /// <summary>
        /// One list for all nodes, replaced rather than added to on each OnEnter.
        /// </summary>
        public static List<Point> Pts = new List<Point>();

        public HighlightTilesNode(int x, int y) : base()
        {
            MyPts.Add(new Point(x, y));
        }

        public void AddPt(int x, int y)
        {
            MyPts.Add(new Point(x, y));
        }

        public static void ClearHighlights()
        {
            Pts.Clear();
        }

        public override bool Predicate()
        {
            return true;
        }

        public override void OnEnter()
        {
            Pts.Clear();
            foreach (var myPt in MyPts)
            {
                Pts.Add(myPt);
            }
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
