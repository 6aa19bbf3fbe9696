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
		/// Does nothing; the parameters are ignored.
		/// </summary>
		public static void SaveScreenshot(GraphicsDevice device, bool takeScreenshot)
		{
		}

	}
}
