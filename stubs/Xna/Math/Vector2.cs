// Stand-in for XNA 3.1: Vector2.
using System;
using System.Globalization;

namespace Microsoft.Xna.Framework
{
	[Serializable]
	public struct Vector2 : IEquatable<Vector2>
	{
		public float X;
		public float Y;

		public Vector2(float x, float y)
		{
			X = x;
			Y = y;
		}

		public static Vector2 Zero
		{
			get { return new Vector2(0f, 0f); }
		}

		public static Vector2 One
		{
			get { return new Vector2(1f, 1f); }
		}

		public static Vector2 UnitX
		{
			get { return new Vector2(1f, 0f); }
		}

		public static Vector2 UnitY
		{
			get { return new Vector2(0f, 1f); }
		}

		public float Length()
		{
			return (float)Math.Sqrt(X * X + Y * Y);
		}

		public void Normalize()
		{
			float inv = 1f / Length();
			X *= inv;
			Y *= inv;
		}

		public static float Distance(Vector2 value1, Vector2 value2)
		{
			return (value1 - value2).Length();
		}

		public static Vector2 operator -(Vector2 value)
		{
			return new Vector2(-value.X, -value.Y);
		}

		public static Vector2 operator +(Vector2 a, Vector2 b)
		{
			return new Vector2(a.X + b.X, a.Y + b.Y);
		}

		public static Vector2 operator -(Vector2 a, Vector2 b)
		{
			return new Vector2(a.X - b.X, a.Y - b.Y);
		}

		public static Vector2 operator *(Vector2 a, Vector2 b)
		{
			return new Vector2(a.X * b.X, a.Y * b.Y);
		}

		public static Vector2 operator *(Vector2 value, float scaleFactor)
		{
			return new Vector2(value.X * scaleFactor, value.Y * scaleFactor);
		}

		public static Vector2 operator *(float scaleFactor, Vector2 value)
		{
			return new Vector2(value.X * scaleFactor, value.Y * scaleFactor);
		}

		public static Vector2 operator /(Vector2 value, float divider)
		{
			float inv = 1f / divider;
			return new Vector2(value.X * inv, value.Y * inv);
		}

		public static bool operator ==(Vector2 a, Vector2 b)
		{
			return a.X == b.X && a.Y == b.Y;
		}

		public static bool operator !=(Vector2 a, Vector2 b)
		{
			return !(a == b);
		}

		public bool Equals(Vector2 other)
		{
			return this == other;
		}

		public override bool Equals(object obj)
		{
			return obj is Vector2 && this == (Vector2)obj;
		}

		public override int GetHashCode()
		{
			return X.GetHashCode() + Y.GetHashCode();
		}

		public override string ToString()
		{
			return string.Format(CultureInfo.CurrentCulture, "{{X:{0} Y:{1}}}", X, Y);
		}
	}
}
