/*
 * Shows a modal help screen that writes control labels over a picture at fixed pixel spots, with
 * separate sets for game and editor mode. The constructor fills six lists of ControllerButtonDef,
 * one for each mode and input type (controller, mouse and keyboard). Each entry holds a label and
 * a pixel offset. Update switches between game and editor mode when the player presses certain
 * stick, shoulder or d-pad inputs or clicks the mouse. Draw then picks the list that matches the
 * mode and the input flags and writes each label at its offset plus a base shift.
 */
using Detour.ScreenComponents;
namespace Detour.Screens {
    using System.Collections.Generic;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Input;
    using Microsoft.Xna.Framework.Graphics;


    public class Controls : ScreenBase {
        /// <summary>
        /// Arrow targets built in SetupMenuItems and placed as mirrored buttons below the
        /// background. Flipping the mode itself happens in Update.
        /// </summary>
        private ClickableComponent LeftArrow;
        private ClickableComponent RightArrow;
        /// <summary>
        /// Created only when Detour.UseController is set in SetupMenuItems, so it stays null for
        /// mouse and keyboard play.
        /// </summary>
        private TextureComponent ControllerTexture;
        /// <summary>
        /// False shows the game bindings and true shows the editor bindings. Update flips it and
        /// Draw reads it to choose a list and the mode caption.
        /// </summary>
        private bool ShowEditorButtons;

        /// <summary>
        /// Each list pairs a label with a pixel offset. Draw adds the same base shift to every
        /// entry, so an offset positions its label relative to the background.
        /// </summary>
        public List<ControllerButtonDef> GameButtonsController = new List<ControllerButtonDef>();
        public List<ControllerButtonDef> EditorButtonsController = new List<ControllerButtonDef>();
        public List<ControllerButtonDef> GameButtonsMouse = new List<ControllerButtonDef>();
        public List<ControllerButtonDef> EditorButtonsMouse = new List<ControllerButtonDef>();
        public List<ControllerButtonDef> GameButtonsKeyboard = new List<ControllerButtonDef>();
        public List<ControllerButtonDef> EditorButtonsKeyboard = new List<ControllerButtonDef>();

        // Singleton for easy binding as modal screen.
        public static Controls Singelton = new Controls(null);

