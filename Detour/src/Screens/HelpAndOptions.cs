/*
 * Builds the help-and-options menu, whose buttons open the audio, graphics, controls, how-to-play,
 * key binding and credits screens or go back. SetupMenuItems adds the buttons to
 * MainMenuButtonsList in display order and keeps the audio and graphics buttons in fields so
 * Update can enable or disable them each frame. Key bindings make a round trip:
 * KeyBindingsCallback copies a player's map into the KeyBindingSetup instance and switches to it,
 * and when that screen returns with KeyBindingChanged, OnEnter copies the edited setup back and
 * saves it. Update also picks the music, and Draw checks sign-in after drawing.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Detour;
using Detour.Screens.Elements;
using Detour.ScreenComponents;
using System.Xml.Serialization;

namespace Detour.Screens
{
    public class HelpAndOptions : ScreenBase
    {
        public static HelpAndOptions Singelton = new HelpAndOptions(null);
        /// <summary>
        /// Kept as fields only so Update can set their Active flag every frame.
        /// </summary>
        TextButtonComponent GraphicsButton;
        TextButtonComponent AudioButton;

        public HelpAndOptions(ScreenComponent parent)
            : base(parent, "HelpAndOptions")
        {
            SetBackground();
        }

        public override void SetupMenuItems()
        {
            base.SetupMenuItems();

            // Title is centered on half the menutitle texture width, then moved 30 pixels to the
            // left.
            TheMenuTitleElement.PositionAndTarget = new Vector2(DetourBase.ScreenCenter.X -
                DetourBase.Content.Load<Texture2D>(@"GUI\menutitle").Width / 2 - 30, 275);
            SetupDefaultMenuScreenComponents("helpandoptions_menutitle");

            TextButtonComponent t;
            // The chained assignment stores the button in its field and in t, so the tooltip call
            // below reaches the same object.
            AudioButton = t = new TextButtonComponent(MainMenuButtonsList,
                "helpandoptions_audio", SwitchScreenButtonCallback, Audio.Singelton);
            t.SetToolTip("helpandoptions_audio_tooltip");

            GraphicsButton = t = new TextButtonComponent(MainMenuButtonsList,
                "helpandoptions_graphics", SwitchScreenButtonCallback, GraphicsScreen.Singelton);
            t.SetToolTip("helpandoptions_graphics_tooltip");

            // The controls entry appears only when the keyboard is not in use.
            if (!Detour.UseKeyboard)
            {
                t = new TextButtonComponent(MainMenuButtonsList,
                     "helpandoptions_controls", SwitchScreenButtonCallback, Controls.Singelton);
                t.SetToolTip("helpandoptions_controls_tooltip");
            }

            // How-to-play is always added, so with the keyboard in use it follows the graphics
            // entry directly.
            t = new TextButtonComponent(MainMenuButtonsList,
                "helpandoptions_howtoplay", SwitchScreenButtonCallback, HowToPlay.Singelton);
            t.SetToolTip("helpandoptions_howtoplay_tooltip");
            
            // Key bindings use their own callback, which copies the player's map into the setup
            // screen before switching to it.
            t = new TextButtonComponent(MainMenuButtonsList,
                "helpandoptions_keybindings", KeyBindingsCallback);
            t.SetToolTip("helpandoptions_keybindings_tooltip");

            t = new TextButtonComponent(MainMenuButtonsList,
                "helpandoptions_credits", SwitchScreenButtonCallback, Credits.Singelton);
            t.SetToolTip("helpandoptions_credits_tooltip");

            // Back does not use a fixed screen; BackCallback sends the player to
            // BOrBackButtonTarget.
            t = new TextButtonComponent(MainMenuButtonsList,
                "back_to_previous_menu_short_caps", BackCallback);
            t.SetToolTip("blank_text");

            // Called after every button exists, so focus lands on the first one added, the audio
            // entry.
            MoveToFirstMenuItem();
        }


        public override void OnEnter()
        {
            base.OnEnter();
            // Runs after base.OnEnter, so these prompt settings are the ones left in place.
            SetButtonState("", "", null, null, null, null, null);
            // Every sub-screen gets the previous screen's background so the menu shows over
            // whatever opened it.
            BackgroundScreen = DetourBase.Gm.PreviousScreen.BackgroundScreen;
            Audio.Singelton.BackgroundScreen = DetourBase.Gm.PreviousScreen.BackgroundScreen;
            GraphicsScreen.Singelton.BackgroundScreen = DetourBase.Gm.PreviousScreen.BackgroundScreen;
            Controls.Singelton.BackgroundScreen =  DetourBase.Gm.PreviousScreen.BackgroundScreen;
            HowToPlay.Singelton.BackgroundScreen = DetourBase.Gm.PreviousScreen.BackgroundScreen;
            Credits.Singelton.BackgroundScreen = DetourBase.Gm.PreviousScreen.BackgroundScreen;

            // Returning after a key binding change copies the setup to the player and saves it;
            // other returns leave bindings as they were.
            if (ReasonType.KeyBindingChanged == ScreenBase.TheReason)
            {
                KeyBindingSetup.Singelton.CopySetupToPlayerKeyMap();
                KeyBindingSetup.Singelton.KeyMapOwner.StoreGamerPrefs();
            }
        }

        /// <summary>
        /// Adds no handling of its own; everything is left to the base screen.
        /// </summary>
        public override bool OnLeave()
        {
            return base.OnLeave();
        }

        public override void Draw(bool idle)
        {
            base.Draw(idle);
            // Sign-in is checked after the base draw, on every frame this screen draws.
            VerifySignedIn();
        }

        public override void Update(bool idle)
        {
            // While a game is in progress the in-game "bgm" track keeps playing; otherwise the
            // menu music is requested.
            if (DetourBase.Gm.IsPlaying)
                DetourBase.Gm.IfExpectedMusicPlay("bgm");
            else
                DetourBase.Gm.IfExpectedMusicPlay("menu", "splash");
            
            // Audio and graphics stay disabled until the local gamer's preferences are loaded.
            AudioButton.Active = GraphicsButton.Active = DetourBase.Gm.ALocalGamer.IsGamerPrefsLoaded;
            base.Update(idle);
        }

        /// <summary>
        /// The source and nextScreen arguments are unused; the player p decides whose key map is
        /// copied into the setup screen.
        /// </summary>
        public void KeyBindingsCallback(ScreenComponent source, Player p, ScreenComponent nextScreen)
        {
            KeyBindingSetup.Singelton.CopyPlayerKeyMapToSetup(p);
            SwitchTo(KeyBindingSetup.Singelton, p);
        }

        /// <summary>
        /// The source and nextScreen arguments are ignored; only the player is passed on to the
        /// switch.
        /// </summary>
        public void BackCallback(ScreenComponent source, Player p, ScreenComponent nextScreen)
        {
            SwitchTo(BOrBackButtonTarget, p);
        }
    }
}
