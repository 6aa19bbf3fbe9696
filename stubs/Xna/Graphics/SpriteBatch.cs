// Stand-in for XNA 3.1: the sprite batch. Between Begin and End it collects sprites and text;
// End draws them with System.Drawing into the device's current target (the back buffer or the
// render target set), within the viewport. Text is drawn with the SpriteFont's System.Drawing
// font; a texture draws its pixels tinted by the colour; a blank texture draws nothing.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Runtime.InteropServices;
using System.Text;

namespace Microsoft.Xna.Framework.Graphics
{
	public enum SpriteBlendMode { None, AlphaBlend, Additive }

	public enum SpriteSortMode { Deferred, Immediate }

	public enum SaveStateMode { None }

	[Flags]
	public enum SpriteEffects { None = 0, FlipHorizontally = 1, FlipVertically = 2 }

	public class SpriteBatch : GraphicsResource
	{
		readonly List<Action<System.Drawing.Graphics>> queued = new List<Action<System.Drawing.Graphics>>();
		SpriteBlendMode blendMode;
		System.Drawing.Drawing2D.Matrix transform;

		public SpriteBatch(GraphicsDevice graphicsDevice)
		{
			GraphicsDevice = graphicsDevice;
		}

		public void Begin()
		{
			Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None, Matrix.Identity);
		}

		public void Begin(SpriteBlendMode blendMode)
		{
			Begin(blendMode, SpriteSortMode.Deferred, SaveStateMode.None, Matrix.Identity);
		}

		public void Begin(SpriteBlendMode blendMode, SpriteSortMode sortMode, SaveStateMode stateMode)
		{
			Begin(blendMode, sortMode, stateMode, Matrix.Identity);
		}

		/// <summary>The matrix's 2D part (scale, rotation, translation) applies to every sprite.</summary>
		public void Begin(SpriteBlendMode blendMode, SpriteSortMode sortMode, SaveStateMode stateMode, Matrix transformMatrix)
		{
			// The sort and save-state modes are ignored, so Immediate also waits for End. A second
			// Begin silently drops what was queued, where XNA throws when Begin is called again
			// before End.
			this.blendMode = blendMode;
			transform = new System.Drawing.Drawing2D.Matrix(transformMatrix.M11, transformMatrix.M12,
				transformMatrix.M21, transformMatrix.M22, transformMatrix.M41, transformMatrix.M42);
			queued.Clear();
		}

		public void Draw(Texture2D texture, Vector2 position, Color color)
		{
			Draw(texture, position, null, color, 0, Vector2.Zero, Vector2.One, SpriteEffects.None, 0);
		}

