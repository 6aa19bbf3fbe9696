/*
 * Holds the script until the local gamer's selected item id has changed a given number of times.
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
    public class WaitForIconsMovementNode : Node
    {
        /// <summary>
        /// This starts at 0 and Reset does not clear it. On the first poll, any nonzero selection
        /// therefore counts as a change.
        /// </summary>
        private int LastItemId;
        private int IconCount;
        private int MaxIconsCount = 5;
        public WaitForIconsMovementNode(int count)
        {
            MaxIconsCount = count;
        }


        public override bool Predicate()
        {
            // With a count of 3, selections of 4, then 5, then 4 on successive polls reach the
            // target on the third change.
            int died = Gm.ALocalGamer.GetSelectedItemId();
            if (LastItemId != died)
            {
                IconCount++;
                LastItemId = died;
            }
            if (IconCount >= MaxIconsCount)
            {
                return true;
            }
            return false;
        }

        public override void OnEnter()
        {
        }

        public override void OnExit()
        {
        }

        public override void Reset()
        {
            // Only the counter is zeroed; LastItemId keeps its last value.
            IconCount = 0;
            base.Reset();
        }
    }
}
