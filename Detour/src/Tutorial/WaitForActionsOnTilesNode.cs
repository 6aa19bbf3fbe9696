using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Detour.Tutorial
{
    /// <summary>
    /// This Node waits until a series of Actions are taken on specified tiles.
    /// PreCondition : None.
    /// PostCondition: true iff the Action on the specified tile is taken
    /// </summary>
    /// 
    ///   Example:  new WaitForActionsOnTilesNode(p.LastClickOnAction, x, y) returns true if Action is attempted on grid location (x, y)
    ///             AddAction and AddPoint append lists that basically OR this predicate.  (action, x, y) must be true.
    ///
    
    public class WaitForActionsOnTilesNode : Node
    {
        bool AnyWhere;   //Any X value is valid.
        private List<Player.MenuItemId> TheActions = new List<Player.MenuItemId>();
        private List<Point> Pts = new List<Point>();

        public WaitForActionsOnTilesNode(Player.MenuItemId action, int x, int y)
        {
            TheActions.Add(action);
            Pts.Add(new Point(x, y));
        }
        public WaitForActionsOnTilesNode(Player.MenuItemId action, int y)
        {
            TheActions.Add(action);
            for (int x = 0; x < 35; x++)
                Pts.Add(new Point(x, y));
        }
        public WaitForActionsOnTilesNode(Player.MenuItemId action)
        {
            TheActions.Add(action);
            AnyWhere = true;
        }

        /// <summary>
        /// -999 marks that no match is pending; otherwise this counts up to TimeEpsilon before the
        /// node completes.
        /// </summary>
        float TimeSinceDetection = -999; const float TimeEpsilon = 0.2f;
        public WaitForActionsOnTilesNode(Player.MenuItemId action, Graphics.DetourModel.ModelType modelType)
        {
            TheActions.Add(action);
            AnyWhere = true;
            ThisModelOnly = modelType;
        }
        Graphics.DetourModel.ModelType ThisModelOnly = Graphics.DetourModel.ModelType.Undefined;

        public WaitForActionsOnTilesNode AddPoint(int x, int y) { Pts.Add(new Point(x, y)); return this; }
        public WaitForActionsOnTilesNode AddAction(Player.MenuItemId action) { TheActions.Add(action); return this; }

        public override bool Predicate()
        {
            // A match completes the node 0.2 seconds later, not right away, so the click can
            // finish being handled first.
            if (TimeSinceDetection != -999) { TimeSinceDetection += DetourBase.DeltaT; if (TimeSinceDetection >= TimeEpsilon) { TimeSinceDetection = -999; return true; } }
            if (!TheActions.Contains(p.LastClickedOnAction)) return false;

            if (ThisModelOnly != Graphics.DetourModel.ModelType.Undefined)
            {
                if (p.FocusTile.ModelType != ThisModelOnly)
                {
                    // The click is used up even when it is rejected, so it cannot match on a later
                    // frame.
                    p.LastClickedOnAction = Player.MenuItemId.None;
                    return false;
                }
            }
            p.LastClickedOnAction = Player.MenuItemId.None;

            // A repeated match while a delay is running does not restart the timer.
            if (AnyWhere || Pts.Contains(p.FocusCoords))
                if (TimeSinceDetection == -999) TimeSinceDetection = 0;  // trigger the time delayed return.
            
            return false;
        }
        public override void OnEnter()
        {
            // Clears any click from before this node was entered so that it cannot count.
            p.LastClickedOnAction = Player.MenuItemId.None;
        }

        public override void OnExit()
        {
            
        }

        public override void Reset()
        {
            TimeSinceDetection = -999; base.Reset();
        }

    }
}
