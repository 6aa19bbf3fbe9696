// Stand-in for XNA 3.1: render states, clip planes and the enums they take. The device keeps
// what is set; no 3D drawing reads them.
namespace Microsoft.Xna.Framework.Graphics
{
	public enum CullMode { None = 1, CullClockwiseFace = 2, CullCounterClockwiseFace = 3 }

	public enum Blend { Zero = 1, One = 2, SourceColor = 3, InverseSourceColor = 4, SourceAlpha = 5, InverseSourceAlpha = 6 }

	public enum PrimitiveType { LineStrip = 3, TriangleList = 4, TriangleStrip = 5, TriangleFan = 6 }

	public enum ClearOptions { Target = 1, DepthBuffer = 2 }

	/// <summary>
	/// Sprite batches here never read or change these values. XNA's SpriteBatch.Begin sets cull
	/// mode, depth and blend states for its sprites, so after a batch these can hold other values
	/// than they would under XNA.
	/// </summary>
	public class RenderState
	{
		internal RenderState()
		{
			CullMode = CullMode.CullCounterClockwiseFace;
			DepthBufferEnable = true;
			DepthBufferWriteEnable = true;
			SourceBlend = Blend.One;
			DestinationBlend = Blend.Zero;
		}

		public bool AlphaTestEnable { get; set; }
		public CullMode CullMode { get; set; }
		public bool DepthBufferEnable { get; set; }
		public bool DepthBufferWriteEnable { get; set; }
		public Blend SourceBlend { get; set; }
		public Blend DestinationBlend { get; set; }
		public bool MultiSampleAntiAlias { get; set; }
	}

	public class ClipPlane
	{
		internal ClipPlane()
		{
		}

		public Plane Plane { get; set; }
		public bool IsEnabled { get; set; }
	}

	public class ClipPlaneCollection
	{
		readonly ClipPlane[] planes = new ClipPlane[6];

		internal ClipPlaneCollection()
		{
			for (int i = 0; i < planes.Length; i++)
				planes[i] = new ClipPlane();
		}

		public ClipPlane this[int index] { get { return planes[index]; } }

		public void DisableAll()
		{
			foreach (ClipPlane plane in planes)
				plane.IsEnabled = false;
		}
	}

	public class TextureCollection
	{
		readonly Texture[] textures = new Texture[16];

		internal TextureCollection()
		{
		}

		public Texture this[int index]
		{
			get { return textures[index]; }
			set { textures[index] = value; }
		}
	}

	/// <summary>A vertex stream: the buffer, offset and stride last set on it.</summary>
	public class VertexStream
	{
		internal VertexStream()
		{
		}

		public VertexBuffer VertexBuffer { get; private set; }
		public int OffsetInBytes { get; private set; }
		public int VertexStride { get; private set; }

		public void SetSource(VertexBuffer vertexBuffer, int offsetInBytes, int vertexStride)
		{
			VertexBuffer = vertexBuffer;
			OffsetInBytes = offsetInBytes;
			VertexStride = vertexStride;
		}
	}

	public class VertexStreamCollection
	{
		readonly VertexStream[] streams = new VertexStream[16];

		internal VertexStreamCollection()
		{
			for (int i = 0; i < streams.Length; i++)
				streams[i] = new VertexStream();
		}

		public VertexStream this[int index] { get { return streams[index]; } }
	}
}
