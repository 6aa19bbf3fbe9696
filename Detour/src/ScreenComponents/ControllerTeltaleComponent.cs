/*
 * A screen component holding two public flags, a left-side flag defaulting to false and a back-bar
 * flag defaulting to true; its layout is left entirely to the base ScreenComponent.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

using Detour.GamePlay;

using Detour.Achievements;
using PalmEngine;

namespace Detour.ScreenComponents
{
    public class ControllerTeltaleComponent : ScreenComponent
    {
        public bool LeftSide = false;

        public bool ShowBackBar = true;

        public ControllerTeltaleComponent(ScreenComponent parent)
            : base(parent)
        {
        }
        public override void Layout()
        {

            base.Layout();
        }
    }
}
