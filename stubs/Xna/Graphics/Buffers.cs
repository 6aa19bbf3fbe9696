// Stand-in for XNA 3.1: vertex and index buffers keep the bytes set on them.
using System;
using System.Runtime.InteropServices;

namespace Microsoft.Xna.Framework.Graphics
{
	public enum BufferUsage { None = 0 }

	public enum IndexElementSize { SixteenBits, ThirtyTwoBits }

	/// <summary>Shared byte store of the two buffer kinds.</summary>
	public abstract class BufferBase : GraphicsResource
	{
		internal byte[] Bytes;

		internal BufferBase(GraphicsDevice graphicsDevice, int sizeInBytes)
		{
			GraphicsDevice = graphicsDevice;
			Bytes = new byte[sizeInBytes];
		}

		public int SizeInBytes { get { return Bytes.Length; } }

		public void SetData<T>(T[] data) where T : struct
		{
			byte[] raw = ToBytes(data);
			// Data longer than the buffer grows it here, where XNA throws. Shorter data overwrites
			// only the leading bytes and leaves the rest as they were.
			if (raw.Length > Bytes.Length)
				Array.Resize(ref Bytes, raw.Length);
			Buffer.BlockCopy(raw, 0, Bytes, 0, raw.Length);
		}

		public void GetData<T>(T[] data) where T : struct
		{
			FromBytes(Bytes, data);
		}

		internal static byte[] ToBytes<T>(T[] data) where T : struct
		{
			byte[] raw = new byte[data.Length * Marshal.SizeOf(typeof(T))];
			GCHandle handle = GCHandle.Alloc(data, GCHandleType.Pinned);
			try { Marshal.Copy(handle.AddrOfPinnedObject(), raw, 0, raw.Length); }
			finally { handle.Free(); }
			return raw;
		}

		internal static void FromBytes<T>(byte[] raw, T[] data) where T : struct
		{
			// An array longer than the buffer is filled only as far as the buffer's bytes go, and
			// the rest is left as it was; XNA throws instead.
			int count = Math.Min(raw.Length, data.Length * Marshal.SizeOf(typeof(T)));
			GCHandle handle = GCHandle.Alloc(data, GCHandleType.Pinned);
			try { Marshal.Copy(raw, 0, handle.AddrOfPinnedObject(), count); }
			finally { handle.Free(); }
		}
	}

	public class VertexBuffer : BufferBase
	{
		public VertexBuffer(GraphicsDevice graphicsDevice, int sizeInBytes, BufferUsage usage)
			: base(graphicsDevice, sizeInBytes)
		{
		}
	}

	public class IndexBuffer : BufferBase
	{
		public IndexBuffer(GraphicsDevice graphicsDevice, int sizeInBytes, BufferUsage usage, IndexElementSize elementSize)
			: base(graphicsDevice, sizeInBytes)
		{
		}
	}
}
