/*
 * Holds the data for caching compiled text: a ScreenTextEntry pairs a compiled node list with the
 * time it was last drawn, and a ScreenTextDrawKey identifies one draw request by text, position,
 * colour and font. StringDraw uses the key in a dictionary, so equality and hashing work on these
 * four values.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Detour
{
    public class ScreenTextEntry
    {
        /// <summary>
        /// Set from real elapsed seconds on every draw, whether the cache had the entry or not;
        /// eviction compares it.
        /// </summary>
        public double lastUseSec = 0;
        public List<CompiledNode> nodes;
    }
    
    public class ScreenTextDrawKey {
            public string text;
            public Vector2 screenLocation;
            public Color color;
            public SpriteFont font;
            
            public ScreenTextDrawKey(string text, Vector2 screenLocation, Color color, SpriteFont font) {
                this.text = text;
                this.screenLocation = screenLocation;
                this.color = color;
                this.font = font;
            }
            
            public override string ToString() {
                return "STDK: " + text;
            }
            
            public override int GetHashCode() {
                // XORs the hashes of the same four fields that Equals compares, so equal keys
                // always hash the same.
                return font.GetHashCode() ^ text.GetHashCode() ^ screenLocation.GetHashCode() ^ color.GetHashCode();
            }
            
            public override bool Equals(object obj) {
                ScreenTextDrawKey other = obj as ScreenTextDrawKey;
                // The font is compared by reference, the location and colour by value, and the
                // text by string content.
                return font == other.font &&
                    screenLocation == other.screenLocation &&
                    color == other.color &&
                    text == other.text;
            }
        }
}
