using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Detour.ScreenComponents;

namespace Detour.Screens
{
    /// <summary>
    /// A shared message popup with one OK button. The caller is shown behind it, and OK switches
    /// back to the caller with ReasonType.Ok.
    /// </summary>
    public class OkPopup : ScreenBase
    {
        public static OkPopup Singelton = new OkPopup(null);

        public TextBlockComponent MessageMenuItem;
        public TextButtonComponent OkButton;

        public string MessageResourceTag = "blank_text";

        public bool JustEntered;

        public OkPopup(ScreenComponent parent)
            : base(parent, "OkPopup")
        {
            IsPopupScreen = true;
            Use3DBackground = false;
        }

        public void Popup(string messageResKey, ScreenBase caller, Player p)
        {
            // These fields are set before SetupMenuItems, which reads MessageResourceTag and
            // BackgroundScreen.
            BackgroundScreen = caller;
            MessageResourceTag = messageResKey;

            SetupMenuItems();

            // The popup uses the same background as the caller.
            Use3DBackground = caller.Use3DBackground;

            SwitchTo(this, ReasonType.PoppingUp, p);
        }

        public override void SetupMenuItems()
        {
            base.SetupMenuItems();

            MainMenuBackground = new TextureComponent(this, Properties.Resources.okpopup_background_texture, 0, 0);
            MainMenuBackground.LocationMethod = LocationMethodEnum.Centered;

            MainMenuButtonsList = new VerticalListComponent(MainMenuBackground);
            MainMenuButtonsList.LocationMethod = LocationMethodEnum.Centered;
            MainMenuButtonsList.Width = MainMenuBackground.Width;
            MainMenuButtonsList.Height = MainMenuBackground.Height;
            MainMenuButtonsList.X = 80;
            MainMenuButtonsList.Y = 280;

            MessageMenuItem = new TextBlockComponent(MainMenuBackground, MessageResourceTag);
            MessageMenuItem.X = 97;
            MessageMenuItem.Y = 98;
            MessageMenuItem.Width = 300;

            OkButton = new TextButtonComponent(MainMenuButtonsList, "okpopup_ok", OkCallback);

            // B or Back closes the popup as well, with the Cancel reason.
            BOrBackButtonTarget = BackgroundScreen;
        }

        public override void OnEnter()
        {
            SetButtonState("", null, null, null, null, null, null);

            base.OnEnter();

            JustEntered = true;
        }

        public override void Draw(bool idle)
        {
            base.Draw(idle);

            if (VerifySignedIn()) return;

            // Focus moves to the OK button on the first drawn frame after entering.
            if (JustEntered)
            {
                JustEntered = false;
                MoveToFirstMenuItem();
            }
        }

        public void OkCallback(ScreenComponent source, Player p, ScreenComponent nextScreen)
        {
            SwitchTo(BackgroundScreen, ReasonType.Ok, p);
        }
    }
}
