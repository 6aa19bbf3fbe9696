/*
 * Blurs the back buffer that has already been drawn while the element is visible. It ends and
 * restarts the caller's SpriteBatch around the blur so that batched sprites are flushed first, and
 * fade states switch at once.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using PalmEngine.Rendering;

namespace Detour.Screens.Elements
{
	public class GaussianBlurElement : Element
	{
		public GaussianBlurElement() : base ()
		{
		}

		public override void Draw(SpriteBatch sb)
		{
			if (CurrentState == State.Visible)
			{
				sb.End();
				GaussianBlurShader.BlurBackbuffer(sb.GraphicsDevice, 0.3f);
				sb.Begin();
			}
		}

		protected override void Update(float dt, Element.State state)
		{
			switch (state)
			{
				case State.FadeIn:
					CurrentState = State.Visible;
					break;

				case State.FadeOut:
					CurrentState = State.Hidden;
					break;
			}
		}
	}
}
