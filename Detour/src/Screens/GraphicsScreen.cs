/*
 * Builds the video options menu: checkboxes, a height slider and, on PC only, a resolution
 * selector and three rendering checkboxes, all in a centered vertical list with Back and Accept
 * buttons. Most controls write straight into the live game settings and persist them through their
 * callbacks. Accept copies every control into Gm and ConfigInfo, resets the screen resolution,
 * writes the config file and returns to the help-and-options screen. SetupMenuItems creates all
 * the control fields, so it must run before OnLeave, Accept or any callback reads them.
 */
using System.Collections.Generic;
using Detour;
using Detour.ScreenComponents;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using PalmEngine.Rendering;


namespace Detour.Screens
{
    public class GraphicsScreen : ScreenBase
    {
        /// <summary>
        /// Built with no parent when the type initializes; other screens reach this screen through
        /// it.
        /// </summary>
        public static GraphicsScreen Singelton = new GraphicsScreen(null);

        public CheckboxComponent TooltipsCheckBox;
        public CheckboxComponent HintsCheckBox;
        public CheckboxComponent HardwareCursorCheckBox;
        public CheckboxComponent PortraitCheckBox;
        public CheckboxComponent FullScreenCheckBox;
        /// <summary>
        /// These three checkboxes and ScreenResolution are created only on PC and stay null
        /// elsewhere.
        /// </summary>
        public CheckboxComponent DrawParticlesCheckbox;
        public CheckboxComponent DrawSimpleCheckbox;
        public CheckboxComponent DrawComplexCheckbox;
        public SliderComponent HeightSlider;
        public NumberSelectionComponent ScreenResolution;
        public TextButtonComponent LeaveButton;
        /// <summary>
        /// Not public because only this screen wires it; it has no switch target, as AcceptClicked
        /// does the switch itself.
        /// </summary>
        private TextButtonComponent acceptChanges;

