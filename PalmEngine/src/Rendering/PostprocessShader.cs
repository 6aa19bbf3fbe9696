/*
 * Wraps the post-processing effect and exposes a bloom blur amount and a radial blur. Each setter
 * writes its effect parameter at once, and the bloom amount and the radial-blur on/off state are
 * also kept on the CPU so callers can read them back.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using PalmEngine.Particles;

namespace PalmEngine.Rendering
{
    public class PostprocessShader : Shader
    {
        EffectParameter blurAmount, blurCentre;
        EffectParameter bloomBlurAmountP;
        float bloomBlurAmount;

        public PostprocessShader(Effect effect) : base(effect) { }

        public override bool SupportsInstancing
        {
            get { return false; }
        }

        protected override void Initialise(Effect effect)
        {
            base.Initialise(effect);

            blurAmount = effect.Parameters["BlurAmount"];
            blurCentre = effect.Parameters["BlurCentre"];

            bloomBlurAmountP = effect.Parameters["BloomBlurAmount"];
        }

        /// <summary>
        /// The field keeps a readable copy of the value last written to BloomBlurAmount.
        /// </summary>
        public float BloomBlurAmount { get { return bloomBlurAmount; }
            set {
                bloomBlurAmount = value;
                bloomBlurAmountP.SetValue(value);
            }
        }

        public bool RadialBlur { get; private set; }
        /// <summary>
        /// X and Y give the blur centre and Z the strength. For example, (0.5, 0.5, 1) sets
        /// BlurCentre to (0.5, 0.5), BlurAmount to 0.3 and RadialBlur to true; a Z of zero or less
        /// clears RadialBlur but still writes both parameters.
        /// </summary>
        public Vector3 RadialBlurEffect { set {
            RadialBlur = value.Z > 0;

            blurAmount.SetValue(value.Z * 0.3f);
            blurCentre.SetValue(new Vector2(value.X, value.Y));
        } }
    }
}
