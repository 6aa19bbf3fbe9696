// Stand-in for XNA 3.1: BoundingSphere.
using System;
using System.Globalization;

namespace Microsoft.Xna.Framework
{
	[Serializable]
	public struct BoundingSphere : IEquatable<BoundingSphere>
	{
		public Vector3 Center;
		public float Radius;

		public BoundingSphere(Vector3 center, float radius)
		{
			Center = center;
			Radius = radius;
		}

		/// <summary>Moves the centre by the matrix and grows the radius by its largest axis scale.</summary>
		public BoundingSphere Transform(Matrix matrix)
		{
			float sx = matrix.M11 * matrix.M11 + matrix.M12 * matrix.M12 + matrix.M13 * matrix.M13;
			float sy = matrix.M21 * matrix.M21 + matrix.M22 * matrix.M22 + matrix.M23 * matrix.M23;
			float sz = matrix.M31 * matrix.M31 + matrix.M32 * matrix.M32 + matrix.M33 * matrix.M33;
			float max = Math.Max(sx, Math.Max(sy, sz));
			return new BoundingSphere(Vector3.Transform(Center, matrix), Radius * (float)Math.Sqrt(max));
		}

		public bool Intersects(BoundingFrustum frustum)
		{
			return frustum.Intersects(this);
		}

		public static bool operator ==(BoundingSphere a, BoundingSphere b)
		{
			return a.Center == b.Center && a.Radius == b.Radius;
		}

		public static bool operator !=(BoundingSphere a, BoundingSphere b)
		{
			return !(a == b);
		}

		public bool Equals(BoundingSphere other)
		{
			return this == other;
		}

		public override bool Equals(object obj)
		{
			return obj is BoundingSphere && this == (BoundingSphere)obj;
		}

		public override int GetHashCode()
		{
			return Center.GetHashCode() + Radius.GetHashCode();
		}

		public override string ToString()
		{
			return string.Format(CultureInfo.CurrentCulture, "{{Center:{0} Radius:{1}}}", Center, Radius);
		}
	}
}
