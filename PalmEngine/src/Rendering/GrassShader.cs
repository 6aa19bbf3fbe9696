/*
 * Wraps the grass effect by binding its GrassSize and WindTime parameters. Each update adds the
 * elapsed time to WindTime so the effect can animate wind, and the grass draws only in the
 * transparent technique while visible.
 */
using Microsoft.Xna.Framework.Graphics;

namespace PalmEngine.Rendering
{
    public class GrassShader : LightingShader
    {
        EffectParameter windTime;
        EffectParameter grassSize;

        float windTimeVal;

        public bool IsBlueprint = false;
        public bool IsVisible = true;

        public GrassShader(Effect effect) : base(effect) { }

        public override bool SupportsInstancing
        {
            get { return false; }
        }

        public float Size { set { grassSize.SetValue(value); } }

        public override bool IsTechniqueValid
        {
            // Grass renders only in the Transparents technique, and is skipped when hidden or when
            // the inherited DrawBlueprint flag is set.
            get { return Shader.CurrentTechnique == TechniqueIndex.Transparents && IsVisible && !DrawBlueprint; }
        }

        protected override void Initialise(Effect effect)
        {
            base.Initialise(effect);

            grassSize = effect.Parameters["GrassSize"];
            windTime = effect.Parameters["WindTime"];
        }

        protected override void DoUpdate(float dt)
        {
            // The total is never reset, so WindTime keeps growing for as long as the shader lives.
            windTimeVal += dt;
            windTime.SetValue(windTimeVal);
        }
    }
}
