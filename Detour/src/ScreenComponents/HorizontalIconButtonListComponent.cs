/*
 * Lays out a row of child buttons beside a 64x64 icon and moves focus between them. Layout places
 * each child a fixed step further right and is rerun on every Update and Draw, so size changes
 * show up immediately. CurrentChildIdx tracks the focused child. ScrollUp and ScrollDown move it
 * with wraparound, and NavNext and NavPrev pass navigation to the parent only when a wrap happens.
 * GUI events reach the children only while the list is active.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

namespace Detour.ScreenComponents
{
    public class HorizontalIconButtonListComponent : ClickableComponent
    {
        /// <summary>
        /// Horizontal offset of the first child from the list's left edge.
        /// </summary>
        public int PreGap = 104;
        public int Gap;
        public int IconSize = 64;
        public string IconResourceKey;
        public Texture2D IconTexture;
        public int CurrentChildIdx;

        public HorizontalIconButtonListComponent(ScreenComponent parent, string iconResource)
            : base(parent, 64, 64)
        {
            this.IconResourceKey = iconResource;
            // Loaded at construction, so the key must name a texture the content manager can load.
            this.IconTexture = Gm.Content.Load<Texture2D>(IconResourceKey);
            this.Width = this.Height = 64;
        }

        public override string ToString()
        {
            return "Horz List: " + Children.Count + " children";
        }

        public override void SetFocusToNthItem(int zeroBasedIndex)
        {
            base.SetFocusToNthItem(zeroBasedIndex);
            // Keeps the scroll index in step with the focus set by the base class.
            this.CurrentChildIdx = zeroBasedIndex;
        }

        /// <summary>
        /// Passes the event on to the children while active.
        /// </summary>
        /// <returns>True if specs are met to terminate processing</returns>
        public override bool TakeGUIEvent(GUIEvent e)
        {
            if (Active)
            {
                foreach (ScreenComponent child in Children)
                {
                    // The first child that consumes the event ends the loop; an inactive list
                    // consumes nothing.
                    if (child.TakeGUIEvent(e))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Called before each draw to handle any screen size changes.
        /// </summary>
        public override void Layout()
        {
            //resolution changed, so reposition our longer edge.
            Width = 64;
            LayoutSkipChildren();

            base.Layout();

            // The first child is placed at PreGap and each later one Gap + IconSize further right;
            // with Gap 0 and the defaults, the X offsets are 104, 168 and 232.
            int widthSoFar = PreGap;
            foreach (ScreenComponent child in Children)
            {
                child.X = widthSoFar;

                // The cached absolute position is measured from the parent's origin, not from this
                // component's.
                child.SetAbsoluteCachedPosition(this.Parent.AbsoluteX + widthSoFar,
                        this.Parent.AbsoluteY);

                widthSoFar += Gap + IconSize;
            }

            // I guess this is a faux pas
            // We notice that we should DRY out the logic in new components, 
            // rather than do this incredible hack, which we too have been guilty of
            // of over-riding Layout; ugh.
            _layoutIsValid = true;
        }

        public override void NavNext()
        {
            // The && chain scrolls only when the list is active and has a parent; a true result
            // means the index wrapped past the last child, so focus moves to the parent's next
            // item.
            if (Active && Parent != null && this.ScrollDown())
            {
                Parent.NavMetaNext();
            }
        }

        public override void NavPrev()
        {
            // Same as NavNext in reverse: a wrap past the first child hands focus to the parent's
            // previous item.
            if (Active && Parent != null && this.ScrollUp())
            {
                Parent.NavMetaPrev();
            }
        }

        /// <summary>
        /// Moves focus one child left, wrapping to the last child, and returns true on a wrap. With
        /// no children the index ends at -1 and nothing takes focus.
        /// </summary>
        public bool ScrollUp()
        {
            bool wrap = false;
            --this.CurrentChildIdx;
            if (this.CurrentChildIdx < 0)
            {
                this.CurrentChildIdx = Children.Count - 1;
                wrap = true;
            }
            if (Children.Count > 0)
                Children[this.CurrentChildIdx].TakeFocus();
            
            return wrap;
        }

        /// <summary>
        /// Mirror of ScrollUp; on an empty list the index resets to 0 and still reports a wrap.
        /// </summary>
        public bool ScrollDown()
        {
            bool wrap = false;
            ++this.CurrentChildIdx;
            if (this.CurrentChildIdx >= Children.Count)
            {
                this.CurrentChildIdx = 0;
                wrap = true;
            }
            if(Children.Count > 0)
                Children[this.CurrentChildIdx].TakeFocus();
            return wrap;
        }

        public override void LayoutSkipChildren()
        {
            base.LayoutSkipChildren();
        }

        public override void Update(bool idle)
        {
            // Laid out again every frame before the base update runs.
            Layout();
            base.Update(idle);
        }

        public override void Draw(bool idle)
        {
            if (!IsVisible)
                return;

            // Laid out again so the icon rectangle and children match the current screen before
            // drawing.
            Layout();

            Sd.Draw(this.Dc, this.IconTexture, this.AbsoluteRect, Color.White);

            base.Draw(idle); // we have kids now.  We must support them.
        }

        /// <summary>
        /// Draws the background square and the icon at 60 percent opacity, shifted by dx and dy
        /// from the current absolute rectangle.
        /// </summary>
        public void DrawOffsetPlaceholderIcon(int dx, int dy)
        {
            Rectangle r = AbsoluteRect;
            r.X += dx;
            r.Y += dy ;
            Sd.Draw(this.Dc, VerticalIconButtonListComponent.BackGreenSquare, r,
                new Color(1, 1, 1, .6f));
            Sd.Draw(this.Dc, IconTexture, r,
                new Color(1, 1, 1, .6f));
        }

        /// <summary>
        /// Points CurrentChildIdx at the given child by reference; a component that is not among
        /// Children leaves the index unchanged, and focus itself is not moved.
        /// </summary>
        internal void SetIdxTo(ScreenComponent screenComponent)
        {
            for (int i = 0; i < Children.Count(); ++i)
            {
                if (Children[i] == screenComponent)
                {
                    this.CurrentChildIdx = i;
                    return;
                }
            }
        }
    }
}
