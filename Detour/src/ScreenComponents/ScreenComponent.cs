/*
 * Holds the base node of a tree of on-screen GUI components. Each node registers with its parent
 * when constructed, copies the parent's owning player, and passes updates, input events,
 * navigation and drawing down to its children in list order. Position is stored as a rectangle
 * relative to an anchor on the parent chosen by LocationMethod. Any size or position change marks
 * the node and all its ancestors invalid, and Layout then walks down the tree computing cached
 * absolute positions, parent before child. Gaining focus clears focus on the root's whole subtree
 * first, mouse hover clears hover the same way, and a shared blink timer reset on each change
 * drives AddInBlinking.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Detour.Screens;

using PalmEngine;

namespace Detour.ScreenComponents
{
    public class ScreenComponent : DetourBase
    {
        /// <summary>
        /// Set by the constructor; null marks a root, whose own X and Y are used directly as its
        /// absolute position.
        /// </summary>
        public ScreenComponent Parent = null;
        public List<ScreenComponent> Children = new List<ScreenComponent>();
        public string Id = "generic";
        /// <summary>
        /// Start time, in game seconds, of the blink cycle, shared by every component. Any hover or
        /// focus change resets it, so all blinking restarts together at multiplier 0.75.
        /// </summary>
        public static double blinkTimerBase = 0;
        public Player OwnerPlayer = null;
        public string Tooltip = null;
        public string Description = null;
        public bool IsLeaderBoxOnly = false;

        public float BlinkTimeSeconds = 0;

        public object ClientObject;
        public int ClientInt = 0;

        /// <summary>
        /// Layout sets LayoutHappenedThisFrame; Update copies it into LayoutHappenedLastFrame and
        /// then clears it.
        /// </summary>
        public bool LayoutHappenedThisFrame = false;
        public bool LayoutHappenedLastFrame = true;

        /// <summary>
        /// Signature used by the hover handlers; HasHover calls them with only the source set,
        /// passing null for the player and the next screen.
        /// </summary>
        public delegate void ClickHandler(ScreenComponent source, Player p, ScreenComponent nextScreen);
        public int GridX = -1;
        public int GridY = -1;
        public int GridIdx = -1;
        public ClickHandler GotHoverHandler = null;
        public ClickHandler LostHoverHandler = null;

        public bool FlashMe = false;
 	 	public bool IsClickTakesFocus = false;
        public bool IsHoverTakesFocus = true;
        public bool IsHoverHighlights = false;

        bool _hasHover = false;
        bool _hasFocus = false;
       
        public EventHandler OnFocus;
        public EventHandler OnBlur; 
        Rectangle _rect;

        /// <summary>
        /// Anchor on the parent used by LayoutSkipChildren; Rect.X and Rect.Y are offsets added to
        /// the anchored position, not coordinates inside the parent.
        /// </summary>
        public enum LocationMethodEnum { UpperLeft=0, LowerLeft=1, UpperRight=2, LowerRight=3, Centered=4, UpperCenter=5, LowerCenter=6, CenterLeft=7, CenterRight=8 }
        public LocationMethodEnum LocationMethod;

        /// <summary>
        /// Starts false, so a new child is laid out by its parent's next Layout.
        /// </summary>
        protected bool _layoutIsValid = false;
        /// <summary>
        /// Filled only by SetAbsoluteCachedPosition, so AbsoluteX, AbsoluteCenterX and AbsoluteRect
        /// are only as current as the last layout, and are zero before the first one.
        /// </summary>
        Point _absolutePt;
        Point _absoluteCenterPt;

        /// <summary>
        /// Pushes the player down the whole subtree, so Dc on every descendant resolves to that
        /// player's draw context; children created later copy it in their constructor.
        /// </summary>
        public void SetOwnerPlayer(Player p)
        {
            OwnerPlayer = p;
            for (int i = 0; i < Children.Count; i++)
            {
                Children[i].SetOwnerPlayer(p);
            }
        }

        /// <summary>
        /// Falls back to the game-wide draw context when no player owns the component.
        /// </summary>
        public ScreenDrawContext Dc
        {
            get
            {
                if (OwnerPlayer == null)
                    return Gm.DrawContext;
                return OwnerPlayer.DrawContext;
            }
        }

        public override string ToString()
        {
            return "ScreenComponent: " + Id;
        }


        bool _active = true;
        public bool Active
        {
            get { return _active; }
            set { _active = value; }
        }
        public bool IsVisible = true;

        /// <summary>
        /// The component joins the parent before Width and Height are set; those setters call
        /// Invalidate, which therefore also marks the parent invalid. Parent.Add throws if this
        /// instance is already in the parent's list.
        /// </summary>
        public ScreenComponent(ScreenComponent parent)
        {
            if (parent == this)
            {
                throw new Exception("Having self as parent not allowed");
            }
            Parent = parent;
            if (Parent != null)
            {
                Parent.Add(this);
                OwnerPlayer = Parent.OwnerPlayer;
            }
            Width = 200;
            Height = 40;
        }

        /// <summary>
        /// A width of 0 selects the 200 by 40 default and ignores height; any nonzero width takes
        /// both values as given.
        /// </summary>
        public ScreenComponent(ScreenComponent parent, int width, int height)
        {
            if (parent == this)
            {
                throw new Exception("Having self as parent not allowed");
            }
            Parent = parent;
            if (Parent != null)
            {
                Parent.Add(this);
                OwnerPlayer = Parent.OwnerPlayer;
            }
            if (width != 0)
            {
                Width = width;
                Height = height;
            }
            else
            {
                Width = 200;
                Height = 40;
            }
        }

        /// <summary>
        /// A duplicate child throws rather than being ignored; the child's own Parent field is not
        /// checked or set here.
        /// </summary>
        public virtual void Add(ScreenComponent child)
        {
            if (Children.Contains(child))
            {
                throw new Exception("Child already added to this parent of ScreenComponent.");
            }
            Children.Add(child);
        }

        /// <summary>
        /// Only detaches this component from its parent; its own children stay attached to it.
        /// </summary>
        public virtual void Dispose()
        {
            if (Parent != null)
            {
                lock (Parent.Children)
                {
                    if (Parent.Children.Contains(this))
                    {
                        Parent.Children.Remove(this);
                    }
                }
            }
        }

        /// <summary>
        /// The loop ends only when the list is empty, so each child's Dispose, overrides included,
        /// must remove that child from Children, as the base Dispose does. The child's Dispose
        /// re-enters this same lock on the same thread, which C# locks allow.
        /// </summary>
        public virtual void DisposeAllChildern()
        {
            lock (Children)
            {
                while (Children.Count() > 0)
                {
                    Children[Children.Count() - 1].Dispose();
                }
            }
        }

        public SpriteBatch Sb
        {
            get { return Gm.TheSpriteBatch; }
        }

        /// <summary>
        /// Ends the current default sprite batch and begins a new one, so everything drawn so far
        /// is submitted before later draws.
        /// </summary>
        public void FlushGraphics()
        {
            Gm.EndDrawDefault();
            Gm.BeginDrawDefault("Flush Graphics");
        }

        public bool HasFocus
        {
            set
            {
                // Only a real change proceeds, so assigning the current value raises nothing.
                if (value != _hasFocus)
                {
                    if (value)
                    {
                        // Clears focus from every component in the root's tree, this one included,
                        // whose flag is still false so nothing fires for it; other components
                        // therefore lose focus before this one gains it.
                        TopLevelParent.ClearFocus();
                        blinkTimerBase = Detour.Gt.TotalGameTime.TotalSeconds;
                    }
                    // Whenever OnBlur or OnFocus is raised here, the virtual GotFocus and
                    // LostFocus hooks are skipped. In every branch _hasFocus is updated before the
                    // handler or hook runs, so they see the new state.
                    if (_hasFocus && OnBlur != null)
                    {
                        _hasFocus = value;
                        OnBlur(this, null);
                    }
                    else if (OnFocus != null)
                    {
                        _hasFocus = value;
                        OnFocus(this, null);
                    }
                    else
                    {
                        _hasFocus = value;
                        if (value)
                        {
                            GotFocus();
                        }
                        else
                        {
                            LostFocus();
                        }
                    }
                }
            }
            get { return _hasFocus; }
        }

        /// <summary>
        /// Besides taking focus, keeps a HorizontalIconButtonListComponent parent's selected index
        /// pointing at this child.
        /// </summary>
        public void TakeFocus()
        {
            HasFocus = true;
            if (Parent is HorizontalIconButtonListComponent)
            {
                (Parent as HorizontalIconButtonListComponent).SetIdxTo(this);
            }
        }

        public bool HasHover
        {
            set
            {
                // The flag is stored before the handlers run, so GotHoverHandler and
                // LostHoverHandler see the new value.
                bool changed = (_hasHover != value);
                _hasHover = value;
                if (changed)
                {
                    blinkTimerBase = Detour.Gt.TotalGameTime.TotalSeconds;
                    if (value && GotHoverHandler != null)
                    {
                        GotHoverHandler(this, null, null);
                    }
                    else if (!value && LostHoverHandler != null)
                    {
                        LostHoverHandler(this, null, null);
                    }
                }
                // Runs on every true assignment, not only on a change, so each mouse event inside
                // the component reapplies the tooltip.
                if ( value && Tooltip != null)
                {
                    SetTooltipTextLitteral(Tooltip);
                }
            }
            get { return _hasHover; }
        }

        /// <summary>
        /// Union of a 1 by 1 rectangle at this component's absolute position with the same result
        /// from every descendant. The component's own width and height are not included, so a leaf
        /// yields 1 by 1. It uses cached positions and so reflects the last layout.
        /// </summary>
        public virtual Rectangle FindOverallAbsoluteRect()
        {
            Rectangle retval = new Rectangle(AbsoluteX, AbsoluteY, 1, 1);
            for (int i = 0; i < Children.Count; i++)
            {
                Rectangle cRect = Children[i].FindOverallAbsoluteRect();
                retval = MergeRects(retval, cRect);
            }
            return retval;
        }

        /// <summary>
        /// Builds the smallest rectangle covering both. The rectangle with the larger left or top
        /// edge is moved back to the smaller edge and grown by the difference, then the larger
        /// width and height are kept. Example: r1 (10,10,5,5) and r2 (0,20,4,4) give (0,10,15,14),
        /// spanning x 0 to 15 and y 10 to 24.
        /// </summary>
        public static Rectangle MergeRects(Rectangle r1, Rectangle r2)
        {
            if (r2.X < r1.X)
            {
                r1.Width += (r1.X - r2.X);
                r1.X = r2.X;
            }
            else if (r1.X < r2.X)
            {
                r2.Width += (r2.X - r1.X);
                r2.X = r1.X;
            }
            if (r2.Y < r1.Y)
            {
                r1.Height += (r1.Y - r2.Y);
                r1.Y = r2.Y;
            }
            else if (r1.Y < r2.Y)
            {
                r2.Height += (r2.Y - r1.Y);
                r2.Y = r1.Y;
            }
            if (r1.Width < r2.Width)
            {
                r1.Width = r2.Width;
            }
            if (r1.Height < r2.Height)
            {
                r1.Height = r2.Height;
            }
            return r1;
        }

        /// <summary>
        /// Indexes out of range are ignored. Setting false and then true forces a real change even
        /// if the child already had focus, so its handlers fire again, the tree's focus is cleared
        /// and the blink timer restarts. Neither visibility nor CanTakeFocus is checked here.
        /// </summary>
        public virtual void SetFocusToNthItem(int zeroBasedIndex)
        {
            if (zeroBasedIndex < 0)
            {
                return;
            }
            if (zeroBasedIndex >= Children.Count)
            {
                return;
            }
            Children[zeroBasedIndex].HasFocus = false;
            Children[zeroBasedIndex].HasFocus = true;
        }

        /// <summary>
        /// Picks the last child that is both visible and focusable; with none, nothing changes.
        /// </summary>
        public virtual void SetFocusToLastItem()
        {
            for (int i = Children.Count - 1; i >= 0; i--)
            {
                if (Children[i].IsVisible && Children[i].CanTakeFocus())
                {
                    SetFocusToNthItem(i);
                    return;
                }
            }
        }

        /// <summary>
        /// An inactive component neither reacts nor passes the event on, so its whole subtree
        /// ignores it. The result is false in every case.
        /// </summary>
        public virtual bool TakeGUIEvent(GUIEvent e)
        {
            if (!Active)
            {
                return false;
            }

            if (e.IsMouseValid)
            {
                if (AbsoluteRect.Contains(e.MouseX, e.MouseY))
                {
                    if (CanTakeHover())
                    {
                        // Hover is cleared across the whole tree first, leaving a single hovered
                        // component. Because children get the event after their parent, a
                        // hoverable child that also contains the point takes hover from it, and
                        // the last such component in tree order ends up hovered.
                        TopLevelParent.ClearHover();
                        HasHover = true;

                        if (IsHoverTakesFocus && HasHover)
                        {
                            HasFocus = true;
                        }
                    }
                }
                else
                {
                    // Leaving the rectangle drops focus along with hover, but only for a component
                    // that had hover; focus given by other means is kept while the mouse is
                    // elsewhere.
                    if (HasHover)
                    {
                        HasHover = false;
                        HasFocus = false;
                    }
                }
            }

            foreach (ScreenComponent child in Children)
            {
                child.TakeGUIEvent(e);
            }
            return false;
        }

        public ScreenComponent FocusItem
        {
            get
            {
                return GetFocusItem();
            }
        }
        /// <summary>
        /// Depth-first, parent before children in list order; returns the first focused component
        /// found, or null when nothing in the subtree has focus.
        /// </summary>
        public virtual ScreenComponent GetFocusItem()
        {
            if (HasFocus)
            {
                return this;
            }
            lock (Children)
            {
                foreach (ScreenComponent child in Children)
                {
                    ScreenComponent retVal = child.GetFocusItem();
                    if (retVal != null)
                    {
                        return retVal;
                    }
                }
            }
            return null;
        }

        public Rectangle Rect
        {
            get { return _rect; }
            set
            {
                Invalidate();
                _rect = value;
            }
        }

        // Invalidate - a flag that tells PalmEngine not to draw since we may have invalid values
        public virtual void Invalidate()
        {
            // Walks up to the root, so a Layout started from the root reaches this component even
            // though its ancestors were valid before.
            _layoutIsValid = false;
            if (Parent != null)
            {
                Parent.Invalidate();
            }
        }

        // IsValid - test a flag that tells PalmEngine not to draw since we may have invalid values
        public bool IsValid
        {
            get { return _layoutIsValid; }
        }

        /// <summary>
        /// Marks the whole subtree valid without computing any positions, so the next Layout skips
        /// these children unless their parent moved.
        /// </summary>
        public void ForceValid()
        {
            lock (Children)
            {
                _layoutIsValid = true;
                foreach (ScreenComponent child in Children)
                {
                    child.ForceValid();
                }
            }
        }

        /// <summary>
        /// Marks the whole subtree invalid, so the next Layout of this component recomputes every
        /// descendant; ancestors are not invalidated.
        /// </summary>
        public void ForceInvalidDown()
        {
            lock (Children)
            {
                _layoutIsValid = false;
                foreach (ScreenComponent child in Children)
                {
                    child.ForceInvalidDown();
                }
            }
        }

        /// <summary>
        /// Looks only at direct children: returns the focus state of the first focusable child, or
        /// false when none can take focus.
        /// </summary>
        public bool IsFocusOnFirstFocasableItem
        {
            get
            {
                foreach (ScreenComponent child in Children)
                {
                    if (child.CanTakeFocus())
                    {
                        return child.HasFocus;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Overwrites the result with each focusable child in turn, so it ends as the focus state
        /// of the last one, or false when none can take focus.
        /// </summary>
        public bool IsFocusOnLastFocasableItem
        {
            get
            {
                bool retVal = false;
                foreach (ScreenComponent child in Children)
                {
                    if (child.CanTakeFocus())
                    {
                        retVal = child.HasFocus;
                    }
                }
                return retVal;
            }
        }


        /// <summary>
        /// Base components take neither focus nor hover; subclasses opt in by overriding these, and
        /// the focus and hover logic across the tree tests them.
        /// </summary>
        public virtual bool CanTakeFocus()
        {
            return false;
        }

        public virtual bool CanTakeHover()
        {
            return false;
        }

        public virtual void GotFocus()
        {
        }

        public virtual void LostFocus()
        {
        }

        public ScreenComponent FindFirstFocusableChild()
        {
            foreach(ScreenComponent child in Children)
            {
                if (child.CanTakeFocus())
                {
                    return child;
                }
            }
            return null;
        }

        public ScreenComponent FindLastFocusableChild()
        {
            ScreenComponent retVal = null;
            foreach (ScreenComponent child in Children)
            {
                if (child.CanTakeFocus())
                {
                    retVal = child;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Only a focused component containing the point counts. The search runs depth-first with
        /// the parent first, so an unfocused component yields null unless a focused descendant
        /// contains the point. The point is passed by reference but is not changed here.
        /// </summary>
        public virtual ScreenComponent GetClickTarget(ref Point screenAbsolutePt)
        {
            if (HasFocus)
            {
                if (AbsoluteRect.Contains(screenAbsolutePt))
                {
                    return this;
                }
            }
            lock (Children)
            {
                foreach (ScreenComponent child in Children)
                {
                    ScreenComponent retVal = child.GetClickTarget(ref screenAbsolutePt);
                    if (retVal != null)
                    {
                        return retVal;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The argument is not used; the component focuses itself, which clears focus elsewhere in
        /// the tree.
        /// </summary>
        public virtual void ItemTookFocus(ScreenComponent m)
        {
            HasFocus = true;
        }

        /// <summary>
        /// Recursive; each component that had focus goes through the HasFocus setter's change
        /// handling.
        /// </summary>
        public virtual void ClearFocus()
        {
            HasFocus = false;
            lock (Children)
            {
                foreach (ScreenComponent s in Children)
                {
                    s.ClearFocus();
                }
            }
        }

        public virtual void ClearHover()
        {
            HasHover = false;
            lock (Children)
            {
                foreach (ScreenComponent s in Children)
                {
                    s.ClearHover();
                }
            }
        }

        /// <summary>
        /// Does nothing if anything in this subtree already has focus; otherwise focuses the first
        /// focusable direct child, ignoring visibility and deeper descendants.
        /// </summary>
        public virtual void EnsureFocus()
        {
            if (GetFocusItem() != null)
            {
                return;
            }
            ClearFocus();
            foreach (ScreenComponent s in Children)
            {
                if (s.CanTakeFocus())
                {
                    s.HasFocus = true;
                    break;
                }
            }
        }

        public bool HasNoSelectableChildren
        {
            get
            {
                foreach (ScreenComponent s in Children)
                {
                    if (s.CanTakeFocus())
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// LayoutHappenedLastFrame ends up reporting whether a layout ran since the previous
        /// Update.
        /// </summary>
        public virtual void Update(bool idle)
        {
            LayoutHappenedLastFrame = LayoutHappenedThisFrame;
            LayoutHappenedThisFrame = false;
            lock (Children)
            {
                foreach (ScreenComponent child in Children)
                {
                    child.Update(idle);
                }
            }
        }

        //
        // Default Nav methods that iterate over children
        //
        public virtual void NavNext()
        {
            // Each navigation call reaches every child, focused or not; a component that should
            // react only when focused must override these.
            lock (Children)
            {
                foreach (ScreenComponent c in Children)
                {
                    c.NavNext();
                }
            }
        }

        public virtual void NavPrev()
        {
            lock (Children)
            {
                foreach (ScreenComponent c in Children)
                {
                    c.NavPrev();
                }
            }
        }

        public virtual void NavMetaNext()
        {
            lock (Children)
            {
                foreach (ScreenComponent c in Children)
                {
                    c.NavMetaNext();
                }
            }
        }

        public virtual void NavMetaPrev()
        {
            lock (Children)
            {
                foreach (ScreenComponent c in Children)
                {
                    c.NavMetaPrev();
                }
            }
        }


        /// <summary>
        /// Passes the text to the tree's root when that root is a ScreenBase; otherwise the text is
        /// dropped.
        /// </summary>
        public virtual void SetTooltipTextLitteral(string t)
        {
            ScreenComponent p = TopLevelParent;
            if (p is ScreenBase)
            {
                p.SetTooltipTextLitteral(t);
            }
        }
        
        public virtual void Draw(bool idle)
        {

            // Children draw in list order, so later children appear over earlier ones, and a
            // hidden child skips its whole subtree. The component's own IsVisible is tested only
            // by its parent.
            foreach (ScreenComponent child in Children)
            {
                if (child.IsVisible)
                {
                    child.Draw(idle);
                }
            }

                // The debug outline is drawn after the children, so it stays on top of them.
                if (Detour.ShowComponentOutlines)
                {
                    Gm.DrawRect(Dc, AbsoluteRect, Color.Red, 0);
                }
        }

        /// <summary>
        /// Recursive walk up the Parent links; a root returns itself.
        /// </summary>
        public ScreenComponent TopLevelParent
        {
            get
            {
                if (Parent == null)
                {
                    return this;
                }
                return Parent.TopLevelParent;
            }
        }

        public int X
        {
            get { return Rect.X; }
            set
            {
                // Writes the field directly rather than through Rect, then invalidates this
                // component and its ancestors.
                _rect.X = value;
                Invalidate();
            }
        }
        public int Y
        {
            get { return Rect.Y; }
            set
            {
                _rect.Y = value;
                Invalidate();
            }
        }
        public int Width
        {
            get { return Rect.Width; }
            set
            {
                _rect.Width = value;
                Invalidate();
            }
        }
        public int Height
        {
            get { return Rect.Height; }
            set
            {
                _rect.Height = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Reads the parent's cached absolute position and size, so the parent must be laid out
        /// first; Layout ensures this by placing the parent before its children.
        /// </summary>
        public virtual void LayoutSkipChildren()
        {
            if (Parent == null)
            {
                SetAbsoluteCachedPosition(X, Y);
                return;
            }

            // I know this is a little noisy, but it is more straight forward that trying to combine 9 different conditions
            int newX = 0;
            int newY = 0;
            // Example: parent at absolute (100,50), sized 400 by 300, and a 200 by 40 child with
            // Rect.X of -10. UpperRight gives newX = 100+400-200-10 = 290. Centered uses the
            // parent center x of 300, giving 300-100-10 = 190.
            if (LocationMethod == LocationMethodEnum.UpperRight || LocationMethod == LocationMethodEnum.LowerRight || LocationMethod == LocationMethodEnum.CenterRight)
            {
                newX = Parent.AbsoluteX + Parent.Width - Width + Rect.X;
            }
            else if (LocationMethod == LocationMethodEnum.Centered || LocationMethod == LocationMethodEnum.LowerCenter || LocationMethod == LocationMethodEnum.UpperCenter)
            {
                newX = Parent.AbsoluteCenterX - (Width/2) + Rect.X;
            }
            else
            {
                newX = Parent.AbsoluteX + Rect.X;
            }
            // Same example vertically with Rect.Y of 0. Centered uses the parent center y of 200,
            // giving newY = 200-20 = 180, and LowerLeft gives 50+300-40 = 310.
            if (LocationMethod == LocationMethodEnum.Centered || LocationMethod == LocationMethodEnum.CenterLeft || LocationMethod == LocationMethodEnum.CenterRight)
            {
                newY = Parent.AbsoluteCenterY - (Height/2)+ Rect.Y;
            }
            else if (LocationMethod == LocationMethodEnum.LowerCenter || LocationMethod == LocationMethodEnum.LowerLeft || LocationMethod == LocationMethodEnum.LowerRight)
            {
                newY = Parent.AbsoluteY + Parent.Height - Height + Rect.Y;
            }
            else
            {
                newY = Parent.AbsoluteY + Rect.Y;
            }
            SetAbsoluteCachedPosition(newX, newY);
        }

        public virtual void Layout()
        {
            LayoutHappenedThisFrame = true;
            // The old point is kept so a move can be detected once this component has been
            // repositioned.
            Point oldAbsolutePt = _absolutePt;
            LayoutSkipChildren();
            bool moved = oldAbsolutePt != _absolutePt;
            lock (Children)
            {
                foreach (ScreenComponent c in Children)
                {
                    // Only invalid children are laid out again, unless this parent's absolute
                    // position has changed, in which case every child is laid out again.
                    if (!c.IsValid || moved)
                    {
                        c.Layout();
                    }
                }
            }
            _layoutIsValid = true;
        }

        public int AbsoluteX
        {
            get { return _absolutePt.X; }
        }

        public int AbsoluteY
        {
            get { return _absolutePt.Y; }
        }

        public int AbsoluteCenterX
        {
            get { return _absoluteCenterPt.X; }
        }

        public int AbsoluteCenterY
        {
            get { return _absoluteCenterPt.Y; }
        }

        public Rectangle AbsoluteRect
        {
            get { return new Rectangle(_absolutePt.X, _absolutePt.Y, Rect.Width, Rect.Height); }
        }

        /// <summary>
        /// The center uses integer division, so a width of 201 puts the center 100 pixels in. This
        /// also marks the layout valid, so a component placed this way counts as laid out even if
        /// its children were not.
        /// </summary>
        public void SetAbsoluteCachedPosition(int x, int y)
        {
            _absolutePt.X = x;
            _absolutePt.Y = y;
            _absoluteCenterPt.X = _absolutePt.X + (Width / 2);
            _absoluteCenterPt.Y = _absolutePt.Y + (Height / 2);
            _layoutIsValid = true;
        }

        /// <summary>
        /// Scales red, green and blue by a multiplier that swings between 0.5 and 1.0 along a sine
        /// of the seconds since blinkTimerBase, with Detour.FlashMultiplier as the speed in radians
        /// per second; alpha is unchanged. Right after a reset the sine is 0, so a channel of 1.0
        /// becomes 0.75.
        /// </summary>
        public static Color AddInBlinking(Color c, bool noBlinkFlag)
        {
            if (noBlinkFlag)
            {
                return c;
            }
                
            float multiplier = 0.75f + (0.25f * (float)Math.Sin((Detour.Gt.TotalGameTime.TotalSeconds - blinkTimerBase) * Detour.FlashMultiplier));
            Vector4 v = c.ToVector4();
            v.X *= multiplier;
            v.Y *= multiplier;
            v.Z *= multiplier;
            return new Color(v);
        }

        /// <summary>
        /// Blinks only when the component belongs to the current screen's tree; components of other
        /// screens keep their plain color.
        /// </summary>
        public Color AddInBlinking(Color c)
        {
            if (TopLevelParent != Gm.CurrentScreen)
            {
                return c;
            }

            return AddInBlinking(c, false);
 
        }
    }
}