		public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color, float rotation,
			Vector2 origin, float scale, SpriteEffects effects, float layerDepth)
		{
			Draw(texture, position, sourceRectangle, color, rotation, origin, new Vector2(scale, scale), effects, layerDepth);
		}

		public void Draw(Texture2D texture, Rectangle destinationRectangle, Color color)
		{
			Draw(texture, destinationRectangle, null, color, 0, Vector2.Zero, SpriteEffects.None, 0);
		}

		/// <summary>The source is stretched over the destination; the origin is in source pixels.</summary>
		public void Draw(Texture2D texture, Rectangle destinationRectangle, Rectangle? sourceRectangle, Color color,
			float rotation, Vector2 origin, SpriteEffects effects, float layerDepth)
		{
			Rectangle source = sourceRectangle ?? new Rectangle(0, 0, texture.Width, texture.Height);
			Vector2 scale = new Vector2(source.Width == 0 ? 0 : (float)destinationRectangle.Width / source.Width,
				source.Height == 0 ? 0 : (float)destinationRectangle.Height / source.Height);
			Draw(texture, new Vector2(destinationRectangle.X, destinationRectangle.Y), source, color, rotation, origin, scale, effects, layerDepth);
		}

		public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color, float rotation,
			Vector2 origin, Vector2 scale, SpriteEffects effects, float layerDepth)
		{
			Bitmap pixels = texture.Pixels;
			if (pixels == null)
				return;
			Rectangle source = sourceRectangle ?? new Rectangle(0, 0, texture.Width, texture.Height);
			System.Drawing.Drawing2D.Matrix place = Place(position, rotation, origin, scale);
			float left = 0, right = source.Width, top = 0, bottom = source.Height;
			if ((effects & SpriteEffects.FlipHorizontally) != 0)
			{
				left = source.Width;
				right = 0;
			}
			if ((effects & SpriteEffects.FlipVertically) != 0)
			{
				top = source.Height;
				bottom = 0;
			}
			PointF[] corners = { new PointF(left, top), new PointF(right, top), new PointF(left, bottom) };
			place.TransformPoints(corners);
			RectangleF from = new RectangleF(source.X, source.Y, source.Width, source.Height);
			SpriteBlendMode mode = blendMode;
			queued.Add(g =>
			{
				// White leaves the pixels as they are, so the slow colour matrix is skipped.
				if (color.R == 255 && color.G == 255 && color.B == 255 && (color.A == 255 || mode == SpriteBlendMode.None))
					g.DrawImage(pixels, corners, from, GraphicsUnit.Pixel);
				else
					using (ImageAttributes tint = Tint(color, mode))
						g.DrawImage(pixels, corners, from, GraphicsUnit.Pixel, tint);
			});
		}

		public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color)
		{
			DrawString(spriteFont, text, position, color, 0, Vector2.Zero, Vector2.One, SpriteEffects.None, 0);
		}

		public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color, float rotation,
			Vector2 origin, float scale, SpriteEffects effects, float layerDepth)
		{
			DrawString(spriteFont, text, position, color, rotation, origin, new Vector2(scale, scale), effects, layerDepth);
		}

		public void DrawString(SpriteFont spriteFont, StringBuilder text, Vector2 position, Color color, float rotation,
			Vector2 origin, float scale, SpriteEffects effects, float layerDepth)
		{
			DrawString(spriteFont, text.ToString(), position, color, rotation, origin, new Vector2(scale, scale), effects, layerDepth);
		}

		public void DrawString(SpriteFont spriteFont, StringBuilder text, Vector2 position, Color color, float rotation,
			Vector2 origin, Vector2 scale, SpriteEffects effects, float layerDepth)
		{
			DrawString(spriteFont, text.ToString(), position, color, rotation, origin, scale, effects, layerDepth);
		}

		/// <summary>Each line starts LineSpacing below the last; flips mirror the text within its measured box.</summary>
		public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color, float rotation,
			Vector2 origin, Vector2 scale, SpriteEffects effects, float layerDepth)
		{
			System.Drawing.Drawing2D.Matrix place = Place(position, rotation, origin, scale);
			Vector2 size = spriteFont.MeasureString(text);
			if ((effects & SpriteEffects.FlipHorizontally) != 0)
				place.Multiply(new System.Drawing.Drawing2D.Matrix(-1, 0, 0, 1, size.X, 0));
			if ((effects & SpriteEffects.FlipVertically) != 0)
				place.Multiply(new System.Drawing.Drawing2D.Matrix(1, 0, 0, -1, 0, size.Y));
			// Every character is drawn with the System.Drawing font. XNA throws for a character
			// the sprite font lacks unless DefaultCharacter is set.
			string[] lines = text.Split('\n');
			queued.Add(g =>
			{
				using (System.Drawing.Drawing2D.Matrix saved = g.Transform)
				using (SolidBrush brush = new SolidBrush(System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B)))
				{
					System.Drawing.Drawing2D.Matrix m = saved.Clone();
					m.Multiply(place);
					g.Transform = m;
					for (int i = 0; i < lines.Length; i++)
						g.DrawString(lines[i].TrimEnd('\r'), spriteFont.Font, brush, new PointF(0, i * spriteFont.LineSpacing), SpriteFont.Format);
					g.Transform = saved;
				}
			});
		}

		/// <summary>Draws what was collected into the device's current target; additive sprites go into a clear
		/// layer that is then added onto the target.</summary>
		public void End()
		{
			Viewport viewport = GraphicsDevice.Viewport;
			Bitmap target = GraphicsDevice.CurrentTarget;
			// Overlapping additive sprites are first laid over each other with alpha within this
			// layer, and only the finished layer is added. In XNA each sprite adds onto whatever
			// lies below it, earlier sprites of the same batch included.
			Bitmap layer = blendMode == SpriteBlendMode.Additive ? new Bitmap(target.Width, target.Height, PixelFormat.Format32bppArgb) : target;
			using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(layer))
			{
				g.SetClip(new System.Drawing.Rectangle(viewport.X, viewport.Y, viewport.Width, viewport.Height));
				g.TranslateTransform(viewport.X, viewport.Y);
				g.MultiplyTransform(transform);
				g.CompositingMode = blendMode == SpriteBlendMode.None ? CompositingMode.SourceCopy : CompositingMode.SourceOver;
				g.InterpolationMode = InterpolationMode.Bilinear;
				g.PixelOffsetMode = PixelOffsetMode.Half;
				g.TextRenderingHint = TextRenderingHint.AntiAlias;
				foreach (Action<System.Drawing.Graphics> draw in queued)
					draw(g);
			}
			if (layer != target)
			{
				AddOnto(target, layer);
				layer.Dispose();
			}
			queued.Clear();
		}

		/// <summary>3.1's additive blend (source alpha, one): the target gains the layer's channels times its alpha.</summary>
		static void AddOnto(Bitmap target, Bitmap layer)
		{
			System.Drawing.Rectangle all = new System.Drawing.Rectangle(0, 0, target.Width, target.Height);
			BitmapData to = target.LockBits(all, ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
			BitmapData from = layer.LockBits(all, ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
			try
			{
				byte[] sum = new byte[to.Stride * to.Height], add = new byte[from.Stride * from.Height];
				Marshal.Copy(to.Scan0, sum, 0, sum.Length);
				Marshal.Copy(from.Scan0, add, 0, add.Length);
				for (int i = 0; i < sum.Length; i += 4)
					for (int c = 0; c < 4; c++)
						sum[i + c] = (byte)Math.Min(255, sum[i + c] + add[i + c] * add[i + 3] / 255);
				Marshal.Copy(sum, 0, to.Scan0, sum.Length);
			}
			finally
			{
				target.UnlockBits(to);
				layer.UnlockBits(from);
			}
		}

		/// <summary>Sprite space to batch space: origin to (0,0), then scale, rotate and move to the position.</summary>
		static System.Drawing.Drawing2D.Matrix Place(Vector2 position, float rotation, Vector2 origin, Vector2 scale)
		{
			System.Drawing.Drawing2D.Matrix m = new System.Drawing.Drawing2D.Matrix();
			m.Translate(position.X, position.Y);
			m.Rotate((float)(rotation * 180 / Math.PI));
			m.Scale(scale.X, scale.Y);
			m.Translate(-origin.X, -origin.Y);
			return m;
		}

		/// <summary>Multiplies the pixels by the colour; without blending the colour's alpha is not used.</summary>
		static ImageAttributes Tint(Color color, SpriteBlendMode mode)
		{
			ColorMatrix matrix = new ColorMatrix();
			matrix.Matrix00 = color.R / 255f;
			matrix.Matrix11 = color.G / 255f;
			matrix.Matrix22 = color.B / 255f;
			if (mode != SpriteBlendMode.None)
				matrix.Matrix33 = color.A / 255f;
			ImageAttributes attributes = new ImageAttributes();
			attributes.SetColorMatrix(matrix);
			return attributes;
		}
	}
}
