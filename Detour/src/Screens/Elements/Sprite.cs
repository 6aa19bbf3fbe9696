using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Detour.Screens.Elements
{
    /// <summary>
    /// A screen's background, menu panel or title texture, drawn centred on its position. Fading
    /// in, it comes from off screen (or grows, or simply appears) to rest at its anchor and turns
    /// Visible; fading out, it leaves the same way and turns Hidden. The screen is usable only
    /// while its menu panel is Visible.
    /// </summary>
    public class Sprite : Element
    {
        /// <summary>
        /// Slide moves up or down (down when MoveFromRight is set), Sideslip moves sideways (from
        /// the right when MoveFromRight is set), FadedZoom grows and fades, Appear fades in place.
        /// </summary>
        public enum Animation { Slide, Sideslip, FadedZoom, Appear }

        public Texture2D Texture;
        public Animation SpriteAnimation = Animation.Slide;
        public bool MoveFromRight = true;

        /// <summary>
        /// Where the sprite rests while Visible.
        /// </summary>
        public Vector2 Anchor;

        private Vector2 position;
        private Vector2 target;
        private float alpha = 1f;
        private float scale = 1f;

        public Sprite(Texture2D texture, Vector2 anchor)
        {
            Texture = texture;
            Anchor = position = target = anchor;
        }

        /// <summary>
        /// The drawn position. Setting it also moves the anchor, so the sprite stays there.
        /// </summary>
        public Vector2 Position
        {
            get { return position; }
            set { position = Anchor = value; }
        }

        /// <summary>
        /// Moves the sprite, its anchor and the point it is heading for at once.
        /// </summary>
        public Vector2 PositionAndTarget
        {
            set { position = target = Anchor = value; }
        }

        private Vector2 OffScreenPoint()
        {
            if (SpriteAnimation == Animation.Sideslip)
                return new Vector2(Anchor.X + (MoveFromRight ? 1 : -1) * DetourBase.ScreenWidth, Anchor.Y);
            if (SpriteAnimation == Animation.Slide)
                return new Vector2(Anchor.X, Anchor.Y + (MoveFromRight ? -1 : 1) * DetourBase.ScreenHeight);
            return Anchor;
        }

        public override void Draw(SpriteBatch sb)
        {
            if (CurrentState == State.Hidden || Texture == null)
                return;
            sb.Draw(Texture, position, null, new Color(1f, 1f, 1f, alpha), 0,
                new Vector2(Texture.Width / 2, Texture.Height / 2), scale, SpriteEffects.None, 0);
        }

        protected override void Update(float dt, State state)
        {
            switch (state)
            {
                case State.FadeIn:
                    if (dt == 0)
                    {
                        position = OffScreenPoint();
                        target = Anchor;
                        alpha = (SpriteAnimation == Animation.Slide || SpriteAnimation == Animation.Sideslip) ? 1f : 0f;
                        scale = SpriteAnimation == Animation.FadedZoom ? 0.5f : 1f;
                    }
                    Seek(1f, 1f);
                    if (Vector2.Distance(position, target) < 1f && alpha > 0.99f)
                        CurrentState = State.Visible;
                    break;

                case State.Visible:
                    if (dt == 0)
                    {
                        position = target = Anchor;
                        alpha = scale = 1f;
                    }
                    break;

                case State.FadeOut:
                    if (dt == 0)
                        target = OffScreenPoint();
                    Seek(SpriteAnimation == Animation.Slide || SpriteAnimation == Animation.Sideslip ? 1f : 0f,
                        SpriteAnimation == Animation.FadedZoom ? 1.5f : 1f);
                    if (Vector2.Distance(position, target) < 1f && (alpha < 0.01f || alpha > 0.99f))
                        CurrentState = State.Hidden;
                    break;

                case State.Hidden:
                    break;
            }
        }

        /// <summary>
        /// Each frame closes PositionSeekMultiplier of the remaining gap in position, alpha and
        /// scale, so the motion slows as it arrives.
        /// </summary>
        private void Seek(float targetAlpha, float targetScale)
        {
            position += (target - position) * PositionSeekMultiplier;
            alpha += (targetAlpha - alpha) * PositionSeekMultiplier;
            scale += (targetScale - scale) * PositionSeekMultiplier;
        }
    }
}
