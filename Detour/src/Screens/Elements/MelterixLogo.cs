/*
 * Draws the opening logo as two stacked textures passed through a shader whose fade parameter sets
 * their visibility. The plain logo fades in first, and then a blueprint version cross-fades over
 * it. Update advances the fade values according to the current state and feeds a growing time
 * value to the shader, and Draw renders both layers from those values.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Detour.Screens.Elements
{
    public class MelterixLogo : Element
    {
        private Texture2D logo;
        private Texture2D blueprintLogo;
        private Vector2 position;
        private Vector2 offset;
        public float fadeAmount = 0;
        public float blueprintFade = 0;
        public float time = 0;

        private Effect effects;
        private EffectParameter fadeAmountP;
        private EffectParameter timeP;

        public MelterixLogo(GraphicsDevice device, ContentManager content)
        {
            logo = content.Load<Texture2D>("GUI/melterixlogo");
            blueprintLogo = content.Load<Texture2D>("GUI/melterixlogo_blueprint");

            effects = content.Load<Effect>("Effects/menuEffects");
            fadeAmountP = effects.Parameters["fadeAmount"];
            timeP = effects.Parameters["time"];
            // The noise texture is bound once; only the fade and time parameters change per frame.
            effects.Parameters["BumpMap"].SetValue(content.Load<Texture2D>("Effects/windnoise"));

            PresentationParameters p = device.PresentationParameters;
            position = new Vector2(p.BackBufferWidth / 2, p.BackBufferHeight / 2);
            // Placing the origin at the texture's centre and the position at the back buffer's
            // centre keeps the logo centred on screen.
            offset = new Vector2(logo.Width / 2, logo.Height / 2);
        }

        public override void Draw(SpriteBatch sb)
        {
            if (fadeAmount <= 0) { return; }

            // Ends the caller's batch so that each layer is drawn in its own batch inside the
            // effect pass. The batch is restarted with default settings at the end, so the caller
            // can keep drawing.
            sb.End();
            // The plain layer's weight falls as the blueprint layer rises. At fadeAmount 1.3 and
            // blueprintFade 0.5, the weights are 0.8 and 0.65.
            fadeAmountP.SetValue(fadeAmount - blueprintFade);
            sb.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None);
            effects.Begin();
            effects.Techniques[0].Passes[0].Begin();
            sb.Draw(logo, position, null, Color.White, 0, offset, 1, SpriteEffects.None, 0);
            sb.End();
            effects.Techniques[0].Passes[0].End();
            effects.End();

            fadeAmountP.SetValue(blueprintFade*fadeAmount);
            sb.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None);
            effects.Begin();
            effects.Techniques[0].Passes[0].Begin();
            sb.Draw(blueprintLogo, position, null, Color.White, 0, offset, 1, SpriteEffects.None, 0);
            sb.End();
            effects.Techniques[0].Passes[0].End();
            effects.End();
            sb.Begin();
        }

        protected override void Update(float dt, State state)
        {
            switch (state)
            {
                case State.FadeIn:
                    // Fade-in runs in two phases. First fadeAmount climbs at 0.33 per second to
                    // 1.3, which takes about four seconds. Then blueprintFade climbs at 0.5 per
                    // second to 1, which takes two seconds, before the state switches to Visible.
                    if (fadeAmount < 1.3f)
                    {
                        fadeAmount += dt * .33f; 
                    }
                    else if (blueprintFade < 1)
                    {
                        blueprintFade += dt*0.5f;
                    }
                    else
                    {
                        CurrentState = State.Visible;
                    }
                    break;
                case State.FadeOut:
                    if (fadeAmount > 0)
                    {
                        // Only fadeAmount falls here, so the blueprint layer, weighted by
                        // blueprintFade times fadeAmount, dims along with it.
                        fadeAmount -= dt * .5f;
                    }
                    else
                    {
                        CurrentState = State.Hidden;
                    }
                    break;
                case State.Hidden:
                    fadeAmount = 0;
                    break;
                case State.Visible:
                    // Visible pins both values to 1, so the plain layer's weight becomes 0 and
                    // only the blueprint layer shows.
                    fadeAmount = 1;
                    blueprintFade = 1;
                    break;
                default:
                    break;
            }

            // Time keeps accumulating in every state and is passed to the shader's time parameter.
            timeP.SetValue(time += dt);
        }
    }
}
