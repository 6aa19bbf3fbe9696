/*
 * Stacks child components in a scrolling vertical list. Layout shows only the MaxRowsVisible rows
 * starting at TopOffset, spaces them VerticalSpacing apart, hides the rest and widens the list to
 * fit. NavNext and NavPrev move focus between focusable children and wrap at the ends.
 * EnsureSelectedVisible then shifts TopOffset so the focused row is in view. Both offset setters
 * invalidate layout when their value changes, and TopOffset is clamped to the scrollable range.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Detour.ScreenComponents {
    public class VerticalListComponent : ScreenComponent {
        public int TopMargine = 0;
        public int LeftMargine = 0;
        public int TopOffset {
            get { return _topOffset; }
            // The upper clamp runs before the lower one: with 12 children and 5 visible rows, 9
            // becomes 7; with 3 children and 10 rows the limit -7 is then raised to 0.
            set {
                if (value != _topOffset) {
                    _topOffset = value;
                    Invalidate();
                }

                if (_topOffset > Children.Count - MaxRowsVisible) {
                    _topOffset = Children.Count - MaxRowsVisible;
                    Invalidate();
                }
                if (_topOffset < 0 && _topOffset != 0) {
                    _topOffset = 0;
                    Invalidate();
                }
            }
        }
        /// <summary>
        /// -1 means no offset has been set yet; Add sets it to 0 on the first child, and the setter
        /// can't produce -1 again.
        /// </summary>
        private int _topOffset = -1;
        /// <summary>
        /// Effectively unlimited until a caller lowers it; the setter raises anything under 1 to 1.
        /// </summary>
        private int _maxRowsVisible = 10000;
        public int RightMargine = 20;
        public float VerticalSpacing = 56.5f;
        public int MaxRowsVisible {
            get { return _maxRowsVisible; }
            set {
                if (value != _maxRowsVisible) {
                    _maxRowsVisible = value;
                    Invalidate();
                }
                if (_maxRowsVisible < 1) {
                    _maxRowsVisible = 1;
                    Invalidate();
                }
            }
        }

        public void SetAllChildrenHeights(int h) {
            foreach(ScreenComponent c in Children) {
                c.Height = h;
            }
        }

        public VerticalListComponent(ScreenComponent parent)
            : base(parent) {
        }

        public override void Add(ScreenComponent child) {
            base.Add(child);

            if (TopOffset == -1)
                TopOffset = 0;
        }

        /// <summary>
        /// Children get the event in list order, hidden rows included, and the first that takes it
        /// ends the loop.
        /// </summary>
        public override bool TakeGUIEvent(GUIEvent e) {
            foreach (ScreenComponent c in Children)
                if (c.TakeGUIEvent(e))
                    return true;
            return false;
        }

        public override string ToString() {
            return "VerticalListComponent:";
        }

        public override void Layout() {
            base.Layout();
            int xLine = LeftMargine;
            float yLine = TopMargine;
            int cnt = 0;
            ForceInvalidDown();
            lock (Children) {
                foreach (ScreenComponent c in Children) {
                    if (cnt >= TopOffset && cnt < TopOffset + MaxRowsVisible) {
                        c.LocationMethod = ScreenComponent.LocationMethodEnum.UpperLeft;
                        c.X = xLine;
                        // Each row's y comes from the running float sum, truncated row by row.
                        // With spacing 56.5 the rows land at 0, 56, 113 and 169.
                        c.Y = (int) yLine; 
                        c.IsVisible = true;
                        // The child's absolute position is cached as the list's position plus its
                        // offset before the child lays itself out.
                        c.SetAbsoluteCachedPosition(AbsoluteX + xLine, AbsoluteY + (int)yLine);
                        // This loop only grows Width, so narrower rows never shrink the list.
                        Width = Math.Max(Width, c.X + c.Width);
                        c.Layout();
                        yLine += VerticalSpacing;
                    }
                    else {
                        c.IsVisible = false;
                    }
                    cnt ++;
                }
            }
        }

        public override void NavNext() {
            ScreenComponent prevSelected = GetFocusItem();
            ScreenComponent next = null;
            // simple collection nav
            bool found = false;
            // With no focused child, focus goes to the first focusable one. If nothing focusable
            // follows the focused child, focus wraps to the first.
            if (prevSelected == null)
                next = FindFirstFocusableChild();
            else {
                foreach (ScreenComponent c in Children) {
                    if (found && c.CanTakeFocus()) {
                        next = c; break;
                    }
                    else if (c == prevSelected) {
                        found = true;
                    }
                }
            }
            if (next == null)
                next = FindFirstFocusableChild();

            if (next != null) {
                if (prevSelected != null)
                    prevSelected.HasFocus = false;
                next.HasFocus = true;
            }
            EnsureSelectedVisible();
        }
        

        public override void NavPrev() {
            // Remembers the last focusable child before the focused one. If no child has focus,
            // this ends as the last focusable child. If the first one has focus, it falls back to
            // FindLastFocusableChild.
            ScreenComponent prevSelected = null;
            ScreenComponent prev = null;
            // do simple list nav
            foreach (ScreenComponent c in Children) {
                if (c.HasFocus) {
                    prevSelected = c; break;
                }
                else if (c.CanTakeFocus()) {
                    prev = c;
                }
            }
            if (prev == null)
                prev = FindLastFocusableChild();
            if (prev != null) {
                if (prevSelected != null)
                    prevSelected.HasFocus = false;
                prev.HasFocus = true;
            }
            EnsureSelectedVisible();
        }


        public void EnsureSelectedVisible() {
            int row = -1;
            for(int i = 0; i < Children.Count; i ++) {
                if(Children[i].HasFocus) {
                    row = i;
                    break;
                }
            }
            if (row == -1)
                return;
            if (row < TopOffset)
                TopOffset = row;
            else if (row >= TopOffset + MaxRowsVisible - 1) {
                TopOffset = row - MaxRowsVisible + 1;
                if (TopOffset < 0)
                    TopOffset = 0;
            }
        }
    }

}