        public GraphicsScreen(ScreenComponent parent)
            : base(parent, "GraphicsScreen")
        {
            SetBackground();
            // The texture overload runs after the parameterless call, and the background element
            // is then placed at (960, 200).
            SetBackground("", global::Detour.Properties.Resources.howtoplay_background_texture, null);
            TheMenuBackgroundElement.Position = new Vector2(960, 200);
        }
        /// <summary>
        /// Recreates every control and seeds each from the current Gm and ConfigInfo values, so the
        /// screen shows the settings in force when it is built.
        /// </summary>
        public override void SetupMenuItems()
        {
            base.SetupMenuItems();
            // The screen draws its own title label (MainMenuTitle below) instead of the base title
            // element.
            TheMenuTitleElement = null;
            this.UseUpDownAutoRepeat = true;

            // Only the A prompt gets a label; the other prompt slots are cleared with null.
            base.SetButtonState(global::Detour.Properties.Resources.abutton_change_checkbox, "", null, null, null, null, null, null);


            // The A prompt sits 50 pixels below the default A row, measured from the right edge,
            // and B sits one vertical button space beneath it.
            int xBadge = DetourBase.ScreenWidth - DEFAULT_CONTROLLER_BUTTON_A_XPOS_FROM_RIGHT;
            int yBadge = DEFAULT_CONTROLLER_BUTTON_A_YPOS + 50;
            int yBadgeSpace = DEFAULT_CONTROLLER_BUTTON_VERT_SPACE;

            ScreenBase.A.Position = new Vector2(xBadge, yBadge);
            yBadge += yBadgeSpace;

            ScreenBase.B.Position = new Vector2(xBadge, yBadge);

            MainMenuBackground = new TextureComponent(this, "GUI\\graphicsoptions-back", 908, 800);

            MainMenuBackground.LocationMethod = LocationMethodEnum.Centered;

            MainMenuButtonsList = new VerticalListComponent(MainMenuBackground);
            this.MainMenuButtonsList.OwnerPlayer = Gm.ALocalGamer;
            MainMenuButtonsList.LocationMethod = LocationMethodEnum.Centered;
            // Width and Height are computed from X and Y before Y is set to 80, so Height uses the
            // list's earlier Y.
            MainMenuButtonsList.Width = MainMenuBackground.Width - MainMenuButtonsList.X;
            MainMenuButtonsList.Height = MainMenuBackground.Height - MainMenuButtonsList.Y;
            MainMenuButtonsList.Y = 80;
            MainMenuButtonsList.VerticalSpacing = 38;
            // Indents every list item 300 pixels from the list's left edge.
            MainMenuButtonsList.LeftMargine = 300;

            this.MainMenuTitle = new LabelComponent(MainMenuBackground, "video_options_title");
            this.MainMenuTitle.LocationMethod = LocationMethodEnum.UpperCenter;
            this.MainMenuTitle.TextAlignment = LocationMethodEnum.Centered;
            this.MainMenuTitle.Y = 40;
            this.MainMenuTitle.TheFont = DetourBase.Gm.Font24Bold;
            // Eleven choices, values 0.0 to 10.0 with labels "0" to "10"; for i = 3 the value is
            // 3.0f and the label "3". The height slider uses these lists.
            List<float> scrollSpeeds = new List<float>();
            List<string> scrollSpeedStrings = new List<string>();
            for (int i = 0; i <= 10; ++i)
            {
                scrollSpeeds.Add(i * 1.0f);
                scrollSpeedStrings.Add(i.ToString());
            }
            this.FullScreenCheckBox = new CheckboxComponent(MainMenuButtonsList, "screen_full_screen_label", FullScreenOnOffCallback);
            this.FullScreenCheckBox.TheValue = Gm.ConfigInfo.IsFullScreen;

            this.TooltipsCheckBox = new CheckboxComponent(MainMenuButtonsList, "video_options_tooltips_on_off", TooltipsOnOffCallback);
            this.TooltipsCheckBox.TheValue = Gm.ShowTooltips;
            this.TooltipsCheckBox.SetToolTip("video_options_tooltips_on_off_tooltip");

            this.HintsCheckBox = new CheckboxComponent(MainMenuButtonsList, "video_options_hints_on_off", HintsOnOffCallback);
            this.HintsCheckBox.TheValue = Gm.ShowHints;
            this.HintsCheckBox.SetToolTip("video_options_hints_on_off_tooltip");

            this.PortraitCheckBox = new CheckboxComponent(MainMenuButtonsList, "video_options_portrait_toggle", PortraitOnOffCallback);
            this.PortraitCheckBox.TheValue = Gm.ShowPortraits;
            this.PortraitCheckBox.SetToolTip("video_options_portrait_toggle_tooltip");

            this.HardwareCursorCheckBox = new CheckboxComponent(MainMenuButtonsList, "video_options_hwcursor_toggle", HWCursorOnOffCallback);
            this.HardwareCursorCheckBox.TheValue = Gm.IsMouseVisible;
            this.HardwareCursorCheckBox.SetToolTip("video_options_hwcursor_toggle_tooltip");


            HeightSlider = new SliderComponent(MainMenuButtonsList, "video_options_default_height", scrollSpeeds, scrollSpeedStrings, true, DefaultHeightChangeCallback);
            // DefaultHeight is truncated to int before the lookup, so 4.7 is looked up as 4.
            HeightSlider.CurrentIdx = HeightSlider.GetNearestValueIndex((int)Gm.DefaultHeight);
            HeightSlider.SetToolTip("video_options_default_height_tooltip");

            // The resolution, particle, complex and simple controls exist only on PC; Accept and
            // OnLeave read them only on PC.
            if (true == Detour.IsPC)
            {
                // Each resolution choice value serves as an index into screenResList when Accept
                // applies it.
                this.ScreenResolution = new NumberSelectionComponent(MainMenuButtonsList, "screen_resolution_label",
                   Gm.ConfigInfo.screenResChoiceValue, Gm.ConfigInfo.screenResLabels, true, ScreenResChange);
                this.ScreenResolution.CurrentIdx = Gm.ConfigInfo.defaultResIndex;

                this.DrawParticlesCheckbox = new CheckboxComponent(this.MainMenuButtonsList, "video_options_draw_particles", ParticlesOnOffCallback);
                this.DrawParticlesCheckbox.TheValue = Gm.ShowParticles;
                this.DrawParticlesCheckbox.SetToolTip("video_options_draw_particles_tooltip");

                this.DrawComplexCheckbox = new CheckboxComponent(MainMenuButtonsList, "video_options_draw_complex", ComplexOnOffCallback);
                this.DrawComplexCheckbox.TheValue = Gm.DrawComplex;
                this.DrawComplexCheckbox.SetToolTip("video_options_draw_particles_tooltip");

                this.DrawSimpleCheckbox = new CheckboxComponent(MainMenuButtonsList, "video_options_draw_simple", SimpleOnOffCallback);
                this.DrawSimpleCheckbox.TheValue = Gm.SuperSimpleGraphics;
                this.DrawSimpleCheckbox.SetToolTip("video_options_draw_simple_tooltip");
            }

            

            // The Back button and Accept both return to this target.
            this.BOrBackButtonTarget = HelpAndOptions.Singelton;

            // Anchored at the lower left, 10 pixels in and 70 up; Accept mirrors it at the lower
            // right, 16 pixels in.
            LeaveButton = new TextButtonComponent(MainMenuBackground, "back_to_previous_menu_short",
true, SwitchScreenButtonCallback, BOrBackButtonTarget);
            LeaveButton.SetMinWidth(250);
            LeaveButton.TextAlignment = LocationMethodEnum.Centered;
            LeaveButton.InvertTextColor = true;
            LeaveButton.LocationMethod = LocationMethodEnum.LowerLeft;
            LeaveButton.SetupDefaultFocusTexture();
            LeaveButton.X = 10;
            LeaveButton.Y = 70;
            LeaveButton.Id = "LeaveButton";
            LeaveButton.IsVisible = true;

            acceptChanges = new TextButtonComponent(MainMenuBackground, "accept_graphics_changes", true, AcceptClicked);
            acceptChanges.SetMinWidth(250);
            acceptChanges.TextAlignment = LocationMethodEnum.Centered;
            acceptChanges.InvertTextColor = true;
            acceptChanges.LocationMethod = LocationMethodEnum.LowerRight;
            acceptChanges.SetupDefaultFocusTexture();
            acceptChanges.X = -16;
            acceptChanges.Y = 70;
            acceptChanges.Id = "AcceptButton";
            acceptChanges.IsVisible = true;

            // Puts focus on the first list item, the full-screen checkbox.
            this.MoveToFirstMenuItem();
        }
        /// <summary>
        /// On PC, leaving drops an unaccepted resolution choice by restoring the selector from
        /// defaultResIndex, and restores the full-screen, tooltip, hint and portrait checkboxes
        /// from ConfigInfo. Tooltips, hints and portraits are also written back into Gm, undoing
        /// their callbacks' live changes unless Accept saved them. Off PC, nothing is reset.
        /// </summary>
        public override bool OnLeave()
        {
            if (Detour.IsPC)
            {
                this.ScreenResolution.CurrentIdx = Gm.ConfigInfo.defaultResIndex;
                FullScreenCheckBox.TheValue = Gm.ConfigInfo.IsFullScreen;
                Gm.ShowTooltips = TooltipsCheckBox.TheValue = Gm.ConfigInfo.ShowToolTips;
                Gm.ShowHints = HintsCheckBox.TheValue = Gm.ConfigInfo.ShowHints;
                Gm.ShowPortraits = PortraitCheckBox.TheValue = Gm.ConfigInfo.ShowPortraits;
            }
            return base.OnLeave();
        }
        public override void Draw(bool idle)
        {
            base.Draw(idle);
            // Checked after the base draw on every frame.
            VerifySignedIn();
        }
        public override void Update(bool idle)
        {
            {
                // Chooses the music by game state: playing gives "bgm", editing gives "editor",
                // anything else gives "menu" or "splash".
                if (DetourBase.Gm.IsPlaying)
                    DetourBase.Gm.IfExpectedMusicPlay("bgm");
                else if (DetourBase.Gm.IsEditing)
                    DetourBase.Gm.IfExpectedMusicPlay("editor");
                else DetourBase.Gm.IfExpectedMusicPlay("menu", "splash");
            }
            base.Update(idle);
        }

