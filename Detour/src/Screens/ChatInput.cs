/*
 * A shared popup for typing text. It works either as a one-line chat box with an optional prefix
 * or as a filename dialog with OK and Cancel buttons. Popup records the mode and the calling
 * screen, rebuilds the widgets and switches to this screen. Each Update compares this frame's
 * pressed keys with last frame's: new presses go to TakeKey, and every held key goes to the repeat
 * timer. TakeKey turns keys into text through the Shift and normal tables and edits the label.
 * Enter or Escape returns to the caller, and in chat mode Enter first sends any non-blank text to
 * the host.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Detour.ScreenComponents;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Detour.Communicators;

namespace Detour.Screens {
    public class ChatInput : ScreenBase {

        /// <summary>
        /// A shared instance with no parent, created when the type initialises and reused by every
        /// Popup call.
        /// </summary>
        public static ChatInput Singelton = new ChatInput(null);

        /// <summary>
        /// Seconds a key has been held. It grows once per held key per frame and is reset only when
        /// Backspace is newly pressed.
        /// </summary>
        float keyHoldTimer = 0;

        public LabelComponent TheText;

        Texture2D Caret;

        /// <summary>
        /// Passed to TellHost together with the text when Enter is pressed.
        /// </summary>
        bool IsAll;

        public string PrefixText;
        public LabelComponent ThePrefix;

        bool IsFileNameInput = false;


        /// <summary>
        /// Chat-mode entry: turns off filename mode, rebuilds the widgets with the prefix, and
        /// empties the text before switching to this screen.
        /// </summary>
        public void Popup(bool isAll, ScreenBase caller, Player p, string prefixText) {
            PrefixText = prefixText;
            IsAll = isAll;
            IsFileNameInput = false;
            BackgroundScreen = caller;
            SetupMenuItems();
            TheText.SetLabelLitteral("");
            SwitchTo(this, ReasonType.PoppingUp, p);
        }

        /// <summary>
        /// Entry without a prefix. PrefixText is cleared, so no prefix label is built.
        /// </summary>
        public void Popup(bool isAll, ScreenBase caller, Player p, bool isFileNameInput) {
            PrefixText = null;
            IsAll = isAll;
            IsFileNameInput = isFileNameInput;
            BackgroundScreen = caller;
            SetupMenuItems();
            TheText.SetLabelLitteral("");
            SwitchTo(this, ReasonType.PoppingUp, p);
        }

        /// <summary>
        /// ShiftXlat applies while either Shift key is down and NormalXlat otherwise. Keys in
        /// neither table fall back to KeyBinding.KeyToString, which is lower-cased when Shift is
        /// not held.
        /// </summary>
        Dictionary<Keys, String> ShiftXlat = new Dictionary<Keys, String>();
        Dictionary<Keys, String> NormalXlat = new Dictionary<Keys, String>();
        HashSet<Keys> IgnoreKeys = new HashSet<Keys>();

        public ChatInput(ScreenComponent parent) : base(parent, "ChatInput") {

            NormalXlat.Add(Keys.OemQuestion, "/");
            // In both tables the bracket keys produce the "[O]" and "[C]" tags instead of bracket
            // characters.
            NormalXlat.Add(Keys.OemOpenBrackets, "[O]");
            NormalXlat.Add(Keys.OemCloseBrackets, "[C]");
            NormalXlat.Add(Keys.OemQuotes, "'");
            NormalXlat.Add(Keys.OemSemicolon, ";");
            NormalXlat.Add(Keys.OemPeriod, ".");
            NormalXlat.Add(Keys.OemComma, ",");
            NormalXlat.Add(Keys.OemPipe, "\\");
            NormalXlat.Add(Keys.OemTilde, "`");
            NormalXlat.Add(Keys.OemPlus, "=");
            NormalXlat.Add(Keys.Space, " ");

            ShiftXlat.Add(Keys.Space, " ");
            ShiftXlat.Add(Keys.D1, "!" );
            ShiftXlat.Add(Keys.D2, "@" );
            ShiftXlat.Add(Keys.D3, "#" );
            ShiftXlat.Add(Keys.D4, "$" );
            ShiftXlat.Add(Keys.D5, "%" );
            ShiftXlat.Add(Keys.D6, "^" );
            ShiftXlat.Add(Keys.D7, "&" );
            ShiftXlat.Add(Keys.D8, "*" );
            ShiftXlat.Add(Keys.D9, "(" );
            ShiftXlat.Add(Keys.D0, ")" );
            ShiftXlat.Add(Keys.OemMinus, "_");
            ShiftXlat.Add(Keys.OemPlus, "+");
            ShiftXlat.Add(Keys.OemOpenBrackets, "[O]");
            ShiftXlat.Add(Keys.OemCloseBrackets, "[C]");
            ShiftXlat.Add(Keys.OemSemicolon, ":");
            ShiftXlat.Add(Keys.OemQuotes,  "\"");
            ShiftXlat.Add(Keys.OemTilde, "~");
            ShiftXlat.Add(Keys.OemPipe, "|");
            ShiftXlat.Add(Keys.OemQuestion, "?");
            ShiftXlat.Add(Keys.OemComma, "<");
            ShiftXlat.Add(Keys.OemPeriod, ">");

            // Modifier, lock, navigation, Delete and Insert keys produce no text; TakeKey drops
            // them first.
            IgnoreKeys.Add(Keys.LeftAlt);
            IgnoreKeys.Add(Keys.LeftControl);
            IgnoreKeys.Add(Keys.LeftShift);
            IgnoreKeys.Add(Keys.RightAlt);
            IgnoreKeys.Add(Keys.RightControl);
            IgnoreKeys.Add(Keys.RightShift);
            IgnoreKeys.Add(Keys.CapsLock);
            IgnoreKeys.Add(Keys.Delete);
            IgnoreKeys.Add(Keys.Insert);
            IgnoreKeys.Add(Keys.Left);
            IgnoreKeys.Add(Keys.Right);
            IgnoreKeys.Add(Keys.Up);
            IgnoreKeys.Add(Keys.Down);
            IgnoreKeys.Add(Keys.End);
            IgnoreKeys.Add(Keys.PageDown);
            IgnoreKeys.Add(Keys.PageUp);
            IgnoreKeys.Add(Keys.Home);
            IgnoreKeys.Add(Keys.PrintScreen);
            IgnoreKeys.Add(Keys.Scroll);
            IgnoreKeys.Add(Keys.Pause);
            IgnoreKeys.Add(Keys.NumLock);

            IsPopupScreen = true;

            Caret = Content.Load<Texture2D>("GUI\\chat_text_caret");

            SetBackground( null, "GUI\\chat_input_back", null);
        }

        public override void SetupMenuItems() {
            base.SetupMenuItems();
            // Children are rebuilt from scratch every time, so the layout matches the current mode
            // and TheText becomes a new label.
            DisposeAllChildern();

            if (IsFileNameInput) {
                MainMenuBackground = new TextureComponent(this, "GUI\\optionsscreen", 1024, 1024);
                MainMenuBackground.ForcedWidth = 906;
                MainMenuBackground.ForcedHeight = 537;
                MainMenuBackground.LocationMethod = ScreenComponent.LocationMethodEnum.Centered;

                MainMenuButtonsList = new VerticalListComponent(MainMenuBackground);
                MainMenuButtonsList.LocationMethod = ScreenComponent.LocationMethodEnum.UpperLeft;
                MainMenuButtonsList.Width = MainMenuBackground.Width - MainMenuButtonsList.X;
                MainMenuButtonsList.Height = 300;
                MainMenuButtonsList.X = 30;
                MainMenuButtonsList.Y = 30;
                MainMenuButtonsList.LeftMargine = 0;

                new LabelComponent(MainMenuButtonsList, "enter_filename_title");
                TheText = new LabelComponent(MainMenuButtonsList, "", true);
                TheText.LocationMethod = LocationMethodEnum.CenterLeft;
                TheText.X = 2;
                TheText.Y = 2;

                TextButtonComponent btn = new TextButtonComponent(MainMenuBackground,
                                                                  "okcancelpopup_ok",
                                                                  OkButtonCallback);
                btn.LocationMethod = LocationMethodEnum.UpperLeft;
                btn.X = 50;
                btn.Y = 300;

                btn = new TextButtonComponent(MainMenuBackground,
                                              "okcancelpopup_cancel",
                                              CancelButtonCallback);
                btn.LocationMethod = LocationMethodEnum.UpperLeft;
                btn.X = 50 + 400;
                btn.Y = 300;

            }
            else {

                MainMenuBackground = new TextureComponent(this, 
                                                          "GUI\\chat_input_back",
                                                          505, 41);
                MainMenuBackground.LocationMethod = ScreenComponent.LocationMethodEnum.Centered;


                // Places the text after the prefix: a prefix 60 pixels wide puts the text at X 65.
                int offs = 0;

                if (PrefixText != null) {
                    ThePrefix = new LabelComponent(MainMenuBackground, PrefixText, true);
                    ThePrefix.LocationMethod = LocationMethodEnum.CenterLeft;
                    ThePrefix.X = 2;
                    ThePrefix.Y = 2;
                    // Layout runs now so that LabelSize holds the measured width of the prefix
                    // before it is read.
                    ThePrefix.Layout();
                    offs = (int)ThePrefix.LabelSize.X;
                    ThePrefix.Invalidate();
                }

                TheText = new LabelComponent(MainMenuBackground, "", true);
                TheText.LocationMethod = LocationMethodEnum.CenterLeft;
                TheText.X = offs + 5;
                TheText.Y = 2;

            }

            BOrBackButtonTarget = null;
        }


        public override void OnEnter() {
            SetButtonState(null, null, null, null, null, null, null);
            // Rebuilds the widgets before the base entry logic runs.
            SetupMenuItems();
            base.OnEnter();
        }

        public override void Draw(bool idle) {
            base.Draw(idle);

            // The caret blinks once a second. Total seconds times two, truncated, is even in the
            // first half of each second: 3.4 s gives 6 and draws, 3.6 s gives 7 and hides. The
            // caret sits just after the measured width of the text.
            if ((int)(Detour.Gt.TotalGameTime.TotalSeconds * 2) % 2 == 0) {
                Gm.ScreenDrawer.Draw(Gm.DrawContext,
                                     Caret,
                                     new Vector2(TheText.AbsoluteX + TheText.LabelSize.X,
                                                 TheText.AbsoluteY - 1),
                                     Color.White);
            }
            VerifySignedIn(); 
        }

        public bool Contains(Keys k, Keys[] a) {
            for (int n = 0; n < a.Length; n++) {
                if (a[n] == k) return true;
            }
            return false;
        }

        public override void Update(bool idle) {
            Keys[] cur = Gm.CurrentKeyboardState.GetPressedKeys();
            Keys[] last = Gm.LastKeyboardState.GetPressedKeys();

            // Only keys missing from last frame's set count as new presses, so a held key types
            // once; held keys still reach TakeHeldKey for repeat.
            for (int n = 0; n < cur.Length; n++) {
                if (!Contains(cur[n], last)) {
                    TakeKey(cur[n]);
                }
                TakeHeldKey(cur[n]);
            }

            base.Update(idle);
        }

        private void TakeHeldKey(Keys k) {
            // After more than a second of holding, the timer drops back to 0.95, so further
            // repeats come every 0.05 s of accumulated time. Only Backspace acts on repeat.
            if (keyHoldTimer > 1) {
                // A key is down, and has been for over 1 second
                keyHoldTimer = 0.95f; // 20x/s
                if (k == Keys.Back) {
                    if (TheText.Label.Length > 0) {
                        // A trailing brace is deleted together with the character before it, so
                        // "ab{" becomes "a". A lone "{" falls through and is removed on its own.
                        if (TheText.Label[TheText.Label.Length - 1] == '{' ||
                            TheText.Label[TheText.Label.Length - 1] == '}') {
                            if (TheText.Label.Length > 1) {
                                TheText.SetLabelLitteral(TheText.Label.Substring(0, TheText.Label.Length - 2));
                                return;
                            }
                        }
                        TheText.SetLabelLitteral(TheText.Label.Substring(0, TheText.Label.Length - 1));
                    }
                }
            }
            else {
                keyHoldTimer += DeltaT;
            }
        }


        public void TakeKey(Keys k) {
            if (IgnoreKeys.Contains(k)) return;

            // Enter always closes the popup, but only chat mode with non-blank text sends a
            // message. In filename mode the typed text stays in TheText for the caller.
            if (k == Keys.Enter) {
                if (!IsFileNameInput && TheText.Label.Trim().Length>0) {
                    Communicator.Communicators[(int)Chat.Id].TellHost(Gm.ALocalGamer, IsAll, TheText.Label);
                }
                SwitchTo(BackgroundScreen, ReasonType.ChatEntered, Gm.ALocalGamer);
                return;
            }
            else if (k == Keys.Escape) {
                SwitchTo(BackgroundScreen, ReasonType.ChatAbort, Gm.ALocalGamer);
                return;
            }
            else if (k == Keys.Back) {
                // A fresh Backspace restarts the one-second repeat delay.
                keyHoldTimer = 0;
                if (TheText.Label.Length > 0) {
                    if (TheText.Label[TheText.Label.Length - 1] == '{' ||
                        TheText.Label[TheText.Label.Length - 1] == '}') {
                        if (TheText.Label.Length > 1) {
                            TheText.SetLabelLitteral(TheText.Label.Substring(0, TheText.Label.Length - 2));
                            return;
                        }
                    }
                    TheText.SetLabelLitteral(TheText.Label.Substring(0, TheText.Label.Length - 1));
                }
                return;
            }

            // The key's name from KeyBinding is the default text. Without Shift it is lower-cased
            // unless NormalXlat overrides it; with Shift it stays as it is unless ShiftXlat
            // overrides it.
            string str = KeyBinding.KeyToString(k);
            if (!Gm.CurrentKeyboardState.IsKeyDown(Keys.LeftShift) &&
                !Gm.CurrentKeyboardState.IsKeyDown(Keys.RightShift)) {
                if (NormalXlat.ContainsKey(k)) {
                    str = NormalXlat[k];
                }
                else {
                    str = str.ToLower();
                }
            }
            else {
                if (ShiftXlat.ContainsKey(k)) {
                    str = ShiftXlat[k];
                }
            }

            TheText.SetLabelLitteral(TheText.Label + str);
        }


        /// <summary>
        /// The buttons reuse the keyboard path, so OK and Cancel behave exactly like Enter and
        /// Escape.
        /// </summary>
        void OkButtonCallback(ScreenComponent source, Player p, ScreenComponent nextScreen) {
            TakeKey(Keys.Enter);
        }

        void CancelButtonCallback(ScreenComponent source, Player p, ScreenComponent nextScreen) {
            TakeKey(Keys.Escape);
        }
    }
}
