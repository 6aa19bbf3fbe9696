/*
 * Screen component that draws one label, taken from a resource string or given literally, with an
 * optional one-pixel drop shadow and optional horizontal centering. The constructors and both
 * setters measure the text and cache the size in LabelSize, which Draw uses to centre it.
 */
using Detour.NetFacade;
namespace Detour.ScreenComponents
{
    #region Using Directives

    using System;

    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;

    using PalmEngine;

    using PalmEngine.Rendering;
    #endregion

    public class LabelComponent : ScreenComponent
    {
        public string Label;
        private StringDraw StringDrawer;
        public SpriteFont TheFont;
        public Color TheColor = Color.White;
        public bool DoDropShadow = true;
        public Color DropShadowColor = Color.Black;

        public ScreenComponent.LocationMethodEnum TextAlignment;
        /// <summary>
        /// Size of the label with control sequences removed but padded. Constructors and setters
        /// remeasure it; changing Label or TheFont directly does not.
        /// </summary>
        public Vector2 LabelSize;

        public LabelComponent(ScreenComponent parent, string labelResource)
            :
            base(parent)
        {
            // Looks up the text for the Properties.Resources culture; a missing key throws.
            Label = Properties.Resources.ResourceManager.GetString(labelResource, Properties.Resources.Culture);
            if (Label == null)
            {
                throw new Exception("Nonexistant resource string: " + labelResource);
            }
            StringDrawer = Gm.TheStringDrawer;
            TheFont = Gm.Font22;

            LabelSize = Detour.MeasureStringSafe(TheFont, StringDraw.RemoveControlSequencesButPad(Label));
        }			// CTOR

        /// <summary>
        /// litteralLabelFlag only selects this overload; its value is not read.
        /// </summary>
        public LabelComponent(ScreenComponent parent, string litteralLabel, bool litteralLabelFlag)
        :
            base(parent)
        {
            Label = litteralLabel;
            StringDrawer = Gm.TheStringDrawer;
            TheFont = Gm.Font22;

            LabelSize = Detour.MeasureStringSafe(TheFont, StringDraw.RemoveControlSequencesButPad(Label));
        }			// CTOR

        public void SetLabelLitteral(string litteralLabel)
        {
            Label = litteralLabel;
            LabelSize = Detour.MeasureStringSafe(TheFont, StringDraw.RemoveControlSequencesButPad(Label));
        }			// SetLabelLitteral()

        public void SetLabel(string resourceTag)
        {
            Label = Properties.Resources.ResourceManager.GetString(resourceTag, Properties.Resources.Culture);
            if (Label == null)
            {
                throw new Exception("Nonexistant resource string: " + resourceTag);
            }
            LabelSize = Detour.MeasureStringSafe(TheFont, StringDraw.RemoveControlSequencesButPad(Label));
        }			// SetLabel()

        public override String ToString()
        {
            return "Label: " + Label;
        }			// ToString()

        public override void Layout()
        {
            base.Layout();
        }			// Layout()

        public override void Update(bool idle)
        {
            base.Update(idle);
        }			// Update()

        public override void Draw(bool idle)
        {
        	Color localColor = TheColor;
         	
            int localX = AbsoluteX;
            int localY = AbsoluteY;
            
            if (TextAlignment == ScreenComponent.LocationMethodEnum.Centered)
            {
                // Centering shifts the text by half the spare width. With Width 200 and an
                // 80-pixel label, the text starts 60 pixels in.
                localX += (int)(Width/2 - LabelSize.X/2f);
            }
            // The shadow is drawn first, at +1,+1, so the main text covers it.
            if (DoDropShadow)
            {
                Gm.DrawStringInCurrentBatch(Dc, StringDrawer, TheFont, localX + 1, localY + 1, DropShadowColor, Label);
            }
            Gm.DrawStringInCurrentBatch(Dc, StringDrawer, TheFont, localX, localY, localColor, Label);

            base.Draw(idle);
        }			// Draw()
    }			// class LabelComponent
}			// namespace Detour.ScreenComponents