        /// <summary>
        /// Unlike the other options, full screen is applied to the device at once: the chained
        /// assignment sets the device flag, FullScreenFlag and ConfigInfo, the settings are stored,
        /// and ApplyChanges switches the mode.
        /// </summary>
        private void FullScreenOnOffCallback(ScreenComponent source, Player p, ScreenComponent nextScreen)
        {

            Gm.ConfigInfo.IsFullScreen = Detour.FullScreenFlag = Gm.Graphics.IsFullScreen = FullScreenCheckBox.TheValue;
            Detour.StoreBoxLocalSettings();

            Gm.Graphics.ApplyChanges();

        }

        /// <summary>
        /// This and the other toggle callbacks dereference p, so they need a non-null player; each
        /// saves both the player's prefs and the local settings.
        /// </summary>
        private void TooltipsOnOffCallback(ScreenComponent source, Player p, ScreenComponent nextScreen)
        {
            Gm.ShowTooltips = TooltipsCheckBox.TheValue;
            p.StoreGamerPrefs();
            Detour.StoreBoxLocalSettings();
        }

        private void HintsOnOffCallback(ScreenComponent source, Player p, ScreenComponent nextScreen)
        {
            Gm.ShowHints = HintsCheckBox.TheValue;
            p.StoreGamerPrefs();
            Detour.StoreBoxLocalSettings();
        }
        private void PortraitOnOffCallback(ScreenComponent source, Player p, ScreenComponent nextScreen)
        {
            Gm.ShowPortraits = PortraitCheckBox.TheValue;
            p.StoreGamerPrefs();
            Detour.StoreBoxLocalSettings();
        }
        private void HWCursorOnOffCallback(ScreenComponent source, Player p, ScreenComponent nextScreen)
        {
            Gm.IsMouseVisible = HardwareCursorCheckBox.TheValue;
            p.StoreGamerPrefs();
            Detour.StoreBoxLocalSettings();
        }
        /// <summary>
        /// CurrentValue comes from the 0 to 10 list built in SetupMenuItems.
        /// </summary>
        private void DefaultHeightChangeCallback(ScreenComponent source, Player p, ScreenComponent nextScreen)
        {
            Gm.DefaultHeight = this.HeightSlider.CurrentValue;
            p.StoreGamerPrefs();
            Detour.StoreBoxLocalSettings();
        }

