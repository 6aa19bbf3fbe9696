using System;
using Detour;

namespace Detour.Tutorial
{
    /// <summary>
    /// Shows or hides lock symbol on a command
    /// </summary>
    public class NoLockSymbolOnActionNode : Node
    {
        /// <summary>
        /// The command whose lock icon is overridden, fixed at construction.
        /// </summary>
        private Player.MenuItemId ItemId;
        /// <summary>
        /// flags that the lock symbol image will be displayed or not
        /// </summary>
        /// <param name="itemId">the command on which we want to show or not show a lock</param>
        public NoLockSymbolOnActionNode(Player.MenuItemId itemId)
            : base()
        {
            ItemId = itemId;
        }

        public override bool Predicate()
        {
            return true;
        }

        public override void OnEnter()
        {
            // Holds a single id, so entering another such node replaces the previous override
            // instead of adding to it.
            p.OverrideMenuItemLockDisplay = ItemId;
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
