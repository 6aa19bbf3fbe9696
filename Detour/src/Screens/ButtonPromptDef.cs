/*
 * Holds one on-screen button prompt, a button glyph and a label at a screen position, and draws it
 * with the 18-point font into the batch already open. Draw picks a brightness, then either writes
 * the glyph before the text from Position or right-aligns the label to Position.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using Detour.ScreenComponents;

namespace Detour.Screens
{

    public class ButtonPromptDef : DetourBase
    {
        public bool Pulse = false;
        public bool Dimmed = false;
        public string ButtonChar;
        public string Label;
        public Vector2 Position;
        public bool IsIconLeftOfText;
        public ButtonPromptDef(string buttonChar, string label, Vector2 location, bool isIconLeftOfText)
        {
            this.ButtonChar = buttonChar;
            this.Label = label;
            this.Position = location;
            this.IsIconLeftOfText = isIconLeftOfText;
        }

        public void Draw()
        {
            if (null == this.Label)
                return;
            float baseColor = 1.0f;
            // Sine swings between -1 and 1, so brightness pulses between 0.2 and 1.0.
            if (this.Pulse)
                baseColor = 0.60f + 0.40f * (float)(Math.Sin(Detour.FlashMultiplier * (Detour.Gt.TotalGameTime.TotalSeconds - ScreenComponent.blinkTimerBase)));
            // Checked after Pulse, so a dimmed prompt never pulses.
            if (this.Dimmed)
                baseColor = 0.25f;
            if (this.IsIconLeftOfText)
                Detour.Gm.DrawStringInCurrentBatch(Gm.Font18, this.Position, new Color(baseColor, baseColor, baseColor, 1.0f), this.ButtonChar + this.Label);
            else
            {
                // The label's right edge lands at Position and the glyph trails past it; here the
                // brightness goes into alpha, not the RGB channels.
                int width = (int)Detour.MeasureStringSafe(Detour.Gm.Font18, this.Label).X;
                Detour.Gm.DrawStringInCurrentBatch(Gm.Font18, this.Position - new Vector2(width, 0), new Color(1, 1, 1, baseColor), this.Label + this.ButtonChar);
            }
        }
    }
}
