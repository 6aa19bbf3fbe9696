/*
 * A tutorial node that, on entry, gives one player slot a colour and then resets that slot's AI
 * gamer tag. Its predicate is always true, so it never holds the script.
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
    public class AIColorNode : Node
    {
        private int playerIdx;
        private Player.PlayerColor playerColor;
        public AIColorNode(int idx, Player.PlayerColor c)
        {
            playerIdx = idx;
            playerColor = c;
        }

        public override bool Predicate()
        {
            return true;
        }

        public override void OnEnter()
        {
            // playerIdx indexes Gm.Players directly, so it must be in range when the node is
            // entered, or the indexer throws.
            Gm.Players[playerIdx].PositionColor = playerColor;
            Gm.Players[playerIdx].SetGamerTagForAI();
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
