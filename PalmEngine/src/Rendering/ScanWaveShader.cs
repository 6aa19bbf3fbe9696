/*
 * Shader variant with an extra Vector2 parameter, MaxClip. Initialise fetches the parameter handle
 * and then runs the base setup, and the setter writes straight to the effect. It reports no
 * instancing support, so Model draws it with one call per instance.
 */
#region Using statements

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using PalmEngine.Rendering;

#endregion

namespace PalmEngine.Rendering
{
    public class ScanWaveShader : Shader
    {
        private EffectParameter maxClip;

        public ScanWaveShader(Effect effect)
            : base(effect)
        {
        }
        public Vector2 MaxClip
        {
            set { maxClip.SetValue(value); }
        }

        protected override void Initialise(Effect effect)
        {
            maxClip = effect.Parameters["MaxClip"];
            
            base.Initialise(effect);
        }
        public override bool SupportsInstancing
        {
            get { return false; }
        }

    }
}
