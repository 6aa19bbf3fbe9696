using System.IO;
using Detour.Screens;
using Xunit;

namespace Detour.Tests
{
    /// <summary>
    /// The menus' 3D background after a game: it comes out as before any game,
    /// not black.
    /// </summary>
    [Collection("Game")]
    public class RenderJobsTests
    {
        readonly GameFixture fixture;

        public RenderJobsTests(GameFixture fixture)
        {
            this.fixture = fixture;
        }

        // A game frame goes through the refraction path (bloom added onto the framebuffer); the
        // menu frame drawn after leaving the game keeps the colour pass's dark blue.
        [Fact]
        public void MenuBackgroundAfterAGameKeepsItsColour()
        {
            fixture.StartLobbyGame(global::Detour.Detour.GameTypeType.FreeForAll);
            DetourBase.Gm.ALocalGamer.DrawGameBoardPerspectiveView();
            DetourBase.Gm.EndGame();
            DetourBase.Gm.CurrentScreen = MainMenu.Singelton;

            MenuBackground.Singleton.DrawMenu3DBackgroundScreen();

            Assert.Equal(System.Drawing.Color.DarkBlue.ToArgb(), ScreenCentre());
        }

        // The menu background (bloom on, refraction off) puts this frame's colour pass on screen,
        // not whatever an earlier frame left in the framebuffer.
        [Fact]
        public void MenuBackgroundIsNotCoveredByAnEarlierFramebuffer()
        {
            DetourBase.Gm.EndGame();
            DetourBase.Gm.CurrentScreen = MainMenu.Singelton;
            var device = DetourBase.Gm.GraphicsDevice;
            device.SetRenderTarget(0, PalmEngine.Rendering.Renderer.GetFramebuffer());
            device.Clear(Microsoft.Xna.Framework.Graphics.Color.Red);
            device.SetRenderTarget(0, null);

            MenuBackground.Singleton.DrawMenu3DBackgroundScreen();

            Assert.Equal(System.Drawing.Color.DarkBlue.ToArgb(), ScreenCentre());
        }

        /// <summary>The colour of the pixel at the middle of the screen, read from a screenshot.</summary>
        static int ScreenCentre()
        {
            var device = DetourBase.Gm.GraphicsDevice;
            foreach (string f in Directory.GetFiles(DetourBase.Gm.StoragePath, "screenshot-*.png"))
                File.Delete(f);
            ScreenshotUtility.SaveScreenshot(device, false);
            ScreenshotUtility.SaveScreenshot(device, true);
            string shot = Assert.Single(Directory.GetFiles(DetourBase.Gm.StoragePath, "screenshot-*.png"));
            int centre;
            using (var image = new System.Drawing.Bitmap(shot))
                centre = image.GetPixel(image.Width / 2, image.Height / 2).ToArgb();
            File.Delete(shot);
            ScreenshotUtility.SaveScreenshot(device, false);
            return centre;
        }
    }
}
