/*
 * Drives a sky effect by adding each frame's dt to a running time and writing it to the effect's
 * Time parameter; it does not support instancing.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;

namespace PalmEngine.Rendering
{
	public class SkyShader : Shader
	{
		private EffectParameter time;

		private float currentTime = 0.0f;

		public SkyShader(Effect effect)
			: base(effect)
        {
        }

		public override bool SupportsInstancing
		{
			get { return false; }
		}

		protected override void Initialise(Effect effect)
        {
            time = effect.Parameters["Time"];
            
            base.Initialise(effect);
        }

        protected override void DoUpdate(float dt)
        {
			// The time accumulates across calls, e.g. three updates of 0.016 set Time to 0.048.
			time.SetValue(currentTime += dt);

			base.DoUpdate(dt);
        }
	}
}
