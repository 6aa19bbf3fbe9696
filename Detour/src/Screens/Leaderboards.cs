/*
 * Leaderboard menu screen kept as a static instance. It sets its background and title, and the B
 * or back button returns to the main menu. Each draw checks that the user is signed in, and each
 * update keeps the menu music playing.
 */
using Microsoft.Xna.Framework;

using Detour.ScreenComponents;
using Microsoft.Xna.Framework.Graphics;
using Color=Microsoft.Xna.Framework.Graphics.Color;
using Rectangle=Microsoft.Xna.Framework.Rectangle;
using Detour.NetFacade;

namespace Detour.Screens
{
    public class Leaderboards : ScreenBase
    {
        /// <summary>
        /// Created when the type is first used, with no parent component.
        /// </summary>
        public static Leaderboards Singelton = new Leaderboards(null);
        public Leaderboards(ScreenComponent parent)
            : base(parent, "Leaderboard")
        {
            SetBackground();
        }

        public override void SetupMenuItems()
        {
            base.SetupMenuItems();
            SetupDefaultMenuScreenComponents("leaderboards_menutitle");

            BOrBackButtonTarget = MainMenu.Singelton;
          
            MoveToFirstMenuItem();
        }
        public override void Draw(bool idle)
        {
            base.Draw(idle);
            // The sign-in check runs after the base draw on every frame.
            VerifySignedIn();
        }
        public override void Update(bool idle)
        {
            Gm.IfExpectedMusicPlay("menu", "splash");
            base.Update(idle);
        }
    }

}
