/*
 * Shows a popup over the editor where the local player picks a team color from four icons, each
 * with its own picture and description. SetupMenuItems builds the icon list and preselects
 * ColorSetupValue. OnEnter then limits the choices to the sides the scenario reports as unused.
 * Choosing an icon plays a placement sound and switches back to the editor with the ColorChosen
 * reason and the choosing player.
 */
using System.Collections.Generic;
using static Microsoft.Xna.Framework.Input.GamePad;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Detour.Graphics;
using Detour.GamePlay;
using Detour.ScreenComponents;
using Detour.Properties;

namespace Detour.Screens
{
    public class FactoryColorPopup : ScreenBase
    {
        /// <summary>
        /// Shared instance, created with no parent component when the type is first used.
        /// </summary>
        public static FactoryColorPopup Singelton = new FactoryColorPopup(null);
        public IconChoiceComponent ColorChoice;               
        /// <summary>
        /// Seeds the icon choice's current value when the menu items are built, so it must be set
        /// before SetupMenuItems runs for the preselection to take effect.
        /// </summary>
        public Player.PlayerColor ColorSetupValue;

        public FactoryColorPopup(ScreenComponent parent) :
            base(parent, "FactoryColorPopup")
        {            
            BackgroundScreen = GameWrapperEditor.Singelton;
            IsPopupScreen = true;
            Use3DBackground = false;
           
            SetBackground(null, "GUI\\Factoryselect", null, 40);
            TheMenuBackgroundElement.PositionAndTarget = new Vector2(960, 364);
        }

        public override void SetupMenuItems()
        {
            base.SetupMenuItems();           

            SetupDefaultPopupMenuScreenComponents("GUI\\Factoryselect", "choose_team_title");
            ColorChoice = new IconChoiceComponent(MainMenuBackground, OwnerPlayer, new ScreenComponent.ClickHandler(ColorCallback));
            ColorChoice.iconDisplaySize = 128;
            ColorChoice.X = 36;
            ColorChoice.Y = 60;
            // The width fills the background, less the 36-pixel left offset and a 40-pixel right
            // margin; a 600-pixel-wide background gives 524.
            ColorChoice.Width = MainMenuBackground.Width - ColorChoice.X - 40;
            ColorChoice.Height = 370;
            // Each icon's value is the PlayerColor enum value cast to float, which is what the
            // unused-side list in OnEnter is matched against.
            ColorChoice.Add((float)(Player.PlayerColor.Red), "GUI\\redlight_small", "red_desc");
            ColorChoice.Add((float)(Player.PlayerColor.Blue), "GUI\\superhighwaypatrol_small", "blue_desc");
            ColorChoice.Add((float)(Player.PlayerColor.Green), "GUI\\treehackers_small", "green_desc");
            ColorChoice.Add((float)(Player.PlayerColor.Yellow), "GUI\\hardhead_small", "yellow_desc");
            ColorChoice.CurrentValue = (int)ColorSetupValue;

            BOrBackButtonTarget = null;
            MoveToFirstMenuItem();

        }

        public override void OnEnter()
        {
            // The owner is set to a local player before the base enter logic runs, so that logic
            // already sees this player.
            SetOwnerPlayer(Gm.ALocalPlayerSafe);

            base.OnEnter();
            SetButtonState("", "", null, null, null, null, null);

            int[] unusedData = Sc.GetUnusedPlayerSides();
            // ColorChoice is used here after base.OnEnter, so SetupMenuItems must already have
            // created it.
            ColorChoice.SetupActiveOnly(new List<int>(unusedData));

            MoveToFirstMenuItem();
        }

        public override void Draw(bool idle)
        {
            base.Draw(idle);

            VerifySignedIn();
        }

        public override void Update(bool idle)
        {
            // Called every frame before the base update, with the editor and splash music names.
            Gm.IfExpectedMusicPlay("editor", "splash");

            base.Update(idle);
        }

        public void ColorCallback(ScreenComponent source, Player p, ScreenComponent nextScreen)
        {
            // The chosen value is read from the source component here; the screen switch below
            // only passes the player.
            int val = source.ClientInt;

            Gm.PlayGlobalSfx("gui_placement_factory");
            SwitchTo(GameWrapperEditor.Singelton, ReasonType.ColorChosen, p);
        }
    }
}
