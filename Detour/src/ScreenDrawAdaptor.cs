/*
 * Wraps the shared sprite batch so callers can draw in virtual coordinates. Each overload converts
 * its rectangle or position with ScreenDrawContext.ToPixels and multiplies any scale by the
 * context's Scale. Overloads without rotation and depth arguments draw unrotated, from the
 * top-left origin, at layer 0.5. The centering helpers go the other way, building a virtual
 * rectangle of a given size centered on a pixel point.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Text;

namespace Detour {
    public class ScreenDrawAdaptor : DetourBase {

        /// <summary>
        /// Source rectangle covering the whole texture.
        /// </summary>
        public static Rectangle Texture2DRect(Texture2D t) {
            return new Rectangle(0, 0, t.Width, t.Height);
        }

        
        public void Draw(ScreenDrawContext sdc, Texture2D texture, Rectangle destinationRectangle, Color color) {
            // With PixelRect at (0,0) and Scale 2, destination (10,20,30,40) becomes
            // (20,40,60,80), and the whole texture is stretched over it.
            Gm.TheSpriteBatch.Draw(texture, sdc.ToPixels(destinationRectangle), new Rectangle(0, 0, texture.Width, texture.Height), color, 0, Vector2.Zero, SpriteEffects.None, .5f);
        }

        public void DrawInScreenCenter(ScreenDrawContext sdc, Texture2D texture, Color color) {
            // The texture's raw size is used as virtual units, so its drawn size grows with Scale.
            Rectangle r = FromScreenXYScreenWHCentered(texture.Width, texture.Height);
            Gm.TheSpriteBatch.Draw(texture, sdc.ToPixels(r), new Rectangle(0, 0, texture.Width, texture.Height), color, 0, Vector2.Zero, SpriteEffects.None, .5f);
        }

        public Rectangle FromScreenXYScreenWHCentered(int rawW, int rawH) {
            // Uses Gm.DrawContext, not a passed context. Example: screen width 1280, PixelRect.X 0
            // and Scale 2 give a virtual center of 320, so a 100-wide texture starts at x 270.
            int virtualX = Gm.DrawContext.PixelsToVirtualX(Gm.ScreenRect.Width / 2) - rawW / 2;
            int virtualY = Gm.DrawContext.PixelsToVirtualY(Gm.ScreenRect.Height / 2) - rawH / 2;
            return new Rectangle(virtualX, virtualY, rawW, rawH);
        }


        /// <summary>
        /// The pixel point becomes the rectangle's center; rawW and rawH are used as virtual sizes
        /// without conversion.
        /// </summary>
        public Rectangle FromScreenXYScreenWH(int screenX, int screenY, int rawW, int rawH) {
            int virtualX = Gm.DrawContext.PixelsToVirtualX(screenX) - rawW / 2;
            int virtualY = Gm.DrawContext.PixelsToVirtualY(screenY) - rawH / 2;
            return new Rectangle(virtualX, virtualY, rawW, rawH);
        }
        

        public void Draw(ScreenDrawContext sdc, Texture2D texture, Vector2 position, Color color) {
                  // A position draw keeps the texture's own size and multiplies it by sdc.Scale,
                  // matching how rectangle draws scale.
                  Gm.TheSpriteBatch.Draw(texture, sdc.ToPixels(position), Texture2DRect(texture), color, 0, Vector2.Zero, sdc.Scale, SpriteEffects.None, .5f);
        }

        public void Draw(ScreenDrawContext sdc, Texture2D texture, Rectangle destinationRectangle, Rectangle? sourceRectangle, Color color) {
                Gm.TheSpriteBatch.Draw(texture, sdc.ToPixels(destinationRectangle), sourceRectangle, color, 0, Vector2.Zero, SpriteEffects.None, .5f);
        }

        
        public void Draw(ScreenDrawContext sdc, Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color) {
                Gm.TheSpriteBatch.Draw(texture, sdc.ToPixels(position), sourceRectangle, color, 0, Vector2.Zero, sdc.Scale, SpriteEffects.None, .5f);
        }

        
        /// <summary>
        /// No scale argument here, because converting the destination rectangle already applies
        /// Scale.
        /// </summary>
        public void Draw(ScreenDrawContext sdc, Microsoft.Xna.Framework.Graphics.Texture2D texture, Microsoft.Xna.Framework.Rectangle destinationRectangle, Microsoft.Xna.Framework.Rectangle? sourceRectangle, Microsoft.Xna.Framework.Graphics.Color color, float rotation, Microsoft.Xna.Framework.Vector2 origin, Microsoft.Xna.Framework.Graphics.SpriteEffects effects, float layerDepth) {
                Gm.TheSpriteBatch.Draw(texture, sdc.ToPixels(destinationRectangle), sourceRectangle, color, rotation, origin, effects, layerDepth);
        }

        
        public void Draw(ScreenDrawContext sdc, Microsoft.Xna.Framework.Graphics.Texture2D texture, Microsoft.Xna.Framework.Vector2 position, Microsoft.Xna.Framework.Rectangle? sourceRectangle, Microsoft.Xna.Framework.Graphics.Color color, float rotation, Microsoft.Xna.Framework.Vector2 origin, float scale, Microsoft.Xna.Framework.Graphics.SpriteEffects effects, float layerDepth) {
            // The caller's scale multiplies the context's, so 1.5 at Scale 2 draws at 3.
            Gm.TheSpriteBatch.Draw(texture, sdc.ToPixels(position), sourceRectangle, color, rotation, origin, scale * sdc.Scale, effects, layerDepth);
        }

        
        public void Draw(ScreenDrawContext sdc, Microsoft.Xna.Framework.Graphics.Texture2D texture, Microsoft.Xna.Framework.Vector2 position, Microsoft.Xna.Framework.Rectangle? sourceRectangle, Microsoft.Xna.Framework.Graphics.Color color, float rotation, Microsoft.Xna.Framework.Vector2 origin, Microsoft.Xna.Framework.Vector2 scale, Microsoft.Xna.Framework.Graphics.SpriteEffects effects, float layerDepth) {
                Gm.TheSpriteBatch.Draw(texture, sdc.ToPixels(position), sourceRectangle, color, rotation, origin, scale * sdc.Scale, effects, layerDepth);
        }

        
        public void DrawString(ScreenDrawContext sdc, SpriteFont spriteFont, string text, Vector2 position, Color color) {
            // Any exception from the sprite batch is caught and dropped, so the text is just not
            // drawn and the frame goes on.
            try {
                Gm.TheSpriteBatch.DrawString(spriteFont, text, sdc.ToPixels(position), color, 0, Vector2.Zero, sdc.Scale, SpriteEffects.None, .5f);
            }
            catch (Exception e) {
            }
        }
        /// <summary>
        /// Same as the string overload above, for a StringBuilder.
        /// </summary>
        public void DrawString(ScreenDrawContext sdc, SpriteFont spriteFont, StringBuilder text, Vector2 position, Color color) {
            try {
                Gm.TheSpriteBatch.DrawString(spriteFont, text, sdc.ToPixels(position), color, 0, Vector2.Zero, sdc.Scale, SpriteEffects.None, .5f);
            }
            catch (Exception e) {
            }
        }

        public void DrawString(ScreenDrawContext sdc, SpriteFont spriteFont, string text, Vector2 position, Color color, float rotation, Vector2 origin, float scale, SpriteEffects effects, float layerDepth) {
            // The position is converted to pixels here and handed straight to the sprite batch.
            Gm.TheSpriteBatch.DrawString(spriteFont, text, sdc.ToPixels(position), color, rotation, origin, scale * sdc.Scale, effects, layerDepth);
        }

        public void DrawString(ScreenDrawContext sdc, SpriteFont spriteFont, string text, Vector2 position, Color color, float rotation, Vector2 origin, Vector2 scale, SpriteEffects effects, float layerDepth) {
            Gm.TheSpriteBatch.DrawString(spriteFont, text, sdc.ToPixels(position), color, 0, Vector2.Zero, scale * sdc.Scale, SpriteEffects.None, .5f);
        }

        /// <summary>
        /// Passes rotation, origin, effects and depth through, scaling as in the string overload.
        /// </summary>
        public void DrawString(ScreenDrawContext sdc, SpriteFont spriteFont, StringBuilder text, Vector2 position, Color color, float rotation, Vector2 origin, float scale, SpriteEffects effects, float layerDepth) {
            Gm.TheSpriteBatch.DrawString(spriteFont, text, sdc.ToPixels(position), color, rotation, origin, scale * sdc.Scale, effects, layerDepth);
        }

        public void DrawString(ScreenDrawContext sdc, SpriteFont spriteFont, StringBuilder text, Vector2 position, Color color, float rotation, Vector2 origin, Vector2 scale, SpriteEffects effects, float layerDepth) {
            Gm.TheSpriteBatch.DrawString(spriteFont, text, sdc.ToPixels(position), color, 0, Vector2.Zero, scale * sdc.Scale, SpriteEffects.None, .5f);
        }

        }
}
