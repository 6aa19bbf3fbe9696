/*
 * Animates a large logo sprite through the states FadeIn, Visible, FadeOut and Hidden. It drops in
 * from above and to the right of the screen with a bounce, rests at the centre, slides out to the
 * left, and then waits off screen. Each Update branch resets its starting values when called with
 * a dt of zero and moves the logo on later calls. Draw renders the texture at position around the
 * offset origin.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Content;
using PalmEngine;

namespace Detour.Screens.Elements
{
	public class DetourLogo : Element
	{

		Texture2D logo;

		Vector2 position;

		Vector2 offset;

		Vector2 target;

		PresentationParameters pp;

        float vy = 0f;

        int lh = 576;
        int lw = 1008;

		
		public DetourLogo(GraphicsDevice device, ContentManager content)
		{
			logo = content.Load<Texture2D>("GUI/detlogo");
			pp = device.PresentationParameters;
            offset = new Vector2(lw / 2, lh / 2 + 45);
            position = new Vector2(pp.BackBufferWidth + lw, -lh);
			
		}

		public override void Draw(SpriteBatch sb)
		{
			sb.Draw(logo, position, null, Color.White, 0, offset, 1, SpriteEffects.None, 0);
			
		}

		protected override void Update(float dt, State state)
		{
			switch (state)
			{
				
				case State.FadeIn:
					if (dt == 0)
					{
						position = new Vector2(pp.BackBufferWidth + lw / 2, -lh);
						target = new Vector2(pp.BackBufferWidth / 2, pp.BackBufferHeight / 2);
						vy = 0;
					}
					// Each tick, X closes dt*2 of the remaining gap, so a dt of 0.016 closes 3.2%.
					// Y gains 0.5 of fall speed per tick, and once it passes the target while
					// falling it rebounds at 30%, so a vy of 10 becomes -3. The state switches as
					// soon as X is within 0.1 of the target, even if Y is still bouncing.
					position.X += (target.X - position.X) * dt * 2;
					vy += 0.5f;
					if (position.Y < target.Y || vy < 0)
						position.Y += vy;
					if (position.Y > target.Y && vy > 0) 
						vy = -vy * 0.3f;

					if (Math.Abs(position.X - target.X) < 0.1f)
						CurrentState = State.Visible;
					break;

				case State.Visible:
					if (dt == 0)
					{
						position.X = target.X;
						if (Math.Abs(position.Y - target.Y) > 6f)
							position.Y = target.Y;
					}
					break;

				case State.FadeOut:
					if (dt == 0)
					{
						position.X = target.X;
						if (Math.Abs(position.Y - target.Y) > 6f)
							position.Y = target.Y;
						vy = 0;
						target = new Vector2(-lw / 2, pp.BackBufferHeight + lh);
					}
					if (position.X < target.X)
						CurrentState = State.Hidden;
					// vy drops by 100*dt each tick and is added to X, so the logo speeds up to the
					// left until it is fully past the left edge.
					vy -= 100 * dt;
					position.X += vy;
					break;



				case State.Hidden:
					if (dt == 0)
						position = new Vector2(pp.BackBufferWidth + lw, -lh);
					break;
			}
		}
	}
}
