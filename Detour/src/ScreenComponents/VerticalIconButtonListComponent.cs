/*
 * A stack of icon rows in which CurrentHListIdx picks the one child row that is visible and
 * active. Meta navigation moves that index with wrap-around, switches visibility and active state
 * through SetChildVisibility, and focuses the first item of the new row. Plain navigation moves
 * within a row, and the scroll methods spill over to the neighbouring row at either end. Draw
 * shows an optional backdrop, then the current row, then placeholder icons for the next and
 * previous rows 100 pixels below and above. The neighbouring rows are used as
 * HorizontalIconButtonListComponent.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Detour.Screens;
using Microsoft.Xna.Framework;

namespace Detour.ScreenComponents {
    public class VerticalIconButtonListComponent : ClickableComponent {

        /// <summary>
        /// Index into Children for the row being shown; every change made here wraps it so it stays
        /// below Children.Count.
        /// </summary>
        int CurrentHListIdx = 0;

        public bool ShowRosette = true;
        public float RosetteScale = 0.75f;

        public static Texture2D Rosette;
        public static Texture2D BackGreenSquare;

        /// <summary>
        /// Loads the shared textures once for the type and picks the rosette art by platform, so
        /// Gm.Content must be ready before the type is first used.
        /// </summary>
        static VerticalIconButtonListComponent() {
            if (Detour.IsPC) {
                Rosette = DetourBase.Gm.Content.Load<Texture2D>("GUI\\pc_itemmenubg");
            }
            else {
                Rosette = DetourBase.Gm.Content.Load<Texture2D>("GUI\\dpad");
            }
            BackGreenSquare = DetourBase.Gm.Content.Load<Texture2D>("GUI\\itembox");
        }
        
        public VerticalIconButtonListComponent(ScreenComponent parent) : base(parent, 64, 64) {
            Width = 64;
            Height = 64;
        }

        /// <summary>
        /// Selects the first child whose ClientInt matches. With no match the index stays as it
        /// was. Visibility is not refreshed here.
        /// </summary>
        public void SetCurrentItemById(int menuId) {
            for (int n = 0; n < Children.Count; n++) {
                if (Children[n].ClientInt == menuId) {
                    CurrentHListIdx = n;
                    break;
                }
            }
        }

        public override void Layout() {
            base.Layout();
        }

        public override void Update(bool idle) {
            base.Layout();
            base.Update(idle);
        }

        public override void Draw(bool idle) {
            if (ShowRosette) {
                // The scaled rosette is centred on the middle of the 64-pixel box: at scale 0.75 a
                // 128-pixel texture becomes 96 wide and starts 16 pixels left of AbsoluteX.
                int w = (int)(Rosette.Width * RosetteScale);
                int h = (int)(Rosette.Height * RosetteScale);

                Sd.Draw(Dc,
                        Rosette,
                        new Rectangle(AbsoluteX - w / 2 + 32,
                                      AbsoluteY - w / 2 + 32,
                                      w, h),
                        TheColor);

                Sd.Draw(Dc,
                        BackGreenSquare,
                        new Rectangle((int)AbsoluteX,
                                      (int)AbsoluteY,
                                      64, 64),
                        TheColor);

            }

            Children[CurrentHListIdx].Draw(idle);

            if (Detour.ShowComponentOutlines) {
                Gm.DrawRect(Dc, AbsoluteRect, Color.Red, 0);
            }

            int offs = 100;

            // The next row wraps around: with 3 rows and index 2, (2+1)%3 = 0. The previous row
            // wraps from 0 back to Count-1.
            int hidx = (CurrentHListIdx + 1) % Children.Count;

            var child = Children[hidx] as HorizontalIconButtonListComponent;
            child.DrawOffsetPlaceholderIcon(0, offs);

            hidx = CurrentHListIdx - 1;
            if (hidx < 0) {
                hidx = Children.Count - 1;
            }

            child = Children[hidx] as HorizontalIconButtonListComponent;
            child.DrawOffsetPlaceholderIcon(0, -offs);
        }

        /// <summary>
        /// Offers the event to every child in order, whichever row is current, and stops at the
        /// first child that returns true.
        /// </summary>
        public override bool TakeGUIEvent(GUIEvent e) {
            foreach (ScreenComponent sc in Children) {
                if (sc.TakeGUIEvent(e)) return true;
            }
            return false;
        }

        public override void NavNext() {
            base.NavNext();
        }

        public override void NavPrev() {
            base.NavPrev();
        }

        /// <summary>
        /// Moves to the next row, wrapping to 0, shows only that row and focuses its first item.
        /// </summary>
        public override void NavMetaNext() {
            CurrentHListIdx++;
            if (CurrentHListIdx >= Children.Count) {
                CurrentHListIdx = 0;
            }
            SetChildVisibility();
            Children[CurrentHListIdx].SetFocusToNthItem(0);
        }

        public void Reset() {
            CurrentHListIdx = 0;
            SetChildVisibility();
            Children[CurrentHListIdx].SetFocusToNthItem(0);
        }

        public override void NavMetaPrev() {
            CurrentHListIdx--;
            if (CurrentHListIdx < 0) CurrentHListIdx = Children.Count - 1;
            SetChildVisibility();
            Children[CurrentHListIdx].SetFocusToNthItem(0);
        }

        /// <summary>
        /// Shows and activates the current row and hides all the others; the active flag changes
        /// only on children that are ClickableComponent.
        /// </summary>
        void SetChildVisibility() {
            int n = 0;
            foreach (ScreenComponent sc in Children) {
                if (CurrentHListIdx == n) {
                    sc.IsVisible = true;
                    if (sc is ClickableComponent) (sc as ClickableComponent).Active = true;
                }
                else {
                    sc.IsVisible = false;
                    if (sc is ClickableComponent) (sc as ClickableComponent).Active = false;
                }
                n++;
            }
        }

        /// <summary>
        /// Acts only when selfC is one of the rows and childC is one of its direct children. Focus
        /// goes to the row and then to the item, and that row becomes current. With no match
        /// nothing changes.
        /// </summary>
        public void SetFocusSelfAndChildItems(ScreenComponent selfC, ScreenComponent childC) {
            for (int n = 0; n < Children.Count; n++) {
                if (Children[n] != selfC) continue;
                for (int k = 0; k < selfC.Children.Count; k++) {
                    if (selfC.Children[k] != childC) continue;
                    selfC.TakeFocus();
                    childC.TakeFocus();
                    CurrentHListIdx = n;
                    SetChildVisibility();
                    break;
                }
            }
        }

        /// <summary>
        /// An empty row, or focus already on the row's last item, moves on to the first item of the
        /// next row; otherwise focus steps forward within the row.
        /// </summary>
        internal void ScrollSelectPlus() {
              if (Children[CurrentHListIdx].HasNoSelectableChildren) {
                  NavMetaNext();
                  Children[CurrentHListIdx].SetFocusToNthItem(0);
              }
              else if (Children[CurrentHListIdx].IsFocusOnLastFocasableItem) {
                  NavMetaNext();
                  Children[CurrentHListIdx].SetFocusToNthItem(0);
              }
              else NavNext();
        }

        /// <summary>
        /// Mirrors ScrollSelectPlus: stepping back from an empty row or from the first item lands
        /// on the last item of the previous row.
        /// </summary>
        internal void ScrollSelectMinus() {
            if (Children[CurrentHListIdx].HasNoSelectableChildren) {
                NavMetaPrev();
                Children[CurrentHListIdx].SetFocusToLastItem();
            }
            else if (Children[CurrentHListIdx].IsFocusOnFirstFocasableItem) {
                NavMetaPrev();
                Children[CurrentHListIdx].SetFocusToLastItem();
            }
            else NavPrev();
        }


    }
}