        public Controls(ScreenComponent parent)
            : base(parent, "Controls") {
            // Clears any items the base constructor may have added before the background is set
            // and the lists are filled.
            ClearItems();
            this.SetBackground("", "", "", new Vector2(206, 317));

            // Controller mapping                                                          X    Y
            GameButtonsController.Add(new ControllerButtonDef(Properties.Resources.controls_game_A,                 913, 566));
            // The controller lists for game and editor use the same offsets, entry by entry, so
            // each spot on the controller picture shows either the game or the editor label
            // depending on the mode.
            GameButtonsController.Add(new ControllerButtonDef(Properties.Resources.controls_game_B,                 868, 506));
            GameButtonsController.Add(new ControllerButtonDef(Properties.Resources.controls_game_X,                 870, 623));
            GameButtonsController.Add(new ControllerButtonDef(Properties.Resources.controls_game_Y,                 863, 467));

            GameButtonsController.Add(new ControllerButtonDef(Properties.Resources.controls_game_dpad,              280, 656));
            GameButtonsController.Add(new ControllerButtonDef(Properties.Resources.controls_game_LB,                317, 386));
            GameButtonsController.Add(new ControllerButtonDef(Properties.Resources.controls_game_RB,                859, 382));
            GameButtonsController.Add(new ControllerButtonDef(Properties.Resources.controls_game_LT,                313, 349));
            GameButtonsController.Add(new ControllerButtonDef(Properties.Resources.controls_game_RT,                837, 341));
            GameButtonsController.Add(new ControllerButtonDef(Properties.Resources.controls_game_leftthumbstick,     235, 432));
            GameButtonsController.Add(new ControllerButtonDef(Properties.Resources.controls_game_rightthumbstick,    787, 682));
            GameButtonsController.Add(new ControllerButtonDef(Properties.Resources.controls_game_start,              585, 378));
            GameButtonsController.Add(new ControllerButtonDef(Properties.Resources.controls_game_back,               263, 590));
            GameButtonsController.Add(new ControllerButtonDef(Properties.Resources.controls_game_guide,              606, 672));

            // Matches GameButtonsController spot for spot with the editor text, so switching mode
            // changes only the words and not where they appear.
            EditorButtonsController.Add(new ControllerButtonDef(Properties.Resources.controls_editor_A,                 913, 566));
            EditorButtonsController.Add(new ControllerButtonDef(Properties.Resources.controls_editor_B,                 868, 506));
            EditorButtonsController.Add(new ControllerButtonDef(Properties.Resources.controls_editor_X,                 870, 623));
            EditorButtonsController.Add(new ControllerButtonDef(Properties.Resources.controls_editor_Y,                 863, 467));

            EditorButtonsController.Add(new ControllerButtonDef(Properties.Resources.controls_editor_dpad,              280, 656));
            EditorButtonsController.Add(new ControllerButtonDef(Properties.Resources.controls_editor_LB,                317, 386));
            EditorButtonsController.Add(new ControllerButtonDef(Properties.Resources.controls_editor_RB,                859, 382));
            EditorButtonsController.Add(new ControllerButtonDef(Properties.Resources.controls_editor_LT,                313, 349));
            EditorButtonsController.Add(new ControllerButtonDef(Properties.Resources.controls_editor_RT,                837, 341));
            EditorButtonsController.Add(new ControllerButtonDef(Properties.Resources.controls_editor_leftthumbstick,     235, 432));
            EditorButtonsController.Add(new ControllerButtonDef(Properties.Resources.controls_editor_rightthumbstick,    787, 682));
            EditorButtonsController.Add(new ControllerButtonDef(Properties.Resources.controls_editor_start,              585, 378));
            EditorButtonsController.Add(new ControllerButtonDef(Properties.Resources.controls_editor_back,               263, 590));
            EditorButtonsController.Add(new ControllerButtonDef(Properties.Resources.controls_editor_guide,              606, 672));


            // Mouse mapping  X    Y
            GameButtonsMouse.Add(new ControllerButtonDef(Properties.Resources.controls_game_A,                             585, 661));
            // The game A label appears at more than one offset in this list, so several spots on
            // the picture carry the same action text.
            GameButtonsMouse.Add(new ControllerButtonDef(Properties.Resources.controls_game_A,                             517, 683));
            GameButtonsMouse.Add(new ControllerButtonDef(Properties.Resources.controls_game_B,                             450, 313));
            GameButtonsMouse.Add(new ControllerButtonDef(Properties.Resources.controls_game_back,                           501, 341));
            GameButtonsMouse.Add(new ControllerButtonDef(Properties.Resources.controls_game_Y,                             547, 510));
                                                                                                                         
            GameButtonsMouse.Add(new ControllerButtonDef(Properties.Resources.controls_game_A,                             740, 399));
            GameButtonsMouse.Add(new ControllerButtonDef(Properties.Resources.controls_game_X,                             965, 404));
            // An editor resource label is used at this spot even though this is the game list.
            GameButtonsMouse.Add(new ControllerButtonDef(Properties.Resources.controls_editor_dpad,                        799, 330));
            GameButtonsMouse.Add(new ControllerButtonDef(Properties.Resources.controls_game_global_chat,                   536, 373));
            GameButtonsMouse.Add(new ControllerButtonDef(Properties.Resources.controls_game_team_chat,                     583, 405));
            GameButtonsMouse.Add(new ControllerButtonDef(Properties.Resources.controls_game_LB,                             778, 662));
            GameButtonsMouse.Add(new ControllerButtonDef(Properties.Resources.controls_game_RB,                             640, 587));
                                                                                                                         
            GameButtonsMouse.Add(new ControllerButtonDef(Properties.Resources.controls_game_LT,                             299, 649));
            GameButtonsMouse.Add(new ControllerButtonDef(Properties.Resources.controls_game_RT,                             240, 271));
            GameButtonsMouse.Add(new ControllerButtonDef(Properties.Resources.controls_game_dpad,                           252, 477));
            GameButtonsMouse.Add(new ControllerButtonDef(Properties.Resources.controls_game_rightthumbstick,                732, 488));
            GameButtonsMouse.Add(new ControllerButtonDef(Properties.Resources.controls_game_start,                         307, 362));


            // Mostly reuses the offsets of GameButtonsMouse, but not in the same order, so the
            // list position of an entry does not tell which game entry shares its spot.
            EditorButtonsMouse.Add(new ControllerButtonDef(Properties.Resources.controls_editor_Y,                          585, 661));
            EditorButtonsMouse.Add(new ControllerButtonDef(Properties.Resources.controls_editor_symmetrymodes,              517, 683));
            EditorButtonsMouse.Add(new ControllerButtonDef(Properties.Resources.controls_editor_B,                          450, 313));
            EditorButtonsMouse.Add(new ControllerButtonDef(Properties.Resources.controls_editor_back,                       501, 341));
            EditorButtonsMouse.Add(new ControllerButtonDef(Properties.Resources.controls_editor_Y,                          547, 510));

            // These two offsets hold the chat labels in GameButtonsMouse. The editor list puts the
            // nothing label there, so that spot is not left showing a chat action in the editor.
            EditorButtonsMouse.Add(new ControllerButtonDef(Properties.Resources.controls_game_nothing,                     536, 373));
            EditorButtonsMouse.Add(new ControllerButtonDef(Properties.Resources.controls_game_nothing,                     583, 405));
            EditorButtonsMouse.Add(new ControllerButtonDef(Properties.Resources.controls_editor_A,                          740, 399));
            EditorButtonsMouse.Add(new ControllerButtonDef(Properties.Resources.controls_editor_X,                          965, 404));
            EditorButtonsMouse.Add(new ControllerButtonDef(Properties.Resources.controls_editor_dpad,                       799, 330));
            EditorButtonsMouse.Add(new ControllerButtonDef(Properties.Resources.controls_editor_LB,                         778, 662));
            EditorButtonsMouse.Add(new ControllerButtonDef(Properties.Resources.controls_editor_RB,                         640, 587));
                                                                                                                            
            EditorButtonsMouse.Add(new ControllerButtonDef(Properties.Resources.controls_editor_LT,                         299, 649));
            EditorButtonsMouse.Add(new ControllerButtonDef(Properties.Resources.controls_editor_RT,                         240, 271));
            EditorButtonsMouse.Add(new ControllerButtonDef(Properties.Resources.controls_editor_dpad,                       252, 477));
            EditorButtonsMouse.Add(new ControllerButtonDef(Properties.Resources.controls_editor_rightthumbstick,            732, 488));
            EditorButtonsMouse.Add(new ControllerButtonDef(Properties.Resources.controls_editor_start,                      307, 362));
            EditorButtonsMouse.Add(new ControllerButtonDef(Properties.Resources.controls_editor_back,                       501, 341));

            // Keyboard mapping  X    Y
            GameButtonsKeyboard.Add(new ControllerButtonDef(Properties.Resources.controls_game_A,                           585, 661));
            GameButtonsKeyboard.Add(new ControllerButtonDef(Properties.Resources.controls_game_A,                           517, 683));
            GameButtonsKeyboard.Add(new ControllerButtonDef(Properties.Resources.controls_game_B,                           450, 313));
            GameButtonsKeyboard.Add(new ControllerButtonDef(Properties.Resources.controls_game_X,                           496, 342));
            GameButtonsKeyboard.Add(new ControllerButtonDef(Properties.Resources.controls_game_global_chat,                 536, 373));
            GameButtonsKeyboard.Add(new ControllerButtonDef(Properties.Resources.controls_game_team_chat,                   583, 405));
            GameButtonsKeyboard.Add(new ControllerButtonDef(Properties.Resources.controls_game_Y,                           547, 510));
                                                                                                                           
            GameButtonsKeyboard.Add(new ControllerButtonDef(Properties.Resources.controls_game_dpad,                        821, 352));
            GameButtonsKeyboard.Add(new ControllerButtonDef(Properties.Resources.controls_game_LB,                          778, 662));
            GameButtonsKeyboard.Add(new ControllerButtonDef(Properties.Resources.controls_game_RB,                          640, 587));
                                                                                                                             
            GameButtonsKeyboard.Add(new ControllerButtonDef(Properties.Resources.controls_game_LT,                          299, 649));
            GameButtonsKeyboard.Add(new ControllerButtonDef(Properties.Resources.controls_game_RT,                          240, 410));
            GameButtonsKeyboard.Add(new ControllerButtonDef(Properties.Resources.controls_game_leftthumbstick,              252, 477));
            GameButtonsKeyboard.Add(new ControllerButtonDef(Properties.Resources.controls_game_rightthumbstick,             732, 488));
            GameButtonsKeyboard.Add(new ControllerButtonDef(Properties.Resources.controls_game_start,                       307, 362));
            GameButtonsKeyboard.Add(new ControllerButtonDef(Properties.Resources.controls_game_back,                        344, 321));



            // The first two offsets sit 3 pixels lower than in GameButtonsKeyboard, so the labels
            // shift slightly when the mode changes.
            EditorButtonsKeyboard.Add(new ControllerButtonDef(Properties.Resources.controls_editor_A,                       585, 664));
            EditorButtonsKeyboard.Add(new ControllerButtonDef(Properties.Resources.controls_editor_A,                       517, 686));
            EditorButtonsKeyboard.Add(new ControllerButtonDef(Properties.Resources.controls_editor_B,                       450, 313));
            EditorButtonsKeyboard.Add(new ControllerButtonDef(Properties.Resources.controls_editor_X,                       496, 342));
            // Same pattern as the editor mouse list: the nothing label fills the offsets that hold
            // global and team chat in game mode.
            EditorButtonsKeyboard.Add(new ControllerButtonDef(Properties.Resources.controls_game_nothing,                   536, 373));
            EditorButtonsKeyboard.Add(new ControllerButtonDef(Properties.Resources.controls_game_nothing,                   583, 405));
            EditorButtonsKeyboard.Add(new ControllerButtonDef(Properties.Resources.controls_editor_Y,                       547, 510));

            EditorButtonsKeyboard.Add(new ControllerButtonDef(Properties.Resources.controls_editor_dpad,                    821, 352));
            EditorButtonsKeyboard.Add(new ControllerButtonDef(Properties.Resources.controls_editor_LB,                      778, 662));
            EditorButtonsKeyboard.Add(new ControllerButtonDef(Properties.Resources.controls_editor_RB,                      640, 587));

            EditorButtonsKeyboard.Add(new ControllerButtonDef(Properties.Resources.controls_editor_LT,                      299, 649));
            // The RT label is drawn at y 271 here, while GameButtonsKeyboard uses y 410 for the
            // same control.
            EditorButtonsKeyboard.Add(new ControllerButtonDef(Properties.Resources.controls_editor_RT,                      240, 271));
            EditorButtonsKeyboard.Add(new ControllerButtonDef(Properties.Resources.controls_editor_leftthumbstick,         252, 477));
            EditorButtonsKeyboard.Add(new ControllerButtonDef(Properties.Resources.controls_editor_rightthumbstick,         732, 488));
            EditorButtonsKeyboard.Add(new ControllerButtonDef(Properties.Resources.controls_editor_start,                   307, 362));
            EditorButtonsKeyboard.Add(new ControllerButtonDef(Properties.Resources.controls_editor_back,                    344, 321));

            // The screen opens in game mode, and each Update can flip the mode.
            ShowEditorButtons = false;

            // Called once the lists are filled, so the first layout already has the background
            // size set above.
            Layout();
        }



