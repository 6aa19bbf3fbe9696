// Stand-in for XNA 3.1: render targets and resolve textures. Sprite drawing and clears while a
// target is set land in its texture's pixels.
namespace Microsoft.Xna.Framework.Graphics
{
	public enum RenderTargetUsage { DiscardContents }

	public class RenderTarget2D : GraphicsResource
	{
		readonly Texture2D texture;

		public RenderTarget2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels, SurfaceFormat format,
			MultiSampleType multiSampleType, int multiSampleQuality)
			: this(graphicsDevice, width, height, numberLevels, format, multiSampleType, multiSampleQuality, RenderTargetUsage.DiscardContents)
		{
		}

		public RenderTarget2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels, SurfaceFormat format,
			MultiSampleType multiSampleType, int multiSampleQuality, RenderTargetUsage usage)
		{
			GraphicsDevice = graphicsDevice;
			// The multisample type, quality and usage are ignored, and the target is a plain
			// texture. XNA creates the surface with those settings.
			texture = new Texture2D(graphicsDevice, width, height, numberLevels, TextureUsage.None, format);
		}

		public int Width { get { return texture.Width; } }
		public int Height { get { return texture.Height; } }
		public SurfaceFormat Format { get { return texture.Format; } }

		public Texture2D GetTexture()
		{
			return texture;
		}

		public override void Dispose()
		{
			texture.Dispose();
			base.Dispose();
		}
	}

	public class ResolveTexture2D : Texture2D
	{
		public ResolveTexture2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels, SurfaceFormat format)
			: base(graphicsDevice, width, height, numberLevels, TextureUsage.None, format)
		{
		}
	}
}
