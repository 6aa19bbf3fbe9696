using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Detour
{
	public static class ScreenshotUtility
	{
		private static ResolveTexture2D backbuffer;
		private static bool keyDown = false;

		/// <summary>
		/// Saves the back buffer as a PNG in the storage folder once per press of the screenshot
		/// key. The F11 and F12 callers both come through here each frame, so a press ends only
		/// when neither key is held.
		/// </summary>
		public static void SaveScreenshot(GraphicsDevice device, bool takeScreenshot)
		{
			if (!takeScreenshot)
			{
				keyDown = keyDown && (Detour.Gm.CurrentKeyboardState.IsKeyDown(Keys.F11) || Detour.Gm.CurrentKeyboardState.IsKeyDown(Keys.F12));
				return;
			}
			if (keyDown)
				return;
			keyDown = true;
			PresentationParameters pp = device.PresentationParameters;
			if (backbuffer == null || backbuffer.Width != pp.BackBufferWidth || backbuffer.Height != pp.BackBufferHeight)
				backbuffer = new ResolveTexture2D(device, pp.BackBufferWidth, pp.BackBufferHeight, 1, SurfaceFormat.Color);
			device.ResolveBackBuffer(backbuffer);
			backbuffer.Save(System.IO.Path.Combine(Detour.Gm.StoragePath, "screenshot-" + System.DateTime.Now.ToString("yyyyMMdd-HHmmss-fff") + ".png"), ImageFileFormat.Png);
		}

	}
}
