/*
 * Sets the global HidePlayerFocus on entry from a flag stored inverted, so ShowFocusNode(true)
 * writes false and ShowFocusNode(false) writes true. OnExit leaves the value as it is.
 */
using Microsoft.Xna.Framework;
using System;
using Detour.Tutorial;

namespace Detour.Tutorial
{
    public class ShowFocusNode : Node
    {
        public bool OffFlag;
        public ShowFocusNode(bool showFocus) : base()
        {
            OffFlag = !showFocus;
        }

        public override bool Predicate()
        {
            return true;
        }

        public override void OnEnter()
        {
            DetourBase.Gm.HidePlayerFocus = OffFlag;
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
