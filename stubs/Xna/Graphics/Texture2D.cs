// Stand-in for XNA 3.1: textures. A texture holds pixels (a System.Drawing bitmap) once they are
// set or drawn into it; a texture nobody set stays blank and draws nothing.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace Microsoft.Xna.Framework.Graphics
{
	public enum SurfaceFormat { Color = 1, Single = 22 }

	public enum TextureUsage { None = 0 }

	public enum ImageFileFormat { Png = 3 }

	public abstract class Texture : GraphicsResource
	{
	}

	public class Texture2D : Texture
	{
		/// <summary>The pixels, or null while the texture is blank.</summary>
		internal Bitmap Pixels;

		public Texture2D(GraphicsDevice graphicsDevice, int width, int height)
			: this(graphicsDevice, width, height, 1, TextureUsage.None, SurfaceFormat.Color)
		{
		}

		public Texture2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels, TextureUsage usage, SurfaceFormat format)
		{
			GraphicsDevice = graphicsDevice;
			Width = width;
			Height = height;
			Format = format;
		}

		public int Width { get; private set; }
		public int Height { get; private set; }
		public SurfaceFormat Format { get; private set; }

		/// <summary>Takes Color values, or raw bytes in the 3.1 colour layout (B, G, R, A).</summary>
		public void SetData<T>(T[] data) where T : struct
		{
			byte[] bgra;
			if (data is Color[] colors)
			{
				bgra = new byte[colors.Length * 4];
				for (int i = 0; i < colors.Length; i++)
				{
					bgra[i * 4] = colors[i].B;
					bgra[i * 4 + 1] = colors[i].G;
					bgra[i * 4 + 2] = colors[i].R;
					bgra[i * 4 + 3] = colors[i].A;
				}
			}
			else
				bgra = BufferBase.ToBytes(data);

			if (Pixels == null)
				Pixels = new Bitmap(Width, Height, PixelFormat.Format32bppArgb);
			BitmapData locked = Pixels.LockBits(new System.Drawing.Rectangle(0, 0, Width, Height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
			try
			{
				for (int y = 0; y < Height; y++)
				{
					int count = Math.Min(Width * 4, bgra.Length - y * Width * 4);
					if (count <= 0)
						break;
					Marshal.Copy(bgra, y * Width * 4, locked.Scan0 + y * locked.Stride, count);
				}
			}
			finally { Pixels.UnlockBits(locked); }
		}

		/// <summary>Writes the pixels (a blank texture as transparent) to an image file.</summary>
		public void Save(string filename, ImageFileFormat format)
		{
			using (Bitmap image = Pixels != null ? new Bitmap(Pixels) : new Bitmap(Width, Height, PixelFormat.Format32bppArgb))
				image.Save(filename, ImageFormat.Png);
		}

		public override void Dispose()
		{
			if (Pixels != null)
				Pixels.Dispose();
			Pixels = null;
			base.Dispose();
		}
	}
}
