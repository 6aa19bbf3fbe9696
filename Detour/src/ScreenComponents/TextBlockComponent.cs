/*
 * A screen component that draws white text, word-wrapped to its own width, taken either from the
 * resource table by key or from a literal string. Layout passes the current Width to the string
 * drawer as its break length, so the wrapping follows layout changes. Draw renders the text at the
 * component's absolute position before its children draw.
 */
using System;
using System.Text;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;

using Detour.Screens;

using Detour.Properties;

namespace Detour.ScreenComponents {
    public class TextBlockComponent : ScreenComponent {

        public string ResourceTag;
        public string Text;

        public StringDraw TheStringDrawer;
        public SpriteFont TheFont;

        public TextBlockComponent(ScreenComponent parent, string resourceTag)
            : base(parent) {
                ResourceTag = resourceTag;
                // The lookup returns null for a key that doesn't exist, and that null becomes an
                // exception here instead of an empty label.
                Text = Resources.ResourceManager.GetString(resourceTag,Resources.Culture);
                if (Text == null) {
                    throw new Exception("Nonexistant resource string: " + resourceTag);
                }
            TheFont = Gm.Font18;

            TheStringDrawer = new StringDraw(500);
        }

        public TextBlockComponent(ScreenComponent parent, string litteralText, bool litteralTextFlag)
            : base(parent) {
            // In this overload ResourceTag holds the literal text itself, not a resource key.
            ResourceTag = litteralText;
            Text = litteralText;
            TheFont = Gm.Font18;

            TheStringDrawer = new StringDraw(500);
        }

        public void SetText(string resourceKey) {
            Text = Resources.ResourceManager.GetString(resourceKey, Resources.Culture);
            if (Text == null) {
                throw new Exception("Nonexistant resource string: " + resourceKey);
            }
        }

        public override void Layout() {
            base.Layout();
            TheStringDrawer.WordBreakLength = Width;
        }

        public override void Draw(bool idle) {
            Gm.DrawStringInCurrentBatch(OwnerPlayer, TheStringDrawer, TheFont, AbsoluteX, AbsoluteY, Color.White, Text);
            base.Draw(idle);
        }

    }
}
