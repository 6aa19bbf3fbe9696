// Stand-in for XNA 3.1: Vector3 (right-handed: Forward is -Z, Up is +Y, Right is +X).
using System;
using System.Globalization;

namespace Microsoft.Xna.Framework
{
	[Serializable]
	public struct Vector3 : IEquatable<Vector3>
	{
		public float X;
		public float Y;
		public float Z;

		public Vector3(float x, float y, float z)
		{
			X = x;
			Y = y;
			Z = z;
		}

		public static Vector3 Zero { get { return new Vector3(0f, 0f, 0f); } }
		public static Vector3 One { get { return new Vector3(1f, 1f, 1f); } }
		public static Vector3 UnitX { get { return new Vector3(1f, 0f, 0f); } }
		public static Vector3 UnitY { get { return new Vector3(0f, 1f, 0f); } }
		public static Vector3 UnitZ { get { return new Vector3(0f, 0f, 1f); } }
		public static Vector3 Up { get { return new Vector3(0f, 1f, 0f); } }
		public static Vector3 Down { get { return new Vector3(0f, -1f, 0f); } }
		public static Vector3 Right { get { return new Vector3(1f, 0f, 0f); } }
		public static Vector3 Left { get { return new Vector3(-1f, 0f, 0f); } }
		public static Vector3 Forward { get { return new Vector3(0f, 0f, -1f); } }
		public static Vector3 Backward { get { return new Vector3(0f, 0f, 1f); } }

		public float Length()
		{
			return (float)Math.Sqrt(X * X + Y * Y + Z * Z);
		}

		public float LengthSquared()
		{
			return X * X + Y * Y + Z * Z;
		}

		public void Normalize()
		{
			float inv = 1f / Length();
			X *= inv;
			Y *= inv;
			Z *= inv;
		}

		public static Vector3 Normalize(Vector3 value)
		{
			value.Normalize();
			return value;
		}

		public static float Dot(Vector3 a, Vector3 b)
		{
			return a.X * b.X + a.Y * b.Y + a.Z * b.Z;
		}

		public static Vector3 Cross(Vector3 a, Vector3 b)
		{
			return new Vector3(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
		}

		public static Vector3 Min(Vector3 a, Vector3 b)
		{
			return new Vector3(a.X < b.X ? a.X : b.X, a.Y < b.Y ? a.Y : b.Y, a.Z < b.Z ? a.Z : b.Z);
		}

		public static Vector3 Max(Vector3 a, Vector3 b)
		{
			return new Vector3(a.X > b.X ? a.X : b.X, a.Y > b.Y ? a.Y : b.Y, a.Z > b.Z ? a.Z : b.Z);
		}

		/// <summary>Transforms a position (w = 1) by the matrix, row-vector style; no divide by w.</summary>
		public static Vector3 Transform(Vector3 position, Matrix matrix)
		{
			return new Vector3(
				position.X * matrix.M11 + position.Y * matrix.M21 + position.Z * matrix.M31 + matrix.M41,
				position.X * matrix.M12 + position.Y * matrix.M22 + position.Z * matrix.M32 + matrix.M42,
				position.X * matrix.M13 + position.Y * matrix.M23 + position.Z * matrix.M33 + matrix.M43);
		}

		/// <summary>Transforms a direction (w = 0) by the matrix: no translation.</summary>
		public static Vector3 TransformNormal(Vector3 normal, Matrix matrix)
		{
			return new Vector3(
				normal.X * matrix.M11 + normal.Y * matrix.M21 + normal.Z * matrix.M31,
				normal.X * matrix.M12 + normal.Y * matrix.M22 + normal.Z * matrix.M32,
				normal.X * matrix.M13 + normal.Y * matrix.M23 + normal.Z * matrix.M33);
		}

		public static Vector3 Transform(Vector3 value, Quaternion rotation)
		{
			float x2 = rotation.X + rotation.X;
			float y2 = rotation.Y + rotation.Y;
			float z2 = rotation.Z + rotation.Z;
			float wx = rotation.W * x2, wy = rotation.W * y2, wz = rotation.W * z2;
			float xx = rotation.X * x2, xy = rotation.X * y2, xz = rotation.X * z2;
			float yy = rotation.Y * y2, yz = rotation.Y * z2, zz = rotation.Z * z2;
			return new Vector3(
				value.X * (1f - yy - zz) + value.Y * (xy - wz) + value.Z * (xz + wy),
				value.X * (xy + wz) + value.Y * (1f - xx - zz) + value.Z * (yz - wx),
				value.X * (xz - wy) + value.Y * (yz + wx) + value.Z * (1f - xx - yy));
		}

		public static Vector3 operator -(Vector3 value)
		{
			return new Vector3(-value.X, -value.Y, -value.Z);
		}

		public static Vector3 operator +(Vector3 a, Vector3 b)
		{
			return new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
		}

		public static Vector3 operator -(Vector3 a, Vector3 b)
		{
			return new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
		}

		public static Vector3 operator *(Vector3 a, Vector3 b)
		{
			return new Vector3(a.X * b.X, a.Y * b.Y, a.Z * b.Z);
		}

		public static Vector3 operator *(Vector3 value, float scaleFactor)
		{
			return new Vector3(value.X * scaleFactor, value.Y * scaleFactor, value.Z * scaleFactor);
		}

		public static Vector3 operator *(float scaleFactor, Vector3 value)
		{
			return new Vector3(value.X * scaleFactor, value.Y * scaleFactor, value.Z * scaleFactor);
		}

		public static Vector3 operator /(Vector3 value, float divider)
		{
			float inv = 1f / divider;
			return new Vector3(value.X * inv, value.Y * inv, value.Z * inv);
		}

		public static bool operator ==(Vector3 a, Vector3 b)
		{
			return a.X == b.X && a.Y == b.Y && a.Z == b.Z;
		}

		public static bool operator !=(Vector3 a, Vector3 b)
		{
			return !(a == b);
		}

		public bool Equals(Vector3 other)
		{
			return this == other;
		}

		public override bool Equals(object obj)
		{
			return obj is Vector3 && this == (Vector3)obj;
		}

		public override int GetHashCode()
		{
			return X.GetHashCode() + Y.GetHashCode() + Z.GetHashCode();
		}

		public override string ToString()
		{
			return string.Format(CultureInfo.CurrentCulture, "{{X:{0} Y:{1} Z:{2}}}", X, Y, Z);
		}
	}
}
