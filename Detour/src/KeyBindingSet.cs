/*
 * Holds all the input bindings for one action code and owning player. It reports the action as
 * pressed or held when any member binding is. It can also serialize the bindings, remove them by
 * input kind, and name the first or second binding for display. Constructors add keyboard bindings
 * first, then gamepad bindings (skipped when Player.NoGamePad is set), then mouse bindings. This
 * order sets which bindings ToDisplayName1 and ToDisplayName2 return.
 */
namespace Detour
{
    using System.Collections.Generic;
    using System.Text;
    using Microsoft.Xna.Framework.Input;

    public class KeyBindingSet : List<KeyBinding>
    {
        public KeyBinding.BindingCode Code;
        public Player Owner;
        public bool IsRebindable;

        public KeyBindingSet(Player owner, KeyBinding.BindingCode c)
        {
            this.Code = c;
            this.Owner = owner;
        }

        /// <summary>
        /// Copy constructor: every binding from s is recreated for the new owner under s.Code, so
        /// the copy shares no KeyBinding instances with the source.
        /// </summary>
        public KeyBindingSet(Player owner, KeyBindingSet s)
        {
            this.Code = s.Code;
            this.Owner = owner;
            foreach (KeyBinding binding in s)
            {
                base.Add(new KeyBinding(owner, this.Code, binding));
            }
        }

        /// <summary>
        /// Always adds a mouse binding built from rightMouse, even when rightMouse is false. The
        /// two keys come first, so they are the ones shown in the first and second display slots.
        /// </summary>
        public KeyBindingSet(Player owner, KeyBinding.BindingCode c, Keys k1, Keys k2, bool rightMouse, Buttons ctrlrButton)
        {
            this.Code = c;
            this.Owner = owner;
            base.Add(new KeyBinding(owner, c, k1));
            base.Add(new KeyBinding(owner, c, k2));
            if (!Player.NoGamePad)
            {
                base.Add(new KeyBinding(owner, c, ctrlrButton));
            }
            base.Add(new KeyBinding(owner, c, rightMouse, false, false, false));
        }

        public KeyBindingSet(Player owner, KeyBinding.BindingCode c, Keys k1, bool rightMouse, Buttons ctrlrButton)
        {
            this.Code = c;
            this.Owner = owner;
            base.Add(new KeyBinding(owner, c, k1));
            if (!Player.NoGamePad)
            {
                base.Add(new KeyBinding(owner, c, ctrlrButton));
            }
            base.Add(new KeyBinding(owner, c, rightMouse, false, false, false));
        }

        public KeyBindingSet(Player owner, KeyBinding.BindingCode c, Keys k1, Buttons b1, Buttons b2)
        {
            this.Code = c;
            this.Owner = owner;
            base.Add(new KeyBinding(owner, c, k1));
            if (!Player.NoGamePad)
            {
                base.Add(new KeyBinding(owner, c, b1));
                base.Add(new KeyBinding(owner, c, b2));
            }
        }

        public KeyBindingSet(Player owner, KeyBinding.BindingCode c, Buttons b1)
        {
            this.Code = c;
            this.Owner = owner;
            if (!Player.NoGamePad)
            {
                base.Add(new KeyBinding(owner, c, b1));
            }
        }

        public KeyBindingSet(Player owner, KeyBinding.BindingCode c, Buttons b1, Buttons b2)
        {
            this.Code = c;
            this.Owner = owner;
            if (!Player.NoGamePad)
            {
                base.Add(new KeyBinding(owner, c, b1));
                base.Add(new KeyBinding(owner, c, b2));
            }
        }

        /// <summary>
        /// The mouse binding takes leftMouse and rightMouse in that order, unlike the other
        /// constructors, which pass only rightMouse.
        /// </summary>
        public KeyBindingSet(Player owner, KeyBinding.BindingCode c, Buttons b1, bool rightMouse, bool leftMouse)
        {
            this.Code = c;
            this.Owner = owner;
            if (!Player.NoGamePad)
            {
                base.Add(new KeyBinding(owner, c, b1));
            }
            base.Add(new KeyBinding(owner, c, leftMouse, rightMouse, false, false));
        }