        public override void OnEnter() {
            base.OnEnter();
            // Runs after the base entry logic so the button state set here is the last one applied
            // on entry.
            this.SetButtonState(null, "", null, null, null, null, null);
        }




        public override void SetupMenuItems() {
            base.SetupMenuItems();
            // Calling ClearItems after base.SetupMenuItems drops what the base added before this
            // screen builds its own components.
            ClearItems();

            // What this is going to lay over.
            this.MainMenuBackground = new TextureComponent(this, "GUI\\howtoplay", 908, 536);
            this.MainMenuBackground.LocationMethod = ScreenComponent.LocationMethodEnum.Centered;

            // Controller picture background
            if (Detour.UseController) {
                this.ControllerTexture = new TextureComponent(this.MainMenuBackground, "GUI\\controllermap", 900, 510);
            }
            // Zero-size clickable regions anchored at the lower center of the background. X values
            // of −233 and 233 mirror the two arrows left and right, and both sit 38 pixels up.
            this.LeftArrow = new ClickableComponent(this.MainMenuBackground, 0, 0);
            this.LeftArrow.LocationMethod = ScreenComponent.LocationMethodEnum.LowerCenter;
            this.LeftArrow.X = -233;
            this.LeftArrow.Y = -38;
            this.LeftArrow.SetupDefaultFocusTexture();

            this.RightArrow = new ClickableComponent(this.MainMenuBackground, 0, 0);
            this.RightArrow.LocationMethod = ScreenComponent.LocationMethodEnum.LowerCenter;
            this.RightArrow.X = 233;
            this.RightArrow.Y = -38;
            this.RightArrow.SetupDefaultFocusTexture();
            // Sets HelpAndOptions.Singelton as the screen to go to when B or Back is pressed.
            this.BOrBackButtonTarget = HelpAndOptions.Singelton;
        }

