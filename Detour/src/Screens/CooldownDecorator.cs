/*
 * Draws a cooldown as a circular sweep made of four quarter-circle sprites. It uses a strip of 20
 * segment textures that are loaded once, on the first draw.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Detour.Screens {
  public class CooldownDecorator : DetourBase {
    public static int SEGMENTS = 20;
    public static Texture2D[] CooldownTexture = new Texture2D[SEGMENTS];

    public static void InitTextures() {
      if (CooldownTexture[0] != null) return;

      for (int i = 0; i < SEGMENTS; i++) {
        CooldownTexture[i] = Gm.Content.Load<Texture2D>("GUI\\cooldown" + i);
      }
    }

    public static void Draw(Rectangle destRect, float percent) {
      InitTextures();

      if (percent <= 0) return;

      // move destRect to center
      destRect.X += 32;
      destRect.Y += 32;

      if (percent > 1) {
        percent = 1;
      }

      // Each quadrant owns a quarter of the range. At percent 0.6 the .75 quadrant draws nothing,
      // the .5 quadrant draws 8 segments (texture 12), and the other two are full (texture 0).
      DrawQuadrant(percent, .75f, destRect, 0);
      DrawQuadrant(percent, .50f, destRect, MathHelper.PiOver2);
      DrawQuadrant(percent, .25f, destRect, MathHelper.PiOver2 * 2);
      DrawQuadrant(percent, .00f, destRect, MathHelper.PiOver2 * 3);
    }

    private static void DrawQuadrant(float percent, float percentBase, Rectangle destRect, float rotation) {
      var drawSegments = (int)((percent - percentBase) * 4 * SEGMENTS);

      if (drawSegments <= 0) return;

      if (drawSegments > SEGMENTS) drawSegments = SEGMENTS;

      // Origin 32,32 is the middle of the 64-pixel source, so the rotation pivots about the
      // shifted rectangle position.
      Sd.Draw(Gm.DrawContext, CooldownTexture[SEGMENTS - drawSegments], destRect, new Rectangle?(new Rectangle(0, 0, 64, 64)), new Color(1f, 1f, 1f, .5f), rotation, new Vector2(32, 32), SpriteEffects.None, 0);
    }
  }
}
