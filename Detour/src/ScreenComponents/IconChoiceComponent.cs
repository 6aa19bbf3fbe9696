/*
 * A left/right selector over numeric choices, each shown as an icon, a description and an optional
 * title. The choices live in parallel lists filled by Add, and CurrentIdx indexes all of them.
 * Update shows the entry at that index and steps it on gamepad input, while the arrow buttons step
 * it on click. NextValue and PrevValue wrap at the ends when WrapAround is set, and index changes
 * made through CurrentIdx call ValueChangedHandler. When Detour.IsPC is set, an accept button
 * calls the same handler that the A button calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PalmEngine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Detour.ScreenComponents
{
    public class IconChoiceComponent : ScreenComponent
    {
        private ImageButtonComponent LeftArrow, RightArrow;
        public TextureComponent IconView = null;
        TextBlockComponent DescriptionView;
        TextButtonComponent AcceptButton = null;
        private LabelComponent TopIconTitle;
        public int Pad = 3;
        public int iconDisplaySize = 64; //render the icon no bigger than 64 pixels
        public bool WrapAround = true;
        /// <summary>
        /// Entry i of each of these lists belongs to choice i, so they must grow together, which
        /// Add does.
        /// </summary>
        public List<float> PossibleValues = new List<float>();
        public List<String> PossibleValueIconResourceStrings = new List<string>();
        public List<String> PossibleValueDescriptionResourceStrings = new List<string>();
        /// <summary>
        /// Stays null until the four-argument Add is first used. If any entry has a title, add
        /// every entry with that overload so that title i matches choice i.
        /// </summary>
        public List<String> PossibleValueTitles = null;
        private int _currentIdx;
        public int CurrentIdx //choice index
        {
            get
            {
                return _currentIdx;
            }
            // ValueChangedHandler fires only when the index actually changes; assigning the
            // current index does nothing.
            set
            {
                if (_currentIdx != value)
                {
                    _currentIdx = value;
                    if(ValueChangedHandler != null)
                    {
                        ValueChangedHandler();
                    }
                }
            }
        }
        /// <summary>
        /// With no choices the getter throws because the index is out of range. The setter maps a
        /// value to an index through GetNearestValueIndex and writes the field directly, so
        /// ValueChangedHandler is not called.
        /// </summary>
        public float CurrentValue //choice value itself
        {
            get { return PossibleValues[_currentIdx]; }
            set
            {
                int result = GetNearestValueIndex(value);
                _currentIdx = result;
            }
        }
        private ScreenComponent.ClickHandler AcceptHandler;
        public Action ValueChangedHandler;
        /// <summary>
        /// Creates the arrows, icon view, description, title label and, when Detour.IsPC, the
        /// accept button as children. Their positions are set later in Layout.
        /// </summary>
        public IconChoiceComponent(ScreenComponent parent, Player ownerPlayer, ScreenComponent.ClickHandler acceptHandler) : base(parent)
        {
            OwnerPlayer = ownerPlayer;
            if(LeftArrow == null)
            {
                AcceptHandler = acceptHandler;
                LeftArrow = new ImageButtonComponent(this, "GUI\\left_number_arrow", LeftArrowClicked, 0, 0);
                LeftArrow.LocationMethod = LocationMethodEnum.UpperLeft;
                LeftArrow.SetupDefaultFocusTexture();
                LeftArrow.IsClickTakesFocus = true;

                RightArrow = new ImageButtonComponent(this, "GUI\\right_number_arrow", RightArrowClicked, 0, 0);
                RightArrow.LocationMethod = LocationMethodEnum.UpperRight;
                RightArrow.SetupDefaultFocusTexture();
                RightArrow.IsClickTakesFocus = true;

                IconView = new TextureComponent(this, null, 0, 0);
                IconView.LocationMethod = LocationMethodEnum.UpperCenter;
                IconView.Width = IconView.Height = iconDisplaySize;

                //since most texture will be over-sized (or granular), we don't want
                //to blow out UI. simply set to golden-size 256-pixel wide icons
                IconView.ForcedWidth = 256;
                IconView.ForcedHeight = 256;

                DescriptionView = new TextBlockComponent(this, "blank_text");
                DescriptionView.LocationMethod = LocationMethodEnum.UpperCenter;

                if(Detour.IsPC)
                {
                    AcceptButton = new TextButtonComponent(this, "abutton_default_prompt", acceptHandler);
                    AcceptButton.LocationMethod = LocationMethodEnum.LowerCenter;
                    AcceptButton.TextAlignment = LocationMethodEnum.Centered;
                    AcceptButton.SetupDefaultFocusTexture();
                    AcceptButton.IsClickTakesFocus = true;
                }

                TopIconTitle = new LabelComponent(this, "blank_text");
                TopIconTitle.LocationMethod = LocationMethodEnum.UpperCenter;
                TopIconTitle.TextAlignment = LocationMethodEnum.Centered;
                TopIconTitle.Y = -30;
            }

            _currentIdx = 0;
        }

        public void Add(float val, String iconResource, String descriptionResource)
        {
            PossibleValues.Add(val);
            PossibleValueIconResourceStrings.Add(iconResource);
            PossibleValueDescriptionResourceStrings.Add(descriptionResource);
        }

        public void Add(float val, String iconResource, String descriptionResource, String titleResource)
        {
            PossibleValues.Add(val);
            PossibleValueIconResourceStrings.Add(iconResource);
            PossibleValueDescriptionResourceStrings.Add(descriptionResource);
            if (PossibleValueTitles == null)
            {
                PossibleValueTitles = new List<string>();
            }
            PossibleValueTitles.Add(titleResource); 
        }

        /// <summary>
        /// After an exact match, returns the first value in list order that is at least the given
        /// one, otherwise the last index. Example: with values {1, 5, 3}, 4 gives index 1 and 9
        /// gives index 2. With no values it returns -1.
        /// </summary>
        public int GetNearestValueIndex(float value)
        {
            // An exact value is taken wherever it stands, since the values need not be in order.
            int exact = PossibleValues.IndexOf(value);
            if (exact >= 0)
                return exact;
            int idx = 0;
            foreach(float cv in PossibleValues)
            {
                if(cv >= value)
                {
                    return idx;
                }
                idx++;
            }
            return PossibleValues.Count - 1; //last index
        }

        /// <summary>
        /// Sizes the icon to iconDisplaySize unless a forced size is set. It then places the arrows
        /// at half the icon's height and the description at the icon height plus 25, before the
        /// base class lays out the children.
        /// </summary>
        public override void Layout()
        {
            LayoutSkipChildren();
            if (IconView.ForceSize == false)
            {
                IconView.Width = iconDisplaySize;
                IconView.Height = iconDisplaySize;
            }

            IconView.Y = 5;

            LeftArrow.X = 2;
            LeftArrow.Y = IconView.Height / 2;

            RightArrow.X = -2;
            RightArrow.Y = IconView.Height / 2;

            // The description is 20 pixels narrower than the component: a width of 300 gives 280.
            DescriptionView.Width = this.Width - 20;
            DescriptionView.X = 0;
            DescriptionView.Y = IconView.Height + 5 + 20;

            if (AcceptButton != null)
            {
                AcceptButton.Y = -20;
            }
            base.Layout();
        }
        public override void LayoutSkipChildren()
        {
            base.LayoutSkipChildren();
        }

        public void SetupActiveOnly(List<int> activeIconClientIds)
        {
            // The choices are values, not children: the first active value is shown, and the
            // arrows and the accept button are active while the shown value is.
            if (activeIconClientIds.Count > 0)
                CurrentValue = activeIconClientIds[0];
            // All clickable children are switched off first, then all are switched back on
            // together if the shown value, truncated to int, is in the list. With an empty list
            // they all stay off.
            for(int i=0;i<this.Children.Count;i++)
            {
                if(Children[i] is ClickableComponent)
                    (Children[i] as ClickableComponent).Active = false;
            }
            for (int i = 0; i < this.Children.Count; i++)
            {
                if (Children[i] is ClickableComponent)
                    if(activeIconClientIds.Contains((int)CurrentValue))
                        (Children[i] as ClickableComponent).Active = true;   
            }
        }

        /// <summary>
        /// While descriptions exist, each call sets the shown texture, text and title from
        /// CurrentIdx. It then handles at most one input: right takes priority over left, and both
        /// take priority over A.
        /// </summary>
        public override void Update(bool idle)
        {
            base.Update(idle);
            if(this.PossibleValueDescriptionResourceStrings.Count > 0)
            {
                IconView.SetTexture(PossibleValueIconResourceStrings[CurrentIdx],true);
                DescriptionView.SetText(PossibleValueDescriptionResourceStrings[CurrentIdx]);
                if(PossibleValueTitles != null)
                {
                    this.TopIconTitle.SetLabel(PossibleValueTitles[CurrentIdx]);
                }
                if (DetourBase.Gm.IsAnyPlayerButtonPressed(Buttons.LeftThumbstickRight) || DetourBase.Gm.IsAnyPlayerButtonPressed(Buttons.DPadRight))
                {
                    this.NextValue();
                }
                else if (DetourBase.Gm.IsAnyPlayerButtonPressed(Buttons.LeftThumbstickLeft) ||  DetourBase.Gm.IsAnyPlayerButtonPressed(Buttons.DPadLeft))
                {
                    this.PrevValue();
                }

                else if (DetourBase.Gm.IsAnyPlayerButtonPressed(Buttons.A))
                {
                    // The accept handler receives OwnerPlayer and no next screen.
                    if(this.AcceptHandler != null)
                        this.AcceptHandler(this, OwnerPlayer, null);
                }
            }
        }

        void LeftArrowClicked(ScreenComponent source, Player p, ScreenComponent nextScreen)
        {
            PrevValue();
        }

        void RightArrowClicked(ScreenComponent source, Player p, ScreenComponent nextScreen)
        {
            NextValue();
        }

        /// <summary>
        /// Goes through CurrentIdx so that ValueChangedHandler fires. With three values at index 2,
        /// the next step wraps to 0 when WrapAround is true and otherwise stays at 2.
        /// </summary>
        public void NextValue()
        {
            if (CurrentIdx < PossibleValues.Count - 1)
            {
                this.CurrentIdx += 1;
            }
            else
            {
                if(this.WrapAround == true)
                    this.CurrentIdx = 0;
            }
        }

        /// <summary>
        /// Mirror of NextValue: index 0 wraps to the last index when WrapAround is true and
        /// otherwise stays put.
        /// </summary>
        public void PrevValue()
        {
            if (CurrentIdx > 0)
            {
                this.CurrentIdx -= 1;
            }
            else
            {
                if(this.WrapAround == true)
                    this.CurrentIdx = PossibleValues.Count - 1;
            }
        }
    }
}