        public override void Draw(bool idle) {
            base.Draw(idle);

            // I can't figure out why this should be shifted right and down
            // But it is. 
            if (VerifySignedIn()) { return; }
            // Base shift shared by every label: the background's X position minus half its texture
            // width minus 190. Example: with X at 640 and a width of 908, x = 640 − 454 − 190 =
            // −4, so an entry at (913, 566) is drawn at (909, 560) once DrawButtonText adds 12 to
            // y.
            int x = (int)this.TheMenuBackgroundElement.Position.X - (this.TheMenuBackgroundElement.Texture.Width / 2) - 190;
            int y = -18;
            List<ControllerButtonDef> lis = null;
            string currentMode = "";
            // The controller check comes first, so when both the controller and mouse flags are
            // set the controller list wins. The keyboard list is used only when neither flag is
            // set.
            if (ShowEditorButtons) {
                currentMode = Properties.Resources.controls_editor_editor;
                if (Detour.UseController) {
                    lis = this.EditorButtonsController;
                }
                else if (Detour.UseMouse) {
                    lis = this.EditorButtonsMouse;
                } else {
                    lis = this.EditorButtonsKeyboard;
                }
            } else {
                currentMode = Properties.Resources.controls_game_game;
                if (Detour.UseController) {
                    lis = this.GameButtonsController;
                }
                else if (Detour.UseMouse) {
                    lis = this.GameButtonsMouse;
                } else {
                    lis = this.GameButtonsKeyboard;
                }
            }
            // The labels are drawn in list order, so where two entries share an offset the later
            // one is drawn on top.
            foreach (ControllerButtonDef d in lis) {
                this.DrawButtonText(d, x, y);
            }
            // Writes the 'Game' or 'Editor'.
            Vector2 v = Detour.MeasureStringSafe(DetourBase.Gm.Font22, currentMode);
            DetourBase.Gm.DrawStringInCurrentBatch(DetourBase.Gm.Font22, (int)(DetourBase.Gm.ScreenRect.Width / 2 - v.X / 2f) + this.Xoffset, 758, currentMode);
        }
        public void DrawButtonText(ControllerButtonDef d, int dx, int dy) {
            // Adds 12 to y so the text sits a little below the listed offset. The dx and dy shift
            // from Draw is applied the same way to every entry.
            DetourBase.Gm.DrawStringInCurrentBatch(DetourBase.Gm.Font15, (d.screenLocation.X + dx), (d.screenLocation.Y + 12 + dy), d.Label);
        }

