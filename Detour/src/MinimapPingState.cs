/*
 * A minimap ping that fades out: Update counts TimeToLive down by the frame delta and sets
 * NeedsRemoval once it drops below zero, while Draw sizes a square around the ping's screen point
 * from the time left.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Detour {
    public class MinimapPingState : DetourBase {

        public Point Pt;
        public bool NeedsRemoval;
        public Color PColor;

        public float TimeToLive = 2f;

        public void Draw(int minimapx, int minimapy, Player p, float pixelsPerTile) {
            Vector2 pos = Sc.MinimapCoordToScreen(Pt.X, Pt.Y, p, minimapx, minimapy, pixelsPerTile);

            // The half-size shrinks with time: 2 seconds left gives 120 pixels, so a 240-pixel
            // square.
            int size = (int)(TimeToLive*60);

            Sd.Draw(Gm.DrawContext, Scenario.MiniMapPing,
                     new Rectangle((int)pos.X - size,
                                   (int)pos.Y - size,
                                   size * 2, size * 2),
                     PColor);
        }

        public void Update() {
            TimeToLive -= DeltaT;
            if (TimeToLive < 0) {
                NeedsRemoval = true;
            }
        }
    }

}