        /// <summary>
        /// A resolution choice does nothing until AcceptClicked reads the selector.
        /// </summary>
        private void ScreenResChange(ScreenComponent source, Player p, ScreenComponent nextScreen)
        {
        }
        private void MapScrollSpeedChange(ScreenComponent source, Player p, ScreenComponent nextScreen)
        {
        }
        private void ParticlesOnOffCallback(ScreenComponent source, Player p, ScreenComponent nextScreen)
        {
            Gm.ShowParticles = this.DrawParticlesCheckbox.TheValue;
            p.StoreGamerPrefs();
            Detour.StoreBoxLocalSettings();
        }
        private void ComplexOnOffCallback(ScreenComponent source, Player p, ScreenComponent nextScreen)
        {
            Gm.DrawComplex = this.DrawComplexCheckbox.TheValue;
            p.StoreGamerPrefs();
            Detour.StoreBoxLocalSettings();
        }
        private void SimpleOnOffCallback(ScreenComponent source, Player p, ScreenComponent nextScreen)
        {
            // One value sets both the engine's InstanceShadersOnly switch and Gm's simple-graphics
            // flag.
            PalmEngine.Rendering.Model.InstanceShadersOnly = Gm.SuperSimpleGraphics = this.DrawSimpleCheckbox.TheValue;
            p.StoreGamerPrefs();
            Detour.StoreBoxLocalSettings();
        }

        private void AcceptClicked(ScreenComponent source, Player p, ScreenComponent nextScreen)
        {
            // Called first, before any setting or device state changes.
            DetourBase.Gm.EndDrawDefault();
            // now apply all the changes to chosen graphics
            MultiSampleType multiSampleType = MultiSampleType.None;
            // Tooltips, hints and portraits go into both Gm and ConfigInfo, so a later OnLeave
            // restores the accepted values.
            Gm.ShowTooltips = Gm.ConfigInfo.ShowToolTips = TooltipsCheckBox.TheValue;
            Gm.ShowHints = Gm.ConfigInfo.ShowHints = HintsCheckBox.TheValue;
            if (Detour.IsPC)
            {
                // These checkboxes exist only on PC, so they are read only there.
                Gm.ShowParticles = DrawParticlesCheckbox.TheValue;
                Gm.DrawComplex = DrawComplexCheckbox.TheValue;
                PalmEngine.Rendering.Model.InstanceShadersOnly = Gm.SuperSimpleGraphics = DrawSimpleCheckbox.TheValue;
            }
            Gm.ShowPortraits = Gm.ConfigInfo.ShowPortraits = PortraitCheckBox.TheValue;


            // Full screen is copied to the device, FullScreenFlag, Gm.IsFullScreen and ConfigInfo.
            Gm.Graphics.IsFullScreen = FullScreenCheckBox.TheValue;
            Gm.ConfigInfo.IsFullScreen = Detour.FullScreenFlag = FullScreenCheckBox.TheValue;
            Gm.ConfigInfo.IsFullScreen = Gm.IsFullScreen = FullScreenCheckBox.TheValue;
            Gm.ConfigInfo.AntiAliasType = multiSampleType;
            if (Detour.IsPC)
            {
                // The selector's value is cast to an index: a value of 2 takes width and height
                // from screenResList[2]. Off PC the configured size stays unchanged.
                Gm.ConfigInfo.ScreenWidth = (int)Gm.ConfigInfo.screenResList[(int)ScreenResolution.CurrentValue].X;
                Gm.ConfigInfo.ScreenHeight = (int)Gm.ConfigInfo.screenResList[(int)ScreenResolution.CurrentValue].Y;
            }
            // Runs on every platform with whatever size ConfigInfo now holds, and the file is
            // written only after it.
            Gm.SetScreenResolution(Gm.ConfigInfo.ScreenWidth, Gm.ConfigInfo.ScreenHeight, 0, multiSampleType);
            Gm.ConfigInfo.WriteUpdatesToFile();
            // With complex drawing every pass is enabled; otherwise only the color and transparent
            // passes draw.
            this.ThePlayer.renderer.DrawParticles = Gm.ShowParticles;
            if (Gm.DrawComplex)
                this.ThePlayer.renderer.EnabledPasses = Pass.All;
            else this.ThePlayer.renderer.EnabledPasses = Pass.Color | Pass.Transparents;

            // Leaves through the same target as the Back button.
            Gm.CurrentScreen.SwitchTo(BOrBackButtonTarget, Gm.ALocalGamer);
        }
    }
}
