using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace PalmEngine
{
	/// <summary>
	/// Een 2D-sprite met meerdere frames
	/// </summary>
	public class PackedSprite
	{
		/// <summary>
		/// Een Texture2D met de verschillende frames naast elkaar
		/// </summary>
		public readonly Texture2D Texture;

		/// <summary>
		/// De grootte van een enkele frame
		/// </summary>
		public readonly Point Size;

		/// <summary>
		/// Size is one frame; the texture holds the frames side by side.
		/// </summary>
		internal PackedSprite(Texture2D texture, Point size)
		{
			Texture = texture;
			Size = size;
		}

		/// <summary>
		/// Teken de sprite op het scherm via een SpriteBatch
		/// </summary>
		public void Draw(SpriteBatch sb, Vector2 position, int frame, Color color, float rotation, Vector2 origin, float scale, SpriteEffects spriteEffects, float layerDepth)
		{
			// Frame n starts at x = n * width; with a 32-pixel width, frame 3 uses x = 96. The
			// frame number is not checked against the texture width.
			sb.Draw(Texture, position, new Rectangle(frame * Size.X, 0, Size.X, Size.Y), color, rotation, origin, scale, spriteEffects, layerDepth);
		}
	}

	/// <summary>
	/// Dit is een ContentTypeReader voor volwaardig gebruik door de XNA Content Pipeline
	/// </summary>
	public class PackedSpriteReader : ContentTypeReader<PackedSprite>
	{
		protected override PackedSprite Read(ContentReader input, PackedSprite existingInstance)
		{
			// The reader takes the texture first, then width, then height, and the writer has to
			// store them in that order.
			return new PackedSprite(input.ReadObject<Texture2D>(), new Point(input.ReadInt32(), input.ReadInt32()));
		}
	}
}
