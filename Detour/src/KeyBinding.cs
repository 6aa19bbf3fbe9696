/*
 * Ties one game action, a BindingCode, to input sources for a Player: a keyboard key, any of the
 * mouse buttons or wheel, and a gamepad button. The static constructor fills two lookup tables
 * that turn keys and buttons into display names taken from the resources. ToMemento and
 * FromMemento store a binding as a fixed ten-character hex string, using ButtonsForIO to give
 * gamepad buttons stable numbers. IsHeld and IsPressed poll the shared input state on Detour.Gm
 * and the owner's gamepad, checking mouse first, then gamepad, then keyboard, and IsPressed
 * records on the owner whether a mouse caused the press.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Input;
using System.Text;
using Detour.Properties;
using System.Globalization;
using Microsoft.Xna.Framework;

namespace Detour
{
    public class KeyBinding
    {
        #region BindingsCode enum
        /// <summary>
        /// The numeric values are what ToMemento writes as four hex digits and FromMemento casts
        /// back, so renumbering, reordering or inserting implicitly numbered members makes saved
        /// bindings load as different actions. The highest value, UpgradeTurretRateOfFire at 1210
        /// (0x04BA), fits in the four digits.
        /// </summary>
        public enum BindingCode : int
        {
            // User Interface
            Escape = 1,
            /// <summary>
            /// Members without a value count up from the one before, so Pause is 2, Scoreboard 3,
            /// and so on through Reset.
            /// </summary>
            Pause,
            Scoreboard,
            PostGameStats,
            Brakes,
            FasterScrolling,
            Bulldoze,
            GlobalChat,
            TeamChat,
            MainAction,
            MenuAction,
            PanLeft,
            PanRight,
            PanUp,
            PanDown,
            ZoomIn,
            ZoomOut,
            MenuNext,
            MenuPrev,
            MetaMenuNext,
            MetaMenuPrev,

            ItemMenuUp,
            ItemMenuLeft,
            ItemMenuRight,
            ItemMenuDown,
            ItemInfo,
            EnterText,
            DeleteMapFile,
            GotoAnnouncement,
            ViewMinimap,
            PostGameStatsLeft,
            PostGameStatsRight,
            SaveGameMenu,
            MapOptions,
            RotateTile,
            RestartGame,
            TileSettings,
            SymmetryModes,
            LeftTirePump,
            RightTirePump,
            ChooseColor,
            ChooseTheme,
            Ready,
            Start,
            Reset,


            // Build Items
            BuildRoad = 1001,
            BuildBridge,
            BuildTunnel,
            LaunchTruck = 1005,
            FasterSpeed,
            StreetSweeper = 1009,

            Scan = 1020,
            ShieldTruck,
            Bribe = 1030,
            DonateToCharity,
            SmallBomb = 1040,
            LargeBomb,
            EmpBomb,
            /// <summary>
            /// This explicit 1043 equals the implicit value after SmallBomb 1040, LargeBomb 1041
            /// and EmpBomb 1042.
            /// </summary>
            Nails = 1043,

            BuildAirTurret = 1050,
            BuildGroundTurret,
            BuildDonutShop,
            BuildScannerTower,

            EditorBuildDamagedBridge = 1060,

            EditorFactory = 1100,
            EditorGarage,
            EditorMine,
            EditorGrass,
            EditorMountain,
            EditorJaggedMountains,
            EditorRough,
            EditorCity,
            EditorWetlands,
            EditorTrees,
            EditorRubble,
            EditorSuburbia,
            EditorFarm,
            /// <summary>
            /// EditorFarm counts up to 1112, so 1113 and 1114 have no member; EditorDonutShoppe
            /// becomes 1116.
            /// </summary>
            EditorScannerTower = 1115,
            EditorDonutShoppe,

            /// <summary>
            /// Counts up from 1200 to UpgradeTurretRateOfFire at 1210.
            /// </summary>
            UpgradeTurrets = 1200,
            PlaceGoldmine,
            PlaceJaggedMountain,
            PlaceHill,
            PlaceCity,
            PlaceWetlands,
            PlaceRough,
            UpgradeTurretArmor,
            UpgradeTurretDamage,
            UpgradeTurretRange,
            UpgradeTurretRateOfFire
        }
        #endregion

        /// <summary>
        /// Only the owner is set; Code stays 0, which no BindingCode member uses, and every input
        /// field keeps its default until assigned or loaded by FromMemento.
        /// </summary>
        public KeyBinding(Player owner)
        {
            Owner = owner;
        }

        /// <summary>
        /// Copies all input fields of b but takes the owner and code from the arguments, so one
        /// binding's inputs can be reused for another player or action.
        /// </summary>
        public KeyBinding(Player owner, BindingCode c, KeyBinding b)
        {
            this.Owner = owner;
            this.Code = c;
            this.Keyboard1 = b.Keyboard1;
            this.LeftMouse = b.LeftMouse;
            this.RightMouse = b.RightMouse;
            this.MiddleMouse = b.MiddleMouse;
            this.MouseWheel = b.MouseWheel;

            this.useGamePad1 = b.useGamePad1;
            this.GamePad1 = b.GamePad1;
        }

        /// <summary>
        /// Marks the gamepad as in use; the keyboard stays Keys.None and all mouse flags false, so
        /// only the button counts.
        /// </summary>
        public KeyBinding(Player owner,BindingCode c, Buttons gamePad1 )
        {
            this.Owner = owner;
            this.Code = c;

            this.useGamePad1 = true;
            this.GamePad1 = gamePad1;
        }

        /// <summary>
        /// useGamePad1 stays false and Keyboard1 Keys.None, so only the chosen mouse inputs trigger
        /// this binding.
        /// </summary>
        public KeyBinding(Player owner, BindingCode c, bool leftMouse, bool rightMouse, bool middleMouse, bool mouseWheel)
        {
            this.Owner = owner;
            this.Code = c;
            this.LeftMouse = leftMouse;
            this.RightMouse = rightMouse; ;
            this.MiddleMouse = middleMouse;
            this.MouseWheel = mouseWheel;
        }

        /// <summary>
        /// Keyboard-only binding; the gamepad and mouse are left off.
        /// </summary>
        public KeyBinding(Player owner, BindingCode c, Keys keyboard1)
        {
            this.Owner = owner;
            this.Code = c;

            this.Keyboard1 = keyboard1;
        }

        /// <summary>
        /// Shared by every binding and filled once in the static constructor; keys missing from it
        /// are shown by KeyToString as "Unknown (name)".
        /// </summary>
        public static Dictionary<Keys, string> KeyToStringMap;
        public static Dictionary<Buttons, string> GamePadToStringMap;
        public Player Owner;

        public Keys Keyboard1;
        public bool LeftMouse;
        public bool RightMouse;
        public bool MiddleMouse;
        public bool MouseWheel;

        /// <summary>
        /// Whether GamePad1 is checked at all; GamePad1 is still serialized when this is false.
        /// </summary>
        public bool useGamePad1;
        public Buttons GamePad1;

        public BindingCode Code;

        /// <summary>
        /// The resource strings are copied into the maps once, on first use of the type, so later
        /// changes to the resource culture do not reach them.
        /// </summary>
        static KeyBinding()
        {            
            KeyToStringMap = new Dictionary<Keys, string>();
            GamePadToStringMap = new Dictionary<Buttons, string>();

            KeyToStringMap[Keys.None] = Resources.keyname_none;
            KeyToStringMap[Keys.A] = Resources.keyname_a;
            KeyToStringMap[Keys.B] = Resources.keyname_b;
            KeyToStringMap[Keys.C] = Resources.keyname_c;
            KeyToStringMap[Keys.D] = Resources.keyname_d;
            KeyToStringMap[Keys.E] = Resources.keyname_e;
            KeyToStringMap[Keys.F] = Resources.keyname_f;
            KeyToStringMap[Keys.G] = Resources.keyname_g;
            KeyToStringMap[Keys.H] = Resources.keyname_h;
            KeyToStringMap[Keys.I] = Resources.keyname_i;
            KeyToStringMap[Keys.J] = Resources.keyname_j;
            KeyToStringMap[Keys.K] = Resources.keyname_k;
            KeyToStringMap[Keys.L] = Resources.keyname_l;
            KeyToStringMap[Keys.M] = Resources.keyname_m;
            KeyToStringMap[Keys.N] = Resources.keyname_n;
            KeyToStringMap[Keys.O] = Resources.keyname_o;
            KeyToStringMap[Keys.P] = Resources.keyname_p;
            KeyToStringMap[Keys.Q] = Resources.keyname_q;
            KeyToStringMap[Keys.R] = Resources.keyname_r;
            KeyToStringMap[Keys.S] = Resources.keyname_s;
            KeyToStringMap[Keys.T] = Resources.keyname_t;
            KeyToStringMap[Keys.U] = Resources.keyname_u;
            KeyToStringMap[Keys.V] = Resources.keyname_v;
            KeyToStringMap[Keys.W] = Resources.keyname_w;
            KeyToStringMap[Keys.X] = Resources.keyname_x;
            KeyToStringMap[Keys.Y] = Resources.keyname_y;
            KeyToStringMap[Keys.Z] = Resources.keyname_z;
            KeyToStringMap[Keys.D0] = Resources.keyname_0;
            KeyToStringMap[Keys.D1] = Resources.keyname_1;
            KeyToStringMap[Keys.D2] = Resources.keyname_2;
            KeyToStringMap[Keys.D3] = Resources.keyname_3;
            KeyToStringMap[Keys.D4] = Resources.keyname_4;
            KeyToStringMap[Keys.D5] = Resources.keyname_5;
            KeyToStringMap[Keys.D6] = Resources.keyname_6;
            KeyToStringMap[Keys.D7] = Resources.keyname_7;
            KeyToStringMap[Keys.D8] = Resources.keyname_8;
            KeyToStringMap[Keys.D9] = Resources.keyname_9;
            KeyToStringMap[Keys.OemPlus] = Resources.keyname_plus;
            KeyToStringMap[Keys.OemMinus] = Resources.keyname_minus;
            KeyToStringMap[Keys.LeftAlt] = Resources.keyname_leftalt;
            KeyToStringMap[Keys.RightAlt] = Resources.keyname_rightalt;
            KeyToStringMap[Keys.LeftControl] = Resources.keyname_leftctrl;
            KeyToStringMap[Keys.RightControl] = Resources.keyname_rightctrl;
            KeyToStringMap[Keys.LeftShift] = Resources.keyname_leftshift;
            KeyToStringMap[Keys.RightShift] = Resources.keyname_rightshift;
            KeyToStringMap[Keys.OemOpenBrackets] = Resources.keyname_leftbracket;
            KeyToStringMap[Keys.OemCloseBrackets] = Resources.keyname_rightbracket;
            KeyToStringMap[Keys.Up] = Resources.keyname_up;
            KeyToStringMap[Keys.Down] = Resources.keyname_down;
            KeyToStringMap[Keys.Left] = Resources.keyname_left;
            KeyToStringMap[Keys.Right] = Resources.keyname_right;
            KeyToStringMap[Keys.Insert] = Resources.keyname_insert;
            KeyToStringMap[Keys.Delete] = Resources.keyname_delete;
            KeyToStringMap[Keys.End] = Resources.keyname_end;
            KeyToStringMap[Keys.PageUp] = Resources.keyname_pgup;
            KeyToStringMap[Keys.PageDown] = Resources.keyname_pgdown;
            KeyToStringMap[Keys.Escape] = Resources.keyname_escape;
            KeyToStringMap[Keys.Space] = Resources.keyname_space;
            KeyToStringMap[Keys.Tab] = Resources.keyname_tab;
            KeyToStringMap[Keys.Enter] = Resources.keyname_enter;
            KeyToStringMap[Keys.F1] = Resources.keyname_F1;
            KeyToStringMap[Keys.F2] = Resources.keyname_F2;
            KeyToStringMap[Keys.F3] = Resources.keyname_F3;
            KeyToStringMap[Keys.F4] = Resources.keyname_F4;
            KeyToStringMap[Keys.F5] = Resources.keyname_F5;
            KeyToStringMap[Keys.F6] = Resources.keyname_F6;
            KeyToStringMap[Keys.F7] = Resources.keyname_F7;
            KeyToStringMap[Keys.F8] = Resources.keyname_F8;
            KeyToStringMap[Keys.F9] = Resources.keyname_F9;
            KeyToStringMap[Keys.F10] = Resources.keyname_F10;
            KeyToStringMap[Keys.F11] = Resources.keyname_F11;
            KeyToStringMap[Keys.F12] = Resources.keyname_F12;

            // BigButton and the thumbstick directions have no entry, so GamePadToString shows them
            // as "Unknown (...)" even though they can be bound and saved.
            GamePadToStringMap[Buttons.A] = Resources.gamepadkey_a;
            GamePadToStringMap[Buttons.B] = Resources.gamepadkey_b;
            GamePadToStringMap[Buttons.X] = Resources.gamepadkey_x;
            GamePadToStringMap[Buttons.Y] = Resources.gamepadkey_y;
            GamePadToStringMap[Buttons.LeftTrigger] = Resources.gamepadkey_lt;
            GamePadToStringMap[Buttons.RightTrigger] = Resources.gamepadkey_rt;            
            GamePadToStringMap[Buttons.LeftShoulder] = Resources.gamepadkey_lb;
            GamePadToStringMap[Buttons.RightShoulder] = Resources.gamepadkey_rb;
            GamePadToStringMap[Buttons.LeftStick] = Resources.gamepadkey_ls;
            GamePadToStringMap[Buttons.RightStick] = Resources.gamepadkey_rs;
            GamePadToStringMap[Buttons.DPadLeft] = Resources.gamepadkey_dpadleft;
            GamePadToStringMap[Buttons.DPadRight] = Resources.gamepadkey_dpadright;
            GamePadToStringMap[Buttons.DPadUp] = Resources.gamepadkey_dpadup;
            GamePadToStringMap[Buttons.DPadDown] = Resources.gamepadkey_dpaddown;
            GamePadToStringMap[Buttons.Start] = Resources.gamepadkey_start;
            GamePadToStringMap[Buttons.Back] = Resources.gamepadkey_back;

            KeyToStringMap[Keys.NumPad0] = Resources.numpadkey_zero;
            KeyToStringMap[Keys.NumPad1] = Resources.numpadkey_one;
            KeyToStringMap[Keys.NumPad2] = Resources.numpadkey_two;
            KeyToStringMap[Keys.NumPad3] = Resources.numpadkey_three;
            KeyToStringMap[Keys.NumPad4] = Resources.numpadkey_four;
            KeyToStringMap[Keys.NumPad5] = Resources.numpadkey_five;
            KeyToStringMap[Keys.NumPad6] = Resources.numpadkey_six;
            KeyToStringMap[Keys.NumPad7] = Resources.numpadkey_seven;
            KeyToStringMap[Keys.NumPad8] = Resources.numpadkey_eight;
            KeyToStringMap[Keys.NumPad9] = Resources.numpadkey_nine;
            KeyToStringMap[Keys.Add] = Resources.numpadkey_add;
            KeyToStringMap[Keys.Subtract] = Resources.numpadkey_subtract;
            KeyToStringMap[Keys.Multiply] = Resources.numpadkey_multiply;
            KeyToStringMap[Keys.Divide] = Resources.numpadkey_divide;
            KeyToStringMap[Keys.Decimal] = Resources.numpadkey_decimal;
            
        }

        /// <summary>
        /// Appends exactly ten hex characters: code (4), key (2), gamepad button number (2), flags
        /// (2). Example: Pause (2) on Keys.P (80) with no gamepad and no mouse gives "0002500000".
        /// </summary>
        public void ToMemento(StringBuilder sb)
        {
            sb.Append(((int)Code).ToString("X4"));
            sb.Append(((int)Keyboard1).ToString("X2"));           
            int temp = 0;
            // The button is written through ButtonsForIO rather than its raw value; a value with
            // no single matching button, including 0, is written as "00".
            sb.Append(((int)ButtonsToButtonsForIO(GamePad1)).ToString("X2"));
            // Bit 1 gamepad, 2 left, 4 right, 8 middle, 16 wheel; left mouse plus wheel gives 2 |
            // 16 = 18, written "12".
            if (useGamePad1) temp |= 1;
            if (LeftMouse) temp |= 2;
            if (RightMouse) temp |= 4;
            if (MiddleMouse) temp |= 8;
            if (MouseWheel) temp |= 16;
            sb.Append(temp.ToString("X2"));
        }
        /// <summary>
        /// Reads the layout ToMemento writes; the string needs at least ten characters, since
        /// Substring throws when it is shorter, and int.Parse throws FormatException on non-hex
        /// text. Characters after the tenth are ignored and Owner is left unchanged.
        /// </summary>
        public void FromMemento(string s)
        {
            Code = (BindingCode)int.Parse(s.Substring(0, 4), NumberStyles.AllowHexSpecifier);
            Keyboard1 = (Keys)int.Parse(s.Substring(4, 2), NumberStyles.AllowHexSpecifier);
            // A two-digit number that names no ButtonsForIO member, such as "1A" (26), makes
            // ButtonsForIOToButtons throw.
            GamePad1 = ButtonsForIOToButtons((ButtonsForIO)int.Parse(s.Substring(6, 2), NumberStyles.AllowHexSpecifier));
            // Each flag bit is decoded back to the same field it came from in ToMemento.
            var temp = int.Parse(s.Substring(8, 2), NumberStyles.AllowHexSpecifier);
            useGamePad1 = ((temp & 1) != 0);
            LeftMouse = ((temp & 2) != 0);
            RightMouse = ((temp & 4) != 0);
            MiddleMouse = ((temp & 8) != 0);
            MouseWheel = ((temp & 16) != 0);
        }

        #region Button Mappings

        // Fixed numbering of gamepad buttons used when serializing bindings.
        public enum ButtonsForIO
        {
            /// <summary>
            /// Zero means no button and loads back as (Buttons)0.
            /// </summary>
            None = 0,
            DPadUp = 1,
            DPadDown = 2,
            DPadLeft = 3,
            DPadRight = 4,
            Start = 5,
            Back = 6,
            LeftStick = 7,
            RightStick =8,

            LeftShoulder = 9,
            RightShoulder = 10,
            BigButton = 11,
            A = 12,
            B = 13,
            X = 14,
            Y = 15,

            LeftThumbstickLeft = 16,
            RightTrigger = 17, 
            LeftTrigger = 18,
            RightThumbstickUp = 19,
            RightThumbstickDown = 20,
            RightThumbstickRight = 21,
            RightThumbstickLeft = 22,
            LeftThumbstickUp = 23,
            LeftThumbstickDown = 24,
            LeftThumbstickRight = 25
        }


        /// <summary>
        /// The inverse of ButtonsToButtonsForIO for every named member; None yields (Buttons)0, and
        /// any other unnamed number throws, which is how FromMemento rejects a bad button field.
        /// </summary>
        public Buttons ButtonsForIOToButtons(ButtonsForIO b)
        {
            if (b == ButtonsForIO.None) return 0;
            if (b == ButtonsForIO.A) return Buttons.A;
            if (b == ButtonsForIO.B) return Buttons.B;
            if (b == ButtonsForIO.X) return Buttons.X;
            if (b == ButtonsForIO.Y) return Buttons.Y;
            if (b == ButtonsForIO.Back) return Buttons.Back;
            if (b == ButtonsForIO.BigButton) return Buttons.BigButton;
            if (b == ButtonsForIO.DPadDown) return Buttons.DPadDown;
            if (b == ButtonsForIO.DPadLeft) return Buttons.DPadLeft;
            if (b == ButtonsForIO.DPadRight) return Buttons.DPadRight;
            if (b == ButtonsForIO.DPadUp) return Buttons.DPadUp;
            if (b == ButtonsForIO.LeftShoulder) return Buttons.LeftShoulder;
            if (b == ButtonsForIO.LeftStick) return Buttons.LeftStick;
            if (b == ButtonsForIO.LeftThumbstickDown) return Buttons.LeftThumbstickDown;
            if (b == ButtonsForIO.LeftThumbstickLeft) return Buttons.LeftThumbstickLeft;
            if (b == ButtonsForIO.LeftThumbstickRight) return Buttons.LeftThumbstickRight;
            if (b == ButtonsForIO.LeftThumbstickUp) return Buttons.LeftThumbstickUp;
            if (b == ButtonsForIO.LeftTrigger) return Buttons.LeftTrigger;
            if (b == ButtonsForIO.RightShoulder) return Buttons.RightShoulder;
            if (b == ButtonsForIO.RightStick) return Buttons.RightStick;
            if (b == ButtonsForIO.RightThumbstickDown) return Buttons.RightThumbstickDown;
            if (b == ButtonsForIO.RightThumbstickLeft) return Buttons.RightThumbstickLeft;
            if (b == ButtonsForIO.RightThumbstickRight) return Buttons.RightThumbstickRight;
            if (b == ButtonsForIO.RightThumbstickUp) return Buttons.RightThumbstickUp;
            if (b == ButtonsForIO.RightTrigger) return Buttons.RightTrigger;
            if (b == ButtonsForIO.Start) return Buttons.Start;

            throw new Exception("Unknown button code. " + b);
        }
        /// <summary>
        /// Only exact single-button matches are translated; anything else, such as a combined value
        /// like A | B or 0, becomes None.
        /// </summary>
        public ButtonsForIO ButtonsToButtonsForIO(Buttons b)
        {
            if (b == Buttons.A) return ButtonsForIO.A;
            if (b == Buttons.B) return ButtonsForIO.B;
            if (b == Buttons.X) return ButtonsForIO.X;
            if (b == Buttons.Y) return ButtonsForIO.Y;
            if (b == Buttons.Back) return ButtonsForIO.Back;
            if (b == Buttons.BigButton) return ButtonsForIO.BigButton;
            if (b == Buttons.DPadDown) return ButtonsForIO.DPadDown;
            if (b == Buttons.DPadLeft) return ButtonsForIO.DPadLeft;
            if (b == Buttons.DPadRight) return ButtonsForIO.DPadRight;
            if (b == Buttons.DPadUp) return ButtonsForIO.DPadUp;
            if (b == Buttons.LeftShoulder) return ButtonsForIO.LeftShoulder;
            if (b == Buttons.LeftStick) return ButtonsForIO.LeftStick;
            if (b == Buttons.LeftThumbstickDown) return ButtonsForIO.LeftThumbstickDown;
            if (b == Buttons.LeftThumbstickLeft) return ButtonsForIO.LeftThumbstickLeft;
            if (b == Buttons.LeftThumbstickRight) return ButtonsForIO.LeftThumbstickRight;
            if (b == Buttons.LeftThumbstickUp) return ButtonsForIO.LeftThumbstickUp;
            if (b == Buttons.LeftTrigger) return ButtonsForIO.LeftTrigger;
            if (b == Buttons.RightShoulder) return ButtonsForIO.RightShoulder;
            if (b == Buttons.RightStick) return ButtonsForIO.RightStick;
            if (b == Buttons.RightThumbstickDown) return ButtonsForIO.RightThumbstickDown;
            if (b == Buttons.RightThumbstickLeft) return ButtonsForIO.RightThumbstickLeft;
            if (b == Buttons.RightThumbstickRight) return ButtonsForIO.RightThumbstickRight;
            if (b == Buttons.RightThumbstickUp) return ButtonsForIO.RightThumbstickUp;
            if (b == Buttons.RightTrigger) return ButtonsForIO.RightTrigger;
            if (b == Buttons.Start) return ButtonsForIO.Start;
            return ButtonsForIO.None;
        }
        #endregion
        #region Stringification

        /// <summary>
        /// Shows one input even when several are set, in the order left, right, middle, wheel,
        /// keyboard, gamepad; a binding with both a key and a gamepad button is shown by its key.
        /// Mouse names and the final fallback are fixed English text, not resource strings.
        /// </summary>
        internal string ToDisplayName()
        {
            if (LeftMouse) return "Left Mouse";
            if (RightMouse) return "Right Mouse";
            if (MiddleMouse) return "Middle Mouse";
            if (MouseWheel) return "Mouse Wheel";
            if (Keyboard1 != Keys.None) return KeyToString(Keyboard1);
            if (useGamePad1) return GamePadToString(GamePad1);
            
            return "Unknown?";
        }
        /// <summary>
        /// Example: Keys.Home has no map entry, so the result is "Unknown (Home)".
        /// </summary>
        public static string KeyToString(Keys k)
        {            
            return KeyToStringMap.ContainsKey(k) ? KeyToStringMap[k] : "Unknown (" + k.ToString() + ")";
        }
        public static string GamePadToString(Buttons k)
        {
            return GamePadToStringMap.ContainsKey(k) ? GamePadToStringMap[k] : "Unknown (" + k.ToString() + ")";
        }
        #endregion

        #region Input State

        /// <summary>
        /// True if any configured source is active in the current state. The wheel counts as held
        /// on every update with a nonzero scroll delta in either direction, and the gamepad is
        /// asked through Owner while mouse and keyboard come from the shared Detour.Gm.
        /// </summary>
        internal bool IsHeld()
        {
            if (RightMouse && Detour.Gm.IsMouseRightHeld()) return true;
            if (LeftMouse && Detour.Gm.IsMouseLeftHeld()) return true;
            if (MiddleMouse && Detour.Gm.IsMouseMiddleHeld()) return true;
            if (MouseWheel && Detour.Gm.GetMouseScrollDelta() != 0) return true;

            if (useGamePad1 && Owner.IsButtonHeld(GamePad1))
            {
                return true;
            }

            // The Keys.None check keeps an unbound key from being asked about.
            return (Keyboard1 != Keys.None && Detour.Gm.IsKeyboardHeld(Keyboard1));
        }

        /// <summary>
        /// Same order as IsHeld, using the click and press queries instead. On success it sets
        /// Owner.LastActionWasMouse, true for mouse sources and false for gamepad or keyboard; when
        /// nothing fires the flag is left as it was. If a mouse and a key both fire in one update,
        /// the mouse check returns first, so the flag becomes true.
        /// </summary>
        internal bool IsPressed()
        {
            if (RightMouse && Detour.Gm.IsMouseRightClicked())
            {
                Owner.LastActionWasMouse = true;
                return true;
            }
            if (LeftMouse && Detour.Gm.IsMouseLeftClicked())
            {
                Owner.LastActionWasMouse = true;
                return true;
            }
            if (MiddleMouse && Detour.Gm.IsMouseMiddleClicked())
            {
                Owner.LastActionWasMouse = true;
                return true;
            }
            // Scrolling counts as a press on every update where the delta is nonzero, not just the
            // first.
            if (MouseWheel && Detour.Gm.GetMouseScrollDelta() != 0)
            {
                Owner.LastActionWasMouse = true;
                return true;
            }

            if (useGamePad1 && Owner.IsButtonPressed(GamePad1))
            {
                Owner.LastActionWasMouse = false;
               return true;
            }

            if ((Keyboard1 != Keys.None && Detour.Gm.IsKeyboardPressed(Keyboard1)))
            {
                Owner.LastActionWasMouse = false;
                return true;
            }
            
            return false;
        }
        #endregion
    }
}
