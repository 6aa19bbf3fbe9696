/*
 * Shows one texture stretched over the component's rectangle, loaded by content name or passed in
 * directly. When the constructor got a nonzero width, setDimensions applies the forced size;
 * otherwise it takes the texture's size. A null name or texture clears the texture and returns
 * before any sizing, so Width and Height keep their old values. Draw then skips the texture and
 * draws only the base.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Detour.ScreenComponents {
    public class TextureComponent : ScreenComponent {
        public Texture2D TheTexture;
        public Color TheColor = Color.White;
        public bool ForceSize = false;
        public int ForcedWidth = 0;
        public int ForcedHeight = 0;

        public TextureComponent(ScreenComponent parent, string resourceName, int width, int height)
            : base(parent) {
            // Only width decides forcing: width 0 with height 30 still sizes to the texture.
            ForceSize = (width != 0);
            ForcedWidth = width;
            ForcedHeight = height;
            // Runs after the forced-size fields are set, because sizing reads them.
            SetTexture(resourceName, true);
        }

        public void SetTexture(string resourceName, bool setDimensions) {
            if (resourceName == null) {
                TheTexture = null;
                return;
            }
        
            TheTexture = Gm.Content.Load<Texture2D>(resourceName);
            TheTexture.Name = resourceName;
            if (setDimensions) {
                if (ForceSize) {
                    Width = ForcedWidth;
                    Height = ForcedHeight;
                }
                else {
                    Width = TheTexture.Width;
                    Height = TheTexture.Height;
                }
            }
        }

        /// <summary>
        /// Same sizing rules as the name overload, but the texture's Name is left as it is.
        /// </summary>
        public void SetTexture(Texture2D t, bool setDimensions) {
            if (t == null) {
                TheTexture = null;
                return;
            }
            TheTexture = t;
            if (setDimensions) {
                if (ForceSize) {
                    Width = ForcedWidth;
                    Height = ForcedHeight;
                }
                else {
                    Width = TheTexture.Width;
                    Height = TheTexture.Height;
                }
            }
        }

        public override void Draw(bool idle) {
            if (TheTexture != null) {
                // The source rectangle covers the whole texture, so it is stretched over the
                // component's rectangle.
                Sd.Draw(Dc, TheTexture, AbsoluteRect, new Rectangle(0, 0, TheTexture.Width, TheTexture.Height), TheColor);
                FlushGraphics();
            }
            base.Draw(idle);
        }

        public override void Layout() {
            base.Layout();
        }
    }


}
