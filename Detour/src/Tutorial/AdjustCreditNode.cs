/*
 * A tutorial node that changes the local gamer's coins on entry. It never holds the script.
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
    public class AdjustCreditNode : Node
    {
        public float Amount;

        public AdjustCreditNode(float amount)
        {
            Amount = amount;
        }

        public override bool Predicate()
        {
            return true;
        }

        public override void OnEnter()
        {
            // Zero means reset, not "no change". For example, Amount 0 sets Coins to 0, while
            // Amount -50 takes 120 coins down to 70.
            if (Amount == 0)
            {
                p.Coins = 0;
            }
            else
            {
                p.Coins += Amount;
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
