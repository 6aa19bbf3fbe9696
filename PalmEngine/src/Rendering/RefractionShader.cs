/*
 * Wraps the refraction effect, which receives a texture through its Framebuffer parameter, and
 * lets it draw under any technique its effect actually provides.
 */
using Microsoft.Xna.Framework.Graphics;

namespace PalmEngine.Rendering
{
    public class RefractionShader : Shader
    {
        EffectParameter framebuffer;
		
        public RefractionShader(Effect effect)
            : base(effect)
        { }

        public override bool SupportsInstancing
        {
            get { return false; }
        }

        public override bool IsTechniqueValid
        {
            // Valid when the effect has a technique at the index of the current TechniqueIndex and
            // that technique has at least one pass.
            get { return effect.Techniques[(int)Shader.CurrentTechnique] != null &&
                                        effect.Techniques[(int)Shader.CurrentTechnique].Passes.Count > 0; }
        }

        protected override void Initialise(Effect effect)
        {
            base.Initialise(effect);

            framebuffer = effect.Parameters["Framebuffer"];
        }

        public Texture2D Framebuffer { set { framebuffer.SetValue(value); } }
    }
}
