// Stand-in for XNA 3.1: vertex layouts (declaration, elements, the stock vertex structs).
using System.Runtime.InteropServices;

namespace Microsoft.Xna.Framework.Graphics
{
	/// <summary>
	/// Only four formats, numbered 0 to 3, so Color is 3 here, while XNA 3.1 numbers them as the
	/// Direct3D declaration types do, with Vector4 at 3 and Color at 4.
	/// </summary>
	public enum VertexElementFormat { Single, Vector2, Vector3, Color }

	public enum VertexElementMethod { Default }

	/// <summary>
	/// Only four usages, numbered 0 to 3; in XNA 3.1 Normal is 3, TextureCoordinate is 5 and Color
	/// is 10.
	/// </summary>
	public enum VertexElementUsage { Position, Normal, TextureCoordinate, Color }

	public struct VertexElement
	{
		public VertexElement(short stream, short offset, VertexElementFormat elementFormat,
			VertexElementMethod elementMethod, VertexElementUsage elementUsage, byte usageIndex)
		{
			Stream = stream;
			Offset = offset;
			VertexElementFormat = elementFormat;
			VertexElementMethod = elementMethod;
			VertexElementUsage = elementUsage;
			UsageIndex = usageIndex;
		}

		public short Stream { get; set; }
		public short Offset { get; set; }
		public VertexElementFormat VertexElementFormat { get; set; }
		public VertexElementMethod VertexElementMethod { get; set; }
		public VertexElementUsage VertexElementUsage { get; set; }
		public byte UsageIndex { get; set; }
	}

	public class VertexDeclaration : GraphicsResource
	{
		readonly VertexElement[] elements;

		public VertexDeclaration(GraphicsDevice graphicsDevice, VertexElement[] elements)
		{
			GraphicsDevice = graphicsDevice;
			this.elements = (VertexElement[])elements.Clone();
		}

		public VertexElement[] GetVertexElements()
		{
			return (VertexElement[])elements.Clone();
		}
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct VertexPositionColor
	{
		public Vector3 Position;
		public Color Color;

		public VertexPositionColor(Vector3 position, Color color)
		{
			Position = position;
			Color = color;
		}

		public static readonly VertexElement[] VertexElements =
		{
			new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
			new VertexElement(0, 12, VertexElementFormat.Color, VertexElementMethod.Default, VertexElementUsage.Color, 0)
		};

		public const int SizeInBytes = 16;
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct VertexPositionTexture
	{
		public Vector3 Position;
		public Vector2 TextureCoordinate;

		public VertexPositionTexture(Vector3 position, Vector2 textureCoordinate)
		{
			Position = position;
			TextureCoordinate = textureCoordinate;
		}

		public static readonly VertexElement[] VertexElements =
		{
			new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
			new VertexElement(0, 12, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0)
		};

		public const int SizeInBytes = 20;
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct VertexPositionNormalTexture
	{
		public Vector3 Position;
		public Vector3 Normal;
		public Vector2 TextureCoordinate;

		public VertexPositionNormalTexture(Vector3 position, Vector3 normal, Vector2 textureCoordinate)
		{
			Position = position;
			Normal = normal;
			TextureCoordinate = textureCoordinate;
		}

		public static readonly VertexElement[] VertexElements =
		{
			new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
			new VertexElement(0, 12, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Normal, 0),
			new VertexElement(0, 24, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0)
		};

		public const int SizeInBytes = 32;
	}
}
