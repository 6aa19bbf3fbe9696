// Stand-in for XNA 3.1: the graphics device. It keeps the state the code sets; its 3D draw calls
// draw nothing. Clears and sprite drawing go into a System.Drawing back buffer (or the render
// target set), and Present shows the back buffer in the game window.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace Microsoft.Xna.Framework.Graphics
{
	public class PresentationParameters
	{
		public int BackBufferWidth { get; set; }
		public int BackBufferHeight { get; set; }
		public MultiSampleType MultiSampleType { get; set; }
		public int MultiSampleQuality { get; set; }
		public bool IsFullScreen { get; set; }
	}

	public class GraphicsDevice : IDisposable
	{
		readonly Control window;
		Bitmap backBuffer;
		RenderTarget2D renderTarget;

		internal GraphicsDevice(PresentationParameters presentationParameters, Control window)
		{
			this.window = window;
			RenderState = new RenderState();
			Textures = new TextureCollection();
			Vertices = new VertexStreamCollection();
			ClipPlanes = new ClipPlaneCollection();
			Reset(presentationParameters);
		}

		public PresentationParameters PresentationParameters { get; private set; }
		public Viewport Viewport { get; set; }
		public RenderState RenderState { get; private set; }
		public TextureCollection Textures { get; private set; }
		public VertexDeclaration VertexDeclaration { get; set; }
		public VertexStreamCollection Vertices { get; private set; }
		public IndexBuffer Indices { get; set; }
		public ClipPlaneCollection ClipPlanes { get; private set; }
		public bool IsDisposed { get; private set; }

		/// <summary>Sizes the back buffer to the parameters and the viewport to the back buffer.</summary>
		public void Reset(PresentationParameters presentationParameters)
		{
			PresentationParameters = presentationParameters;
			int width = Math.Max(1, presentationParameters.BackBufferWidth);
			int height = Math.Max(1, presentationParameters.BackBufferHeight);
			if (backBuffer == null || backBuffer.Width != width || backBuffer.Height != height)
			{
				if (backBuffer != null)
					backBuffer.Dispose();
				backBuffer = new Bitmap(width, height, PixelFormat.Format32bppArgb);
			}
			renderTarget = null;
			Viewport = new Viewport { X = 0, Y = 0, Width = width, Height = height, MinDepth = 0, MaxDepth = 1 };
		}

		/// <summary>Only target 0 is drawn into; the viewport takes the new target's size.</summary>
		public void SetRenderTarget(int renderTargetIndex, RenderTarget2D renderTarget)
		{
			if (renderTargetIndex != 0)
				return;
			this.renderTarget = renderTarget;
			Bitmap target = CurrentTarget;
			Viewport = new Viewport { X = 0, Y = 0, Width = target.Width, Height = target.Height, MinDepth = 0, MaxDepth = 1 };
		}

		/// <summary>The bitmap drawing goes into now: the render target's texture or the back buffer.</summary>
		internal Bitmap CurrentTarget
		{
			get
			{
				if (renderTarget == null)
					return backBuffer;
				Texture2D texture = renderTarget.GetTexture();
				if (texture.Pixels == null)
					texture.Pixels = new Bitmap(texture.Width, texture.Height, PixelFormat.Format32bppArgb);
				return texture.Pixels;
			}
		}

		public void ResolveBackBuffer(ResolveTexture2D resolveTarget)
		{
			if (resolveTarget.Pixels == null)
				resolveTarget.Pixels = new Bitmap(resolveTarget.Width, resolveTarget.Height, PixelFormat.Format32bppArgb);
			using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(resolveTarget.Pixels))
			{
				g.CompositingMode = CompositingMode.SourceCopy;
				g.DrawImage(backBuffer, new System.Drawing.Rectangle(0, 0, resolveTarget.Width, resolveTarget.Height));
			}
		}

		public void Clear(Color color)
		{
			Clear(ClearOptions.Target | ClearOptions.DepthBuffer, color, 1, 0);
		}

		/// <summary>Fills the viewport of the current target when the target is among the options.</summary>
		public void Clear(ClearOptions options, Color color, float depth, int stencil)
		{
			if ((options & ClearOptions.Target) == 0)
				return;
			using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(CurrentTarget))
			using (SolidBrush brush = new SolidBrush(System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B)))
			{
				g.CompositingMode = CompositingMode.SourceCopy;
				Viewport v = Viewport;
				g.FillRectangle(brush, v.X, v.Y, v.Width, v.Height);
			}
		}

		public void DrawPrimitives(PrimitiveType primitiveType, int startVertex, int primitiveCount)
		{
		}

		public void DrawIndexedPrimitives(PrimitiveType primitiveType, int baseVertex, int minVertexIndex, int numVertices, int startIndex, int primitiveCount)
		{
		}

		public void DrawUserPrimitives<T>(PrimitiveType primitiveType, T[] vertexData, int vertexOffset, int primitiveCount) where T : struct
		{
		}

		public void DrawUserIndexedPrimitives<T>(PrimitiveType primitiveType, T[] vertexData, int vertexOffset, int numVertices,
			short[] indexData, int indexOffset, int primitiveCount) where T : struct
		{
		}

		public void DrawUserIndexedPrimitives<T>(PrimitiveType primitiveType, T[] vertexData, int vertexOffset, int numVertices,
			int[] indexData, int indexOffset, int primitiveCount) where T : struct
		{
		}

		/// <summary>Shows the back buffer in the window, stretched to its client area.</summary>
		public void Present()
		{
			if (window == null || window.IsDisposed || !window.Visible)
				return;
			using (System.Drawing.Graphics g = window.CreateGraphics())
				PaintTo(g, window.ClientSize);
		}

		internal void PaintTo(System.Drawing.Graphics g, Size clientSize)
		{
			g.CompositingMode = CompositingMode.SourceCopy;
			if (clientSize.Width == backBuffer.Width && clientSize.Height == backBuffer.Height)
				g.DrawImageUnscaled(backBuffer, 0, 0);
			else
			{
				g.InterpolationMode = InterpolationMode.Bilinear;
				g.DrawImage(backBuffer, new System.Drawing.Rectangle(System.Drawing.Point.Empty, clientSize));
			}
		}

		public void Dispose()
		{
			if (backBuffer != null)
				backBuffer.Dispose();
			backBuffer = null;
			IsDisposed = true;
		}
	}
}
