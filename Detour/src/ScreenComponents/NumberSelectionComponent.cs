using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Detour.ScreenComponents
{
    /// <summary>
    /// Menu item showing a label and one value from a fixed list, between a left and a right
    /// arrow. Left and right (or a click on an arrow, or the action on the item) step through the
    /// values and then call the change handler; setting CurrentValue or CurrentIdx from code does
    /// not call it.
    /// </summary>
    public class NumberSelectionComponent : ClickableComponent
    {
        public string Label;
        public List<float> PossibleValues = new List<float>();
        public List<string> PossibleValueLabels = new List<string>();
        public int Gap = 10;

        protected Texture2D LeftArrow;
        protected Texture2D RightArrow;
        protected int lastMouseX = -1;

        private int _currentIdx;

        /// <summary>
        /// The labels are shown as given when litteralValueLabels is set, else they are resource
        /// keys.
        /// </summary>
        public NumberSelectionComponent(ScreenComponent parent, string labelResourceKey,
            IList<float> values, IList<string> valueLabels, bool litteralValueLabels, ClickHandler changeHandler)
            : base(parent, changeHandler, 0, 0)
        {
            Label = global::Detour.Properties.Resources.ResourceManager.GetString(labelResourceKey, global::Detour.Properties.Resources.Culture);
            PossibleValues.AddRange(values);
            foreach (string s in valueLabels)
                PossibleValueLabels.Add(litteralValueLabels ? s : global::Detour.Properties.Resources.ResourceManager.GetString(s, global::Detour.Properties.Resources.Culture));

            LeftArrow = DetourBase.Gm.Content.Load<Texture2D>("GUI\\left_number_arrow");
            RightArrow = DetourBase.Gm.Content.Load<Texture2D>("GUI\\right_number_arrow");
            Width = 450;
            Height = Math.Max(LeftArrow.Height, (int)Detour.MeasureStringSafe(TheFont, "M").Y);
        }

        public int CurrentIdx
        {
            get { return _currentIdx; }
            set { _currentIdx = Math.Max(0, Math.Min(value, PossibleValues.Count - 1)); }
        }

        public float CurrentValue
        {
            get { return PossibleValues[_currentIdx]; }
            set { _currentIdx = GetNearestValueIndex(value); }
        }

        public string CurrentValueLabel
        {
            get { return PossibleValueLabels[_currentIdx]; }
        }

        /// <summary>
        /// The first value not below the one asked for, or the last value.
        /// </summary>
        public int GetNearestValueIndex(float value)
        {
            for (int i = 0; i < PossibleValues.Count; i++)
            {
                if (PossibleValues[i] >= value)
                    return i;
            }
            return PossibleValues.Count - 1;
        }

        public string Text
        {
            get { return string.Format(global::Detour.Properties.Resources.numbermenuitem_format, Label, CurrentValueLabel); }
        }

        /// <summary>
        /// Steps one value and tells the handler; the ends do not wrap.
        /// </summary>
        public void Step(int direction, Player p)
        {
            int idx = CurrentIdx + direction;
            if (idx < 0 || idx >= PossibleValues.Count)
                return;
            CurrentIdx = idx;
            DetourBase.Gm.PlayMenuClick();
            base.Fire(p != null ? p : (OwnerPlayer != null ? OwnerPlayer : DetourBase.Gm.ALocalGamer));
        }

        public override void NavMetaNext()
        {
            if (HasFocus && Active) Step(1, null);
        }

        public override void NavMetaPrev()
        {
            if (HasFocus && Active) Step(-1, null);
        }

        public override bool TakeGUIEvent(GUIEvent e)
        {
            lastMouseX = e.IsMouseValid ? e.MouseX : -1;
            return base.TakeGUIEvent(e);
        }

        /// <summary>
        /// A click on the left arrow steps back; any other click or action steps forward.
        /// </summary>
        public override void Fire(Player p)
        {
            if (lastMouseX >= 0 && lastMouseX < AbsoluteX + LeftArrow.Width + Gap / 2)
                Step(-1, p);
            else
                Step(1, p);
        }

        public override void Layout()
        {
            Width = Math.Max(Width, LeftArrow.Width + RightArrow.Width + 2 * Gap + (int)Detour.MeasureStringSafe(TheFont, Text).X);
            base.Layout();
        }

        public override void Draw(bool idle)
        {
            Color c = ComputeColor(false);
            SpriteFont f = ComputeFont();
            DetourBase.Sd.Draw(Dc, LeftArrow, new Vector2(AbsoluteX, AbsoluteY), c);
            DetourBase.Gm.DrawStringInCurrentBatch(Dc, f, AbsoluteX + LeftArrow.Width + Gap, AbsoluteY, c, Text);
            DetourBase.Sd.Draw(Dc, RightArrow, new Vector2(AbsoluteX + Width - RightArrow.Width, AbsoluteY), c);
            base.Draw(idle);
        }
    }
}
