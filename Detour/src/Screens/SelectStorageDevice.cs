/*
 * Defines a titled menu screen for choosing a storage device, where B/back leads to the main menu.
 * Entering it clears the game's current storage device and sets GameSaveRequested.
 */
using System;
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
    public class SelectStorageDevice : ScreenBase
    {
        public static SelectStorageDevice Singelton = new SelectStorageDevice(null);

        public ScreenBase GotoThisScreenWhenDone;

        public SelectStorageDevice(ScreenComponent parent)
            : base(parent, "SelectStorageDevice")
        {

        }

        IAsyncResult TheResult;

        bool GameSaveRequested;

        public override void OnEnter()
        {
            base.OnEnter();

            // This runs on every entry after the base entry logic, so any device chosen earlier is
            // dropped each time.
            GameSaveRequested = true;
            Gm.TheStorageDevice = null;

        }
        
        public override void SetupMenuItems()
        {

            base.SetupMenuItems();

            // Builds the standard menu layout titled by the "selectstorage_title" resource key,
            // then focuses its first item.
            SetupDefaultMenuScreenComponents("selectstorage_title");

            BOrBackButtonTarget = Screens.MainMenu.Singelton;

            MoveToFirstMenuItem();

        }

        public override void Draw(bool idle)
        {
            base.Draw(idle);

            if (VerifySignedIn()) return;

        }

        public override void Update(bool idle)
        {
            base.Update(idle);
        }



    }
}
