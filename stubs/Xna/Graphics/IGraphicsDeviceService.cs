// Stand-in for XNA 3.1: the service through which content finds the graphics device.
namespace Microsoft.Xna.Framework.Graphics
{
	public interface IGraphicsDeviceService
	{
		GraphicsDevice GraphicsDevice { get; }
	}
}
