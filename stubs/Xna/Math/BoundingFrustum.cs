// Stand-in for XNA 3.1: BoundingFrustum (the six planes of a view * projection matrix).
namespace Microsoft.Xna.Framework
{
	public class BoundingFrustum
	{
		Matrix matrix;
		// Near, Far, Left, Right, Top, Bottom; normals point out of the frustum.
		readonly Plane[] planes = new Plane[6];

		public BoundingFrustum(Matrix value)
		{
			Matrix = value;
		}

		public Matrix Matrix
		{
			get { return matrix; }
			set
			{
				matrix = value;
				Matrix m = value;
				planes[0] = new Plane(-m.M13, -m.M23, -m.M33, -m.M43);
				planes[1] = new Plane(m.M13 - m.M14, m.M23 - m.M24, m.M33 - m.M34, m.M43 - m.M44);
				planes[2] = new Plane(-m.M14 - m.M11, -m.M24 - m.M21, -m.M34 - m.M31, -m.M44 - m.M41);
				planes[3] = new Plane(m.M11 - m.M14, m.M21 - m.M24, m.M31 - m.M34, m.M41 - m.M44);
				planes[4] = new Plane(m.M12 - m.M14, m.M22 - m.M24, m.M32 - m.M34, m.M42 - m.M44);
				planes[5] = new Plane(-m.M14 - m.M12, -m.M24 - m.M22, -m.M34 - m.M32, -m.M44 - m.M42);
				for (int i = 0; i < planes.Length; i++)
					planes[i].Normalize();
			}
		}

		/// <summary>False only when the sphere lies wholly outside one of the six planes.</summary>
		public bool Intersects(BoundingSphere sphere)
		{
			foreach (Plane plane in planes)
			{
				if (Vector3.Dot(plane.Normal, sphere.Center) + plane.D > sphere.Radius)
					return false;
			}
			return true;
		}
	}
}
