// Stand-in for XNA 3.1: base of every resource made on a graphics device.
using System;

namespace Microsoft.Xna.Framework.Graphics
{
	public abstract class GraphicsResource : IDisposable
	{
		public GraphicsDevice GraphicsDevice { get; internal set; }
		public string Name { get; set; }
		public bool IsDisposed { get; private set; }

		public virtual void Dispose()
		{
			IsDisposed = true;
		}
	}
}
