/*
 * Tutorial step that re-enables chosen menu actions. The ids given to the constructors or to
 * AddAction are kept in a list, and on entry each one is removed from p.ExcludedActions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Detour;


namespace Detour.Tutorial
{
    public class IncludedActionNode : Node
    {
        private List<Player.MenuItemId> InclList = new List<Player.MenuItemId>();

        public IncludedActionNode()
            : base()
        { }

        public IncludedActionNode(Player.MenuItemId id)
            : base()
        {
            AddAction(id);
        }

        public IncludedActionNode(Player.MenuItemId id, Player.MenuItemId id2)
            : base()
        {
            AddAction(id);
            AddAction(id2);
        }

        public IncludedActionNode AddAction(Player.MenuItemId id)
        {
            // Duplicates are ignored, and returning this lets calls be chained, as in new
            // IncludedActionNode(a).AddAction(b).
            if (!InclList.Contains(id))
                InclList.Add(id);
            return this;
        }

        public override bool Predicate()
        {
            return true;
        }

        public override void OnEnter()
        {
            foreach (var lid in InclList)
                p.ExcludedActions.Remove(lid);
        }

        public override void OnExit() { }

        public override void Reset()
        {
            base.Reset();
        }

    }
}