        public override void Update(bool idle) {
            // Picks the music for whatever is underneath the modal: in-game music while playing,
            // editor music while editing, and menu music otherwise.
            if (DetourBase.Gm.IsPlaying) {
                DetourBase.Gm.IfExpectedMusicPlay("bgm");
            }
            else if (DetourBase.Gm.IsEditing) {
                DetourBase.Gm.IfExpectedMusicPlay("editor");
            } else {
                DetourBase.Gm.IfExpectedMusicPlay("menu", "splash");
            }

            // FindALocalNetworkPlayer is called again for each of the eight checks. Any one of
            // these presses plays a click and flips the mode, so left and right on the same
            // control both toggle rather than step in a direction.
            if ((DetourBase.Gm.FindALocalNetworkPlayer().IsButtonPressed(Buttons.LeftThumbstickRight))
                ||
                (DetourBase.Gm.FindALocalNetworkPlayer().IsButtonPressed(Buttons.LeftThumbstickLeft))
                ||
                (DetourBase.Gm.FindALocalNetworkPlayer().IsButtonPressed(Buttons.RightThumbstickRight))
                ||
                (DetourBase.Gm.FindALocalNetworkPlayer().IsButtonPressed(Buttons.RightThumbstickLeft))
                ||
                (DetourBase.Gm.FindALocalNetworkPlayer().IsButtonPressed(Buttons.LeftShoulder))
                ||
                (DetourBase.Gm.FindALocalNetworkPlayer().IsButtonPressed(Buttons.RightShoulder))
                ||
                (DetourBase.Gm.FindALocalNetworkPlayer().IsButtonPressed(Buttons.DPadLeft))
                ||
                (DetourBase.Gm.FindALocalNetworkPlayer().IsButtonPressed(Buttons.DPadRight))) {
                DetourBase.Gm.PlayMenuClick();
                ShowEditorButtons = !ShowEditorButtons;
            }

            // A left click anywhere flips the mode without the menu click sound. A click that also
            // counts as one of the button presses above would flip the mode twice and leave it
            // unchanged.
            if (UseMouse && DetourBase.Gm.IsMouseLeftClicked()) {
                ShowEditorButtons = !ShowEditorButtons;
            }

            base.Update(idle);


            // Layout runs after base.Update on every frame, so positions reflect any changes that
            // the base update made.
            this.Layout();
        }
    }

    /// <summary>
    /// A plain pair of a label and a pixel offset. Controls.Draw adds a shared base shift to the
    /// offset before drawing the label.
    /// </summary>
    public class ControllerButtonDef {
        public string Label;
        public Point screenLocation;
        public ControllerButtonDef(string lab, int x, int y) {
            Label = lab;
            screenLocation = new Point(x, y);
        }
    }
}
