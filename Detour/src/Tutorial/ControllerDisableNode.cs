/*
 * Tutorial step that, on entry, sets every player's stick and D-pad enable flags to the two values
 * given at construction. Predicate returns true unconditionally and OnExit does nothing, so the
 * flags stay as set until another node or code changes them.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Detour.Tutorial
{
    public class ControllerDisableNode : Node
    {
        public bool EnableSticksFlag = false;
        public bool EnableDPadFlag = false;

        public ControllerDisableNode(bool enableSticksFlag, bool enableDPadFlag)
            : base()
        {
            EnableSticksFlag = enableSticksFlag;
            EnableDPadFlag = enableDPadFlag;
        }

        public override bool Predicate()
        {
            return (true);
        }

        public override void OnEnter()
        {
            // Applies to every player in the game, including AI players, not only the local one.
            for (int i = 0; i < DetourBase.Gm.Players.Count; i++)
            {
                DetourBase.Gm.Players[i].ControllerSticksEnabledFlag = EnableSticksFlag;
                DetourBase.Gm.Players[i].ControllerDPadEnabledFlag = EnableDPadFlag;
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
