// Stand-in for XNA 3.1: Color (Graphics namespace, as in 3.1). Packed as 0xAARRGGBB, not premultiplied.
using System;
using System.Globalization;
using Microsoft.Xna.Framework;

namespace Microsoft.Xna.Framework.Graphics
{
	[Serializable]
	public struct Color : IEquatable<Color>
	{
		uint packedValue;

		public Color(byte r, byte g, byte b)
			: this(r, g, b, (byte)255)
		{
		}

		public Color(byte r, byte g, byte b, byte a)
		{
			packedValue = ((uint)a << 24) | ((uint)r << 16) | ((uint)g << 8) | b;
		}

		public Color(float r, float g, float b)
			: this(r, g, b, 1f)
		{
		}

		// Each value is clamped to 0..1 and rounded to 0..255, as XNA does.
		public Color(float r, float g, float b, float a)
			: this(ToByte(r), ToByte(g), ToByte(b), ToByte(a))
		{
		}

		public Color(Vector3 vector)
			: this(vector.X, vector.Y, vector.Z, 1f)
		{
		}

		public Color(Vector4 vector)
			: this(vector.X, vector.Y, vector.Z, vector.W)
		{
		}

		public Color(Color rgb, byte a)
			: this(rgb.R, rgb.G, rgb.B, a)
		{
		}

		public Color(Color rgb, float a)
			: this(rgb.R, rgb.G, rgb.B, ToByte(a))
		{
		}

		static byte ToByte(float value)
		{
			if (value < 0f) value = 0f;
			if (value > 1f) value = 1f;
			return (byte)Math.Round(value * 255f);
		}

		public byte R
		{
			get { return (byte)(packedValue >> 16); }
		}

		public byte G
		{
			get { return (byte)(packedValue >> 8); }
		}

		public byte B
		{
			get { return (byte)packedValue; }
		}

		public byte A
		{
			get { return (byte)(packedValue >> 24); }
			set { packedValue = (packedValue & 0x00FFFFFF) | ((uint)value << 24); }
		}

		public uint PackedValue
		{
			get { return packedValue; }
		}

		public Vector3 ToVector3()
		{
			return new Vector3(R / 255f, G / 255f, B / 255f);
		}

		public Vector4 ToVector4()
		{
			return new Vector4(R / 255f, G / 255f, B / 255f, A / 255f);
		}

		/// <summary>Per channel, in 16-bit fixed point with amount clamped to 0..1, as XNA does.</summary>
		public static Color Lerp(Color value1, Color value2, float amount)
		{
			if (amount < 0f) amount = 0f;
			if (amount > 1f) amount = 1f;
			int f = (int)Math.Round(amount * 65536f);
			return new Color(
				(byte)(value1.R + (((value2.R - value1.R) * f) >> 16)),
				(byte)(value1.G + (((value2.G - value1.G) * f) >> 16)),
				(byte)(value1.B + (((value2.B - value1.B) * f) >> 16)),
				(byte)(value1.A + (((value2.A - value1.A) * f) >> 16)));
		}

		static Color Packed(uint value)
		{
			Color c = new Color();
			c.packedValue = value;
			return c;
		}

		public static Color TransparentBlack { get { return Packed(0x00000000); } }
		public static Color TransparentWhite { get { return Packed(0x00FFFFFF); } }
		public static Color Black { get { return Packed(0xFF000000); } }
		public static Color Blue { get { return Packed(0xFF0000FF); } }
		public static Color Chartreuse { get { return Packed(0xFF7FFF00); } }
		public static Color DarkBlue { get { return Packed(0xFF00008B); } }
		public static Color DarkGray { get { return Packed(0xFFA9A9A9); } }
		public static Color DarkViolet { get { return Packed(0xFF9400D3); } }
		public static Color DeepPink { get { return Packed(0xFFFF1493); } }
		public static Color DeepSkyBlue { get { return Packed(0xFF00BFFF); } }
		public static Color Firebrick { get { return Packed(0xFFB22222); } }
		public static Color ForestGreen { get { return Packed(0xFF228B22); } }
		public static Color Gold { get { return Packed(0xFFFFD700); } }
		public static Color Goldenrod { get { return Packed(0xFFDAA520); } }
		public static Color Gray { get { return Packed(0xFF808080); } }
		public static Color Green { get { return Packed(0xFF008000); } }
		public static Color HotPink { get { return Packed(0xFFFF69B4); } }
		public static Color IndianRed { get { return Packed(0xFFCD5C5C); } }
		public static Color LightBlue { get { return Packed(0xFFADD8E6); } }
		public static Color LightGray { get { return Packed(0xFFD3D3D3); } }
		public static Color MediumVioletRed { get { return Packed(0xFFC71585); } }
		public static Color Olive { get { return Packed(0xFF808000); } }
		public static Color Orange { get { return Packed(0xFFFFA500); } }
		public static Color OrangeRed { get { return Packed(0xFFFF4500); } }
		public static Color Red { get { return Packed(0xFFFF0000); } }
		public static Color Salmon { get { return Packed(0xFFFA8072); } }
		public static Color Teal { get { return Packed(0xFF008080); } }
		public static Color Violet { get { return Packed(0xFFEE82EE); } }
		public static Color White { get { return Packed(0xFFFFFFFF); } }
		public static Color Yellow { get { return Packed(0xFFFFFF00); } }

		public static bool operator ==(Color a, Color b)
		{
			return a.packedValue == b.packedValue;
		}

		public static bool operator !=(Color a, Color b)
		{
			return a.packedValue != b.packedValue;
		}

		public bool Equals(Color other)
		{
			return packedValue == other.packedValue;
		}

		public override bool Equals(object obj)
		{
			return obj is Color && this == (Color)obj;
		}

		public override int GetHashCode()
		{
			return packedValue.GetHashCode();
		}

		public override string ToString()
		{
			return string.Format(CultureInfo.CurrentCulture, "{{R:{0} G:{1} B:{2} A:{3}}}", R, G, B, A);
		}
	}
}
