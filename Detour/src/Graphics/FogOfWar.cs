/*
 * Renders per-tile fog levels into a small render target, one texel per board tile, and hands the
 * resulting texture to the lighting shader as its fog map. DrawFogOfWar is the per-frame entry
 * point. Both it and ClearFogOfWar first call Initialise, which lazily creates the shared static
 * sprite batch and 1×1 textures and rebuilds the target when the board dimensions change. Clearing
 * swaps in a uniform 1×1 gray texture instead.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Detour.Graphics
{
    using PalmEngine.Rendering;

    public static class FogOfWar
    {
        private static LightingShader shader;
        private static SpriteBatch spriteBatch;
        private static Texture2D pixel;
        private static Texture2D clearedPixel;
        private static RenderTarget2D fogRT;

        public static Texture2D FogMap;

        private static int width = -1,
            height = -1;

        /// <summary>
        /// "white" is mid gray (0.5). The fog target is cleared to it, and the cleared fog map is a
        /// 1×1 texture of it.
        /// </summary>
        private static Color white = new Color(0.5f, 0.5f, 0.5f),
            black = Color.Black;

        private static bool Initialise(GraphicsDevice device, PlayerTileTracker[][] tiles)
        {
            if (shader == null)
                shader = Shader.GetShader<LightingShader>();

            if (shader == null)
                return false;

            if (spriteBatch == null)
            {
                spriteBatch = new SpriteBatch(device);

                pixel = new Texture2D(device, 1, 1);
                pixel.SetData(new[] {Color.White});

                clearedPixel = new Texture2D(device, 1, 1);
                clearedPixel.SetData(new[] {white});
            }

            if (tiles != null)
            {
                // The render target is rebuilt only when the board size changes. tiles needs at
                // least one row, because the width is read from its first row.
                if (height != tiles.Length ||
                    width != tiles[0].Length)
                {
                    width = tiles[0].Length;
                    height = tiles.Length;
                    shader.BoardSize = new Vector2(width, height);
                    fogRT = new RenderTarget2D(device, width, height, 1,
                                               SurfaceFormat.Color, device.PresentationParameters.MultiSampleType,
                                               device.PresentationParameters.MultiSampleQuality);

                    device.SetRenderTarget(0, fogRT);
                    device.Clear(white);
                    device.SetRenderTarget(0, null);
                }
            }

            return true;
        }

        public static void DrawFogOfWar(GraphicsDevice device, PlayerTileTracker[][] tiles, Point focusCoords, Color teamColor)
        {
            if (!Initialise(device, tiles)) return;

            device.SetRenderTarget(0, fogRT);

            // Blend mode None makes each pixel overwrite the target instead of mixing with the
            // previous frame.
            spriteBatch.Begin(SpriteBlendMode.None, SpriteSortMode.Deferred, SaveStateMode.None);

            for (int o = 0; o < height; o++)
                for (int i = 0; i < width; i++)
                {
                    // The visual level closes DeltaT*2 of its gap to the real fog level each
                    // frame; at a DeltaT of 1/60 it closes 1/30 of the difference.
                    tiles[o][i].VisualFogLevel += (tiles[o][i].FogLevel - tiles[o][i].VisualFogLevel) * Detour.DeltaT*2;
                    float fogLevel = tiles[o][i].VisualFogLevel;
                    // Scaled by 3.6, clamped to 1, then mapped to 0..128. A visual level of 0.1
                    // becomes 0.36 and gray 46, and any level from about 0.28 up gives 128.
                    fogLevel *= (float) (1.8*2);
                    if (fogLevel > 1)
                        fogLevel = 1;

                    byte alpha = (byte) (fogLevel*128);

                    spriteBatch.Draw(
                        pixel,
                        new Vector2(i, o),
                        new Color(alpha, alpha, alpha, (byte)255));
                }

            // Outside survival mode, the focused tile is written full white over its fog pixel.
            if (!Detour.Gm.IsSurvival)
                spriteBatch.Draw(pixel, new Vector2(focusCoords.X, focusCoords.Y), Color.White);

            spriteBatch.End();

            device.SetRenderTarget(0, null);

            // The texture goes both to the shader and to the public FogMap.
            shader.FogMap = FogMap = fogRT.GetTexture();
        }

        public static void ClearFogOfWar(GraphicsDevice device)
        {
            if (Initialise(device, null))
                shader.FogMap = FogMap = clearedPixel;
        }
    }
}
