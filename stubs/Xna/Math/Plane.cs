// Stand-in for XNA 3.1: Plane (Normal . p + D = 0; positive side is in front).
using System;
using System.Globalization;

namespace Microsoft.Xna.Framework
{
	[Serializable]
	public struct Plane : IEquatable<Plane>
	{
		public Vector3 Normal;
		public float D;

		public Plane(Vector3 normal, float d)
		{
			Normal = normal;
			D = d;
		}

		public Plane(float a, float b, float c, float d)
		{
			Normal = new Vector3(a, b, c);
			D = d;
		}

		public void Normalize()
		{
			// Scales every time; XNA's Plane.Normalize leaves the plane as it is when the normal's
			// squared length is already within about 1.2e-7 of one.
			float inv = 1f / Normal.Length();
			Normal *= inv;
			D *= inv;
		}

		/// <summary>The plane moved by the matrix that moves points (multiplies by its inverse transpose).</summary>
		public static Plane Transform(Plane plane, Matrix matrix)
		{
			Matrix m = Matrix.Invert(matrix);
			float x = plane.Normal.X, y = plane.Normal.Y, z = plane.Normal.Z, d = plane.D;
			return new Plane(
				x * m.M11 + y * m.M12 + z * m.M13 + d * m.M14,
				x * m.M21 + y * m.M22 + z * m.M23 + d * m.M24,
				x * m.M31 + y * m.M32 + z * m.M33 + d * m.M34,
				x * m.M41 + y * m.M42 + z * m.M43 + d * m.M44);
		}

		public static bool operator ==(Plane a, Plane b)
		{
			return a.Normal == b.Normal && a.D == b.D;
		}

		public static bool operator !=(Plane a, Plane b)
		{
			return !(a == b);
		}

		public bool Equals(Plane other)
		{
			return this == other;
		}

		public override bool Equals(object obj)
		{
			return obj is Plane && this == (Plane)obj;
		}

		public override int GetHashCode()
		{
			return Normal.GetHashCode() + D.GetHashCode();
		}

		public override string ToString()
		{
			return string.Format(CultureInfo.CurrentCulture, "{{Normal:{0} D:{1}}}", Normal, D);
		}
	}
}
