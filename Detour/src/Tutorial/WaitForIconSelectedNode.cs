/*
 * A tutorial step whose predicate is true only while the local gamer's selected menu item equals
 * the id passed to the constructor; entering and exiting do nothing.
 */
using System;
using Microsoft.Xna.Framework;
using Detour.Screens;
using Detour.ScreenComponents;

namespace Detour.Tutorial
{
    public class WaitForIconSelectedNode : Node
    {
        Player.MenuItemId ItemId;
        public WaitForIconSelectedNode(Player.MenuItemId itemId) : base()
        {
            ItemId = itemId;
        }

        public override bool Predicate()
        {
            return Gm.ALocalGamer.GetSelectedItemId() == (int)ItemId;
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
