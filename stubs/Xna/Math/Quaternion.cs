// Stand-in for XNA 3.1: Quaternion (the rotation Matrix.Decompose gives and Vector3.Transform takes).
using System;
using System.Globalization;

namespace Microsoft.Xna.Framework
{
	[Serializable]
	public struct Quaternion : IEquatable<Quaternion>
	{
		public float X;
		public float Y;
		public float Z;
		public float W;

		public Quaternion(float x, float y, float z, float w)
		{
			X = x;
			Y = y;
			Z = z;
			W = w;
		}

		public static Quaternion Identity
		{
			get { return new Quaternion(0f, 0f, 0f, 1f); }
		}

		/// <summary>Rotation of a pure rotation matrix (no scale).</summary>
		public static Quaternion CreateFromRotationMatrix(Matrix matrix)
		{
			Quaternion q;
			float trace = matrix.M11 + matrix.M22 + matrix.M33;
			if (trace > 0f)
			{
				float s = (float)Math.Sqrt(trace + 1f);
				q.W = s * 0.5f;
				s = 0.5f / s;
				q.X = (matrix.M23 - matrix.M32) * s;
				q.Y = (matrix.M31 - matrix.M13) * s;
				q.Z = (matrix.M12 - matrix.M21) * s;
			}
			else if (matrix.M11 >= matrix.M22 && matrix.M11 >= matrix.M33)
			{
				float s = (float)Math.Sqrt(1f + matrix.M11 - matrix.M22 - matrix.M33);
				float half = 0.5f / s;
				q.X = 0.5f * s;
				q.Y = (matrix.M12 + matrix.M21) * half;
				q.Z = (matrix.M13 + matrix.M31) * half;
				q.W = (matrix.M23 - matrix.M32) * half;
			}
			else if (matrix.M22 > matrix.M33)
			{
				float s = (float)Math.Sqrt(1f + matrix.M22 - matrix.M11 - matrix.M33);
				float half = 0.5f / s;
				q.X = (matrix.M21 + matrix.M12) * half;
				q.Y = 0.5f * s;
				q.Z = (matrix.M32 + matrix.M23) * half;
				q.W = (matrix.M31 - matrix.M13) * half;
			}
			else
			{
				float s = (float)Math.Sqrt(1f + matrix.M33 - matrix.M11 - matrix.M22);
				float half = 0.5f / s;
				q.X = (matrix.M31 + matrix.M13) * half;
				q.Y = (matrix.M32 + matrix.M23) * half;
				q.Z = 0.5f * s;
				q.W = (matrix.M12 - matrix.M21) * half;
			}
			return q;
		}

		public static bool operator ==(Quaternion a, Quaternion b)
		{
			return a.X == b.X && a.Y == b.Y && a.Z == b.Z && a.W == b.W;
		}

		public static bool operator !=(Quaternion a, Quaternion b)
		{
			return !(a == b);
		}

		public bool Equals(Quaternion other)
		{
			return this == other;
		}

		public override bool Equals(object obj)
		{
			return obj is Quaternion && this == (Quaternion)obj;
		}

		public override int GetHashCode()
		{
			return X.GetHashCode() + Y.GetHashCode() + Z.GetHashCode() + W.GetHashCode();
		}

		public override string ToString()
		{
			return string.Format(CultureInfo.CurrentCulture, "{{X:{0} Y:{1} Z:{2} W:{3}}}", X, Y, Z, W);
		}
	}
}
