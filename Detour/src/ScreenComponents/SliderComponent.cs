/*
 * Draws a number selection as a slider and turns mouse clicks into steps. BarX and KnobX derive
 * screen positions from AbsoluteX, LabelWidth and the current index. Fire maps the last mouse X to
 * an index and passes only the difference to Step, so every change still goes through the base
 * class.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Detour.ScreenComponents
{
    /// <summary>
    /// A number selection drawn as its label, a bar with a knob at the current step, and the
    /// step's label. A click on the bar jumps to the step under the mouse; left and right step
    /// one at a time.
    /// </summary>
    public class SliderComponent : NumberSelectionComponent
    {
        public int BarWidth = 220;
        public int BarHeight = 8;
        public int KnobWidth = 12;
        public int LabelWidth = 260;

        public SliderComponent(ScreenComponent parent, string labelResourceKey,
            IList<float> values, IList<string> valueLabels, bool litteralValueLabels, ClickHandler changeHandler)
            : base(parent, labelResourceKey, values, valueLabels, litteralValueLabels, changeHandler)
        {
        }

        private int BarX
        {
            get { return AbsoluteX + LabelWidth; }
        }

        private int KnobX
        {
            get
            {
                // With one value, or none, the divisor stays 1 instead of 0, so the knob sits at
                // the bar's left end.
                int steps = Math.Max(1, PossibleValues.Count - 1);
                // Integer math: with 5 values and index 2, steps is 4 and the offset is (220 - 12)
                // * 2 / 4 = 104. At the last index the knob's right edge lands exactly on the
                // bar's end.
                return BarX + (BarWidth - KnobWidth) * CurrentIdx / steps;
            }
        }

        public override void Fire(Player p)
        {
            if (lastMouseX >= BarX && lastMouseX <= BarX + BarWidth)
            {
                int steps = Math.Max(1, PossibleValues.Count - 1);
                // The click position along the bar is scaled to steps and rounded: with 5 values,
                // a click 165 pixels in gives 165 * 4 / 220 = 3.0, which is index 3.
                int idx = (int)Math.Round((lastMouseX - BarX) * steps / (float)BarWidth);
                // The index is clamped to the valid range, then passed as an offset from
                // CurrentIdx because Step moves relatively; a click on the current step passes 0.
                Step(Math.Max(0, Math.Min(idx, PossibleValues.Count - 1)) - CurrentIdx, p);
            }
            else
                Step(1, p);
        }

        public override void Layout()
        {
            // The width of the "0000" text reserves room for the value label drawn to the right of
            // the bar.
            Width = LabelWidth + BarWidth + Gap + (int)Detour.MeasureStringSafe(TheFont, "0000").X;
            base.Layout();
        }

        public override void Draw(bool idle)
        {
            Color c = ComputeColor(false);
            SpriteFont f = ComputeFont();
            DetourBase.Gm.DrawStringInCurrentBatch(Dc, f, AbsoluteX, AbsoluteY, c, Label);

            // Centres the bar vertically: with Height 30 and BarHeight 8 it starts 11 pixels down,
            // while the knob spans the full height.
            int barY = AbsoluteY + Height / 2 - BarHeight / 2;
            DetourBase.Gm.FillRect(Dc, new Rectangle(BarX, barY, BarWidth, BarHeight), Color.Gray);
            DetourBase.Gm.FillRect(Dc, new Rectangle(KnobX, AbsoluteY, KnobWidth, Height), c);

            DetourBase.Gm.DrawStringInCurrentBatch(Dc, f, BarX + BarWidth + Gap, AbsoluteY, c, CurrentValueLabel);
        }
    }
}
