// Stand-in for XNA 3.1: packet reader and writer, plain binary readers and writers over memory.
using System.IO;

namespace Microsoft.Xna.Framework.Net
{
	public class PacketReader : BinaryReader
	{
		public PacketReader()
			: this(0)
		{
		}

		public PacketReader(int capacity)
			: base(new MemoryStream(capacity))
		{
		}

		public int Length { get { return (int)BaseStream.Length; } }
		public int Position { get { return (int)BaseStream.Position; } }
	}

	public class PacketWriter : BinaryWriter
	{
		public PacketWriter()
			: base(new MemoryStream())
		{
		}

		public int Length { get { return (int)BaseStream.Length; } }

		public int Position
		{
			get { return (int)BaseStream.Position; }
			set { BaseStream.Position = value; }
		}
	}
}
