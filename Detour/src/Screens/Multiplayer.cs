/*
 * Multiplayer menu screen with a local button and an online button. SetupMenuItems rebuilds the
 * buttons. Update sets which buttons are active on every tick. Each callback first sets the
 * session type on HostOrJoin.Singelton and then either switches to that screen or starts hosting a
 * lobby at once. OnEnter clears truck removal, disposes the network session, clears gamepad
 * lockouts and switches to the main menu.
 */
using Detour.GamePlay;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;
using Detour.ScreenComponents;
using Detour.NetFacade;


namespace Detour.Screens
{
    public class Multiplayer : ScreenBase
    {
        public static Multiplayer Singelton = new Multiplayer(null);

        public Multiplayer(ScreenComponent parent)
            : base(parent, "Multiplayer")
        {
            SetBackground(); // default is to not use the background and instead seting it to null
        }

        TextButtonComponent LocalButton = null;

        TextButtonComponent SysLinkButton = null;

        TextButtonComponent XBoxLiveButton = null;

        public override void SetupMenuItems()
        {
            base.SetupMenuItems();

           // Old child components are disposed first so that running setup again does not stack
           // duplicate buttons.
           DisposeAllChildern();



            SetupDefaultMenuScreenComponents("multiplayer_title");

            LocalButton = new TextButtonComponent(MainMenuButtonsList, "multiplayer_local",
                new ClickHandler(LobbyLocalCallback));
            LocalButton.SetToolTip("multiplayer_local_tooltip", "pc_multiplayer_local_tooltip");

            XBoxLiveButton = new TextButtonComponent(MainMenuButtonsList, "multiplayer_xbox", "pc_multiplayer_xbox",
            new ClickHandler(XBoxCallback));
            XBoxLiveButton.SetToolTip("multiplayer_xbl_tooltip", "pc_multiplayer_xbl_tooltip");

            // The B button returns to MainMenu.Singelton.
            BOrBackButtonTarget = MainMenu.Singelton;

            MoveToFirstMenuItem();
        }

        public override void Draw(bool idle)
        {
            base.Draw(idle);

            // VerifySignedIn runs on every draw, after the base drawing.
            VerifySignedIn();            
        }

        /// <summary>
        /// The game is updated.
        /// </summary>
        /// <param name="idle">True the the game is idle.</param>
        public override void Update(bool idle)
        {                        
            // Keeps the expected menu music playing while this screen is updated.
            Gm.IfExpectedMusicPlay("menu", "splash");
            // Button states are refreshed before base.Update runs on each tick.
            CheckButtonStatus();
            base.Update(idle);
        }

        public void CheckButtonStatus()
        {
            // Local play needs at least one player.
            LocalButton.Active = !(Gm.Players.Count == 0);
            // Online play needs a full (non-trial) game, at least one player and at least one
            // signed-in gamer.
            XBoxLiveButton.Active = !Gm.TheGuide.IsTrialMode && Gm.Players.Count != 0 && SteamLinkHook.SH.SignedInGamers().Count > 0;
        }

        public void SyslinkCallback(ScreenComponent source, Player p, ScreenComponent nextScreen)
        {
            // The session type must be set before the switch so that HostOrJoin has it when it is
            // entered.
            HostOrJoin.Singelton.NetworkSessionStyle = NetworkSessionType.SystemLink;
            SwitchTo(HostOrJoin.Singelton, p);
        }

        public void LobbyLocalCallback(ScreenComponent source, Player p, ScreenComponent nextScreen)
        {
            // just launch the game
            HostOrJoin.Singelton.NetworkSessionStyle = NetworkSessionType.Local;
            // Local play skips the HostOrJoin screen and hosts a lobby for Gm.ALocalGamer straight
            // away.
            HostOrJoin.Singelton.SetupHostLobbySession(Gm.ALocalGamer);

        }

        public void XBoxCallback(ScreenComponent source, Player p, ScreenComponent nextScreen)
        {
            HostOrJoin.Singelton.NetworkSessionStyle = NetworkSessionType.SystemLink;
            SwitchTo(HostOrJoin.Singelton, p);
        }

        public override void OnEnter()
        {
            global::Detour.GamePlay.Truck.TruckRemovalCallback = null;

            base.OnEnter();  // always call the base
                             // set the button states in the about dialog

            // set our null icons and no help, we don't need it here
            SetButtonState("", "", null, null, null, null, null);
            B.IconToTheRightOfTheText = true;
                                    
            // The network session is disposed and lockouts are cleared before the switch, so the
            // main menu starts with no session.
            Gm.DisposeNetworkSession();
            Player.ClearAllGamePadLockouts();
            SwitchTo(MainMenu.Singelton, Gm.ALocalGamer);
        }

    } // end class Multiplayer
} // end namespace Detour.Screens