        public KeyBindingSet(Player owner, KeyBinding.BindingCode c, Keys k1, Buttons b1)
        {
            this.Code = c;
            this.Owner = owner;
            base.Add(new KeyBinding(owner, c, k1));
            if (!Player.NoGamePad)
            {
                base.Add(new KeyBinding(owner, c, b1));
            }
        }

        public KeyBindingSet(Player owner, KeyBinding.BindingCode c, Keys k1)
        {
            this.Code = c;
            this.Owner = owner;
            base.Add(new KeyBinding(owner, c, k1));
        }

        /// <summary>
        /// Concatenates each binding's memento into one string in list order, with no separator
        /// added here.
        /// </summary>
        public string ToMemento()
        {
            StringBuilder builder = new StringBuilder();
            foreach (KeyBinding binding in this)
            {
                binding.ToMemento(builder);
            }
            return builder.ToString();
        }

        /// <summary>
        /// True as soon as any binding reports a press; an empty set returns false.
        /// </summary>
        public bool IsPressed()
        {
            foreach (KeyBinding binding in this)
            {
                if (binding.IsPressed())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same any-binding rule as IsPressed, applied to held state.
        /// </summary>
        public bool IsHeld()
        {
            foreach (KeyBinding binding in this)
            {
                if (binding.IsHeld())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Removes every binding whose Keyboard1 equals k and returns whether any was removed. The
        /// i-- rechecks the index after an element shifts down. For example, with [A, A, B] and k =
        /// A, both A entries go and B stays.
        /// </summary>
        public bool RemoveKeyboardBindingIf(Keys k)
        {
            bool flag = false;
            for (int i = 0; i < base.Count; i++)
            {
                if (base[i].Keyboard1 == k)
                {
                    base.RemoveAt(i);
                    flag = true;
                    i--;
                }
            }
            return flag;
        }

        /// <summary>
        /// The same remove-all pattern applied to the RightMouse flag; the following methods repeat
        /// it for the other mouse inputs.
        /// </summary>
        public bool RemoveRightMouseIf()
        {
            bool flag = false;
            for (int i = 0; i < base.Count; i++)
            {
                if (base[i].RightMouse)
                {
                    base.RemoveAt(i);
                    flag = true;
                    i--;
                }
            }
            return flag;
        }

        public bool RemoveLeftMouseIf()
        {
            bool flag = false;
            for (int i = 0; i < base.Count; i++)
            {
                if (base[i].LeftMouse)
                {
                    base.RemoveAt(i);
                    flag = true;
                    i--;
                }
            }
            return flag;
        }

        public bool RemoveMiddleMouseIf()
        {
            bool flag = false;
            for (int i = 0; i < base.Count; i++)
            {
                if (base[i].MiddleMouse)
                {
                    base.RemoveAt(i);
                    flag = true;
                    i--;
                }
            }
            return flag;
        }

        public bool RemoveMouseWheelIf()
        {
            bool flag = false;
            for (int i = 0; i < base.Count; i++)
            {
                if (base[i].MouseWheel)
                {
                    base.RemoveAt(i);
                    flag = true;
                    i--;
                }
            }
            return flag;
        }

        /// <summary>
        /// Returns the display name of the first binding whose useGamePad1 is false, or of the
        /// first binding at all when includeGamePad is true. With no eligible binding it returns
        /// the keyname_none resource.
        /// </summary>
        internal string ToDisplayName1(bool includeGamePad)
        {
            for (int i = 0; i < base.Count; i++)
            {
                if (includeGamePad || !base[i].useGamePad1)
                {
                    return base[i].ToDisplayName();
                }
            }
            return global::Detour.Properties.Resources.keyname_none;
        }

        /// <summary>
        /// Like ToDisplayName1 but skips the first eligible binding. For example, with [key, pad,
        /// mouse] and includeGamePad false, it returns the mouse binding's name.
        /// </summary>
        internal string ToDisplayName2(bool includeGamePad)
        {
            bool flag = false;
            for (int i = 0; i < base.Count; i++)
            {
                if (includeGamePad || !base[i].useGamePad1)
                {
                    if (flag)
                    {
                        return base[i].ToDisplayName();
                    }
                    flag = true;
                }
            }
            return global::Detour.Properties.Resources.keyname_none;
        }
    }
}
