/*
 * Shows a modal OK/Cancel prompt over the screen that opened it, and reports the choice by
 * switching back to that screen with a reason code. Popup stores the caller and the reasons,
 * rebuilds the components, and switches to this screen with ReasonType.PoppingUp. The two button
 * callbacks later switch back to BackgroundScreen with OkReason or CancelReason. JustEntered lets
 * the first Draw after entry put focus on the first button.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using PalmEngine;
using Detour.ScreenComponents;
using Microsoft.Xna.Framework.GamerServices;

namespace Detour.Screens
{
    public class OkCancelPopup : ScreenBase
    {
        public static OkCancelPopup Singelton = new OkCancelPopup(null);

        public TextBlockComponent MessageMenuItem;
        public TextButtonComponent OkButton;
        public TextButtonComponent CancelButton;


        /// <summary>
        /// Resource key of the message text. It stays "blank_text" until a Popup call sets it.
        /// </summary>
        public string MessageResourceTag = "blank_text";
        public ReasonType OkReason;
        public string OkString;
        public ReasonType CancelReason;
        public string CancelString;

        public OkCancelPopup(ScreenComponent parent)
            : base(parent, "OkCancelPopup")
        {
            IsPopupScreen = true;
            Use3DBackground = false;
        }

        public bool JustEntered;

        /// <summary>
        /// Short form that reports ReasonType.Ok or ReasonType.Cancel back to the caller.
        /// </summary>
        public void Popup(Player p, string message, ScreenBase caller)
        {
            Popup(p, message, caller, ReasonType.Ok, "okcancelpopup_ok", ReasonType.Cancel, Properties.Resources.okcancelpopup_cancel);
        }

        public void Popup(Player p, string messageResKey, ScreenBase caller, 
            ReasonType okReason, string okString, ReasonType cancelReason, string cancelString)
        {
            OkReason = okReason;
            OkString = okString;
            CancelReason = cancelReason;
            CancelString = cancelString;


            // BackgroundScreen and the message key must be set before SetupMenuItems, because it
            // reads both while building.
            BackgroundScreen = caller;
            MessageResourceTag = messageResKey;

            BOrBackButtonTarget = caller;

            SetupMenuItems();

            // Copies the caller's 3D background setting, so the popup matches the screen behind
            // it.
            Use3DBackground = caller.Use3DBackground;
            
            SetupLeftRightItemNav();


            // The switch happens last, once the components and left/right navigation are in place.
            SwitchTo(this, ReasonType.PoppingUp, p);
        }

        public override void SetupMenuItems()
        {
            base.SetupMenuItems();

            // Removes the components left by any earlier popup before building new ones, so
            // repeated calls do not stack up buttons.
            DisposeAllChildern();

            MainMenuBackground = new TextureComponent(this, "GUI\\popupmenu", 0, 0);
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

            OkButton = new TextButtonComponent(
                MainMenuButtonsList,
                "okcancelpopup_ok", OkCallback); ;

            CancelButton = new TextButtonComponent(
                MainMenuButtonsList,
                "okcancelpopup_cancel", CancelCallback);

            // The back target is the caller, the same screen that both buttons return to.
            BOrBackButtonTarget = BackgroundScreen;

        }

        public override void OnEnter()
        {
            SetButtonState(null, null, null, null, null, null, null);
            
            base.OnEnter();

            // Set after base.OnEnter; Draw clears it on its first call.
            JustEntered = true;

        }

        public override void Draw(bool idle)
        {
            base.Draw(idle);

            if (VerifySignedIn()) return;

            // Focus moves to the first menu item on the first draw after entry, and not again
            // until the next entry.
            if (JustEntered)
            {
                JustEntered = false;
                MoveToFirstMenuItem();
            }
        }

        public override void Update(bool idle)
        {
            base.Update(idle);
        }

        /// <summary>
        /// The caller receives OkReason as the switch reason, which tells it the OK button was
        /// chosen rather than Cancel.
        /// </summary>
        public void OkCallback(ScreenComponent source, Player p, ScreenComponent nextScreen)
        {
            SwitchTo(BackgroundScreen, OkReason, p);
        }

        public void CancelCallback(ScreenComponent source, Player p, ScreenComponent nextScreen)
        {
            SwitchTo(BackgroundScreen, CancelReason, p);
        }
        
    }
}
