/*
 * Tutorial script step that makes this.ai perform one menu action at a fixed board position and
 * rotation. Its predicate always allows entry, and the action runs once in OnEnter.
 */
using Detour.GamePlay;
namespace Detour.Tutorial
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;
    using PalmEngine;
    using PalmEngine.Rendering;
    using System;
    using System.Runtime.CompilerServices;

    public class AIActionNode : Node
    {
        private Player.MenuItemId TheMenuId;
        private Point Pt;
        private float Rotation;

        public AIActionNode(Player.MenuItemId menuId, int boardx, int boardy, float rotation)
        {
            this.TheMenuId = menuId;
            this.Pt = new Point(boardx, boardy);
            this.Rotation = rotation;
        }

        public static void ClearFreeze()
        {
        }

        public override bool Predicate()
        {
            return true;
        }

        /// <summary>
        /// FocusCoords and ScriptRotation are set before ActOnMenuItem so the action runs at this
        /// node's position and rotation.
        /// </summary>
        public override void OnEnter()
        {
            this.ai.FocusCoords = this.Pt;
            this.ai.ScriptRotation = this.Rotation;
            this.ai.ActOnMenuItem((int)this.TheMenuId);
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
