// Stand-in for XNA 3.1: Matrix (row vectors, v * M; translation in M41..M43; right-handed).
using System;
using System.Globalization;

namespace Microsoft.Xna.Framework
{
	[Serializable]
	public struct Matrix : IEquatable<Matrix>
	{
		public float M11, M12, M13, M14;
		public float M21, M22, M23, M24;
		public float M31, M32, M33, M34;
		public float M41, M42, M43, M44;

		public Matrix(float m11, float m12, float m13, float m14,
			float m21, float m22, float m23, float m24,
			float m31, float m32, float m33, float m34,
			float m41, float m42, float m43, float m44)
		{
			M11 = m11; M12 = m12; M13 = m13; M14 = m14;
			M21 = m21; M22 = m22; M23 = m23; M24 = m24;
			M31 = m31; M32 = m32; M33 = m33; M34 = m34;
			M41 = m41; M42 = m42; M43 = m43; M44 = m44;
		}

		public static Matrix Identity
		{
			get { return new Matrix(1f, 0f, 0f, 0f, 0f, 1f, 0f, 0f, 0f, 0f, 1f, 0f, 0f, 0f, 0f, 1f); }
		}

		public Vector3 Translation
		{
			get { return new Vector3(M41, M42, M43); }
			set { M41 = value.X; M42 = value.Y; M43 = value.Z; }
		}

		public static Matrix CreateTranslation(float xPosition, float yPosition, float zPosition)
		{
			Matrix result = Identity;
			result.M41 = xPosition;
			result.M42 = yPosition;
			result.M43 = zPosition;
			return result;
		}

		public static Matrix CreateTranslation(Vector3 position)
		{
			return CreateTranslation(position.X, position.Y, position.Z);
		}

		public static Matrix CreateScale(float scale)
		{
			return CreateScale(scale, scale, scale);
		}

		public static Matrix CreateScale(float xScale, float yScale, float zScale)
		{
			Matrix result = Identity;
			result.M11 = xScale;
			result.M22 = yScale;
			result.M33 = zScale;
			return result;
		}

		public static Matrix CreateRotationX(float radians)
		{
			float c = (float)Math.Cos(radians);
			float s = (float)Math.Sin(radians);
			Matrix result = Identity;
			result.M22 = c;
			result.M23 = s;
			result.M32 = -s;
			result.M33 = c;
			return result;
		}

		public static Matrix CreateRotationY(float radians)
		{
			float c = (float)Math.Cos(radians);
			float s = (float)Math.Sin(radians);
			Matrix result = Identity;
			result.M11 = c;
			result.M13 = -s;
			result.M31 = s;
			result.M33 = c;
			return result;
		}

		public static Matrix CreateRotationZ(float radians)
		{
			float c = (float)Math.Cos(radians);
			float s = (float)Math.Sin(radians);
			Matrix result = Identity;
			result.M11 = c;
			result.M12 = s;
			result.M21 = -s;
			result.M22 = c;
			return result;
		}

		public static Matrix CreateLookAt(Vector3 cameraPosition, Vector3 cameraTarget, Vector3 cameraUpVector)
		{
			Vector3 z = Vector3.Normalize(cameraPosition - cameraTarget);
			Vector3 x = Vector3.Normalize(Vector3.Cross(cameraUpVector, z));
			Vector3 y = Vector3.Cross(z, x);
			return new Matrix(
				x.X, y.X, z.X, 0f,
				x.Y, y.Y, z.Y, 0f,
				x.Z, y.Z, z.Z, 0f,
				-Vector3.Dot(x, cameraPosition), -Vector3.Dot(y, cameraPosition), -Vector3.Dot(z, cameraPosition), 1f);
		}

		public static Matrix CreatePerspectiveFieldOfView(float fieldOfView, float aspectRatio, float nearPlaneDistance, float farPlaneDistance)
		{
			// No argument checks here, unlike XNA, which throws ArgumentOutOfRangeException when
			// the field of view is not between 0 and π, a plane distance is not positive, or the
			// near plane is not nearer than the far one.
			float yScale = 1f / (float)Math.Tan(fieldOfView * 0.5f);
			Matrix result = new Matrix();
			result.M11 = yScale / aspectRatio;
			result.M22 = yScale;
			result.M33 = farPlaneDistance / (nearPlaneDistance - farPlaneDistance);
			result.M34 = -1f;
			result.M43 = nearPlaneDistance * farPlaneDistance / (nearPlaneDistance - farPlaneDistance);
			return result;
		}

		public static Matrix CreateOrthographic(float width, float height, float zNearPlane, float zFarPlane)
		{
			Matrix result = Identity;
			result.M11 = 2f / width;
			result.M22 = 2f / height;
			result.M33 = 1f / (zNearPlane - zFarPlane);
			result.M43 = zNearPlane / (zNearPlane - zFarPlane);
			return result;
		}

		public static Matrix CreateOrthographicOffCenter(float left, float right, float bottom, float top, float zNearPlane, float zFarPlane)
		{
			Matrix result = Identity;
			result.M11 = 2f / (right - left);
			result.M22 = 2f / (top - bottom);
			result.M33 = 1f / (zNearPlane - zFarPlane);
			result.M41 = (left + right) / (left - right);
			result.M42 = (top + bottom) / (bottom - top);
			result.M43 = zNearPlane / (zNearPlane - zFarPlane);
			return result;
		}

		/// <summary>Reflection through the plane (normalized first), as XNA builds it.</summary>
		public static Matrix CreateReflection(Plane value)
		{
			value.Normalize();
			float a = value.Normal.X, b = value.Normal.Y, c = value.Normal.Z, d = value.D;
			float fa = -2f * a, fb = -2f * b, fc = -2f * c;
			return new Matrix(
				fa * a + 1f, fb * a, fc * a, 0f,
				fa * b, fb * b + 1f, fc * b, 0f,
				fa * c, fb * c, fc * c + 1f, 0f,
				fa * d, fb * d, fc * d, 1f);
		}

		public static Matrix Invert(Matrix matrix)
		{
			float a = matrix.M11, b = matrix.M12, c = matrix.M13, d = matrix.M14;
			float e = matrix.M21, f = matrix.M22, g = matrix.M23, h = matrix.M24;
			float i = matrix.M31, j = matrix.M32, k = matrix.M33, l = matrix.M34;
			float m = matrix.M41, n = matrix.M42, o = matrix.M43, p = matrix.M44;

			float kp_lo = k * p - l * o, jp_ln = j * p - l * n, jo_kn = j * o - k * n;
			float ip_lm = i * p - l * m, io_km = i * o - k * m, in_jm = i * n - j * m;

			float a11 = f * kp_lo - g * jp_ln + h * jo_kn;
			float a12 = -(e * kp_lo - g * ip_lm + h * io_km);
			float a13 = e * jp_ln - f * ip_lm + h * in_jm;
			float a14 = -(e * jo_kn - f * io_km + g * in_jm);

			float invDet = 1f / (a * a11 + b * a12 + c * a13 + d * a14);

			Matrix result;
			result.M11 = a11 * invDet;
			result.M21 = a12 * invDet;
			result.M31 = a13 * invDet;
			result.M41 = a14 * invDet;

			result.M12 = -(b * kp_lo - c * jp_ln + d * jo_kn) * invDet;
			result.M22 = (a * kp_lo - c * ip_lm + d * io_km) * invDet;
			result.M32 = -(a * jp_ln - b * ip_lm + d * in_jm) * invDet;
			result.M42 = (a * jo_kn - b * io_km + c * in_jm) * invDet;

			float gp_ho = g * p - h * o, fp_hn = f * p - h * n, fo_gn = f * o - g * n;
			float ep_hm = e * p - h * m, eo_gm = e * o - g * m, en_fm = e * n - f * m;

			result.M13 = (b * gp_ho - c * fp_hn + d * fo_gn) * invDet;
			result.M23 = -(a * gp_ho - c * ep_hm + d * eo_gm) * invDet;
			result.M33 = (a * fp_hn - b * ep_hm + d * en_fm) * invDet;
			result.M43 = -(a * fo_gn - b * eo_gm + c * en_fm) * invDet;

			float gl_hk = g * l - h * k, fl_hj = f * l - h * j, fk_gj = f * k - g * j;
			float el_hi = e * l - h * i, ek_gi = e * k - g * i, ej_fi = e * j - f * i;

			result.M14 = -(b * gl_hk - c * fl_hj + d * fk_gj) * invDet;
			result.M24 = (a * gl_hk - c * el_hi + d * ek_gi) * invDet;
			result.M34 = -(a * fl_hj - b * el_hi + d * ej_fi) * invDet;
			result.M44 = (a * fk_gj - b * ek_gi + c * ej_fi) * invDet;
			return result;
		}

		/// <summary>
		/// Private here, while XNA's Matrix.Determinant is public; in this struct only Decompose
		/// calls it.
		/// </summary>
		float Determinant()
		{
			float kp_lo = M33 * M44 - M34 * M43, jp_ln = M32 * M44 - M34 * M42, jo_kn = M32 * M43 - M33 * M42;
			float ip_lm = M31 * M44 - M34 * M41, io_km = M31 * M43 - M33 * M41, in_jm = M31 * M42 - M32 * M41;
			return M11 * (M22 * kp_lo - M23 * jp_ln + M24 * jo_kn)
				- M12 * (M21 * kp_lo - M23 * ip_lm + M24 * io_km)
				+ M13 * (M21 * jp_ln - M22 * ip_lm + M24 * in_jm)
				- M14 * (M21 * jo_kn - M22 * io_km + M23 * in_jm);
		}

		/// <summary>Splits into scale, rotation and translation; false when a scale is zero.</summary>
		public bool Decompose(out Vector3 scale, out Quaternion rotation, out Vector3 translation)
		{
			translation = new Vector3(M41, M42, M43);
			scale = new Vector3(
				(float)Math.Sqrt(M11 * M11 + M12 * M12 + M13 * M13),
				(float)Math.Sqrt(M21 * M21 + M22 * M22 + M23 * M23),
				(float)Math.Sqrt(M31 * M31 + M32 * M32 + M33 * M33));
			if (Determinant() < 0f)
				scale.X = -scale.X;

			if (scale.X == 0f || scale.Y == 0f || scale.Z == 0f)
			{
				rotation = Quaternion.Identity;
				return false;
			}

			Matrix m = Identity;
			m.M11 = M11 / scale.X; m.M12 = M12 / scale.X; m.M13 = M13 / scale.X;
			m.M21 = M21 / scale.Y; m.M22 = M22 / scale.Y; m.M23 = M23 / scale.Y;
			m.M31 = M31 / scale.Z; m.M32 = M32 / scale.Z; m.M33 = M33 / scale.Z;
			rotation = Quaternion.CreateFromRotationMatrix(m);
			return true;
		}

		public static Matrix Multiply(Matrix a, Matrix b)
		{
			Matrix r;
			r.M11 = a.M11 * b.M11 + a.M12 * b.M21 + a.M13 * b.M31 + a.M14 * b.M41;
			r.M12 = a.M11 * b.M12 + a.M12 * b.M22 + a.M13 * b.M32 + a.M14 * b.M42;
			r.M13 = a.M11 * b.M13 + a.M12 * b.M23 + a.M13 * b.M33 + a.M14 * b.M43;
			r.M14 = a.M11 * b.M14 + a.M12 * b.M24 + a.M13 * b.M34 + a.M14 * b.M44;
			r.M21 = a.M21 * b.M11 + a.M22 * b.M21 + a.M23 * b.M31 + a.M24 * b.M41;
			r.M22 = a.M21 * b.M12 + a.M22 * b.M22 + a.M23 * b.M32 + a.M24 * b.M42;
			r.M23 = a.M21 * b.M13 + a.M22 * b.M23 + a.M23 * b.M33 + a.M24 * b.M43;
			r.M24 = a.M21 * b.M14 + a.M22 * b.M24 + a.M23 * b.M34 + a.M24 * b.M44;
			r.M31 = a.M31 * b.M11 + a.M32 * b.M21 + a.M33 * b.M31 + a.M34 * b.M41;
			r.M32 = a.M31 * b.M12 + a.M32 * b.M22 + a.M33 * b.M32 + a.M34 * b.M42;
			r.M33 = a.M31 * b.M13 + a.M32 * b.M23 + a.M33 * b.M33 + a.M34 * b.M43;
			r.M34 = a.M31 * b.M14 + a.M32 * b.M24 + a.M33 * b.M34 + a.M34 * b.M44;
			r.M41 = a.M41 * b.M11 + a.M42 * b.M21 + a.M43 * b.M31 + a.M44 * b.M41;
			r.M42 = a.M41 * b.M12 + a.M42 * b.M22 + a.M43 * b.M32 + a.M44 * b.M42;
			r.M43 = a.M41 * b.M13 + a.M42 * b.M23 + a.M43 * b.M33 + a.M44 * b.M43;
			r.M44 = a.M41 * b.M14 + a.M42 * b.M24 + a.M43 * b.M34 + a.M44 * b.M44;
			return r;
		}

		public static Matrix operator *(Matrix a, Matrix b)
		{
			return Multiply(a, b);
		}

		public static bool operator ==(Matrix a, Matrix b)
		{
			return a.M11 == b.M11 && a.M12 == b.M12 && a.M13 == b.M13 && a.M14 == b.M14
				&& a.M21 == b.M21 && a.M22 == b.M22 && a.M23 == b.M23 && a.M24 == b.M24
				&& a.M31 == b.M31 && a.M32 == b.M32 && a.M33 == b.M33 && a.M34 == b.M34
				&& a.M41 == b.M41 && a.M42 == b.M42 && a.M43 == b.M43 && a.M44 == b.M44;
		}

		public static bool operator !=(Matrix a, Matrix b)
		{
			return !(a == b);
		}

		public bool Equals(Matrix other)
		{
			return this == other;
		}

		public override bool Equals(object obj)
		{
			return obj is Matrix && this == (Matrix)obj;
		}

		public override int GetHashCode()
		{
			return M11.GetHashCode() + M12.GetHashCode() + M13.GetHashCode() + M14.GetHashCode()
				+ M21.GetHashCode() + M22.GetHashCode() + M23.GetHashCode() + M24.GetHashCode()
				+ M31.GetHashCode() + M32.GetHashCode() + M33.GetHashCode() + M34.GetHashCode()
				+ M41.GetHashCode() + M42.GetHashCode() + M43.GetHashCode() + M44.GetHashCode();
		}

		public override string ToString()
		{
			CultureInfo c = CultureInfo.CurrentCulture;
			return "{ " + string.Format(c, "{{M11:{0} M12:{1} M13:{2} M14:{3}}} ", M11, M12, M13, M14)
				+ string.Format(c, "{{M21:{0} M22:{1} M23:{2} M24:{3}}} ", M21, M22, M23, M24)
				+ string.Format(c, "{{M31:{0} M32:{1} M33:{2} M34:{3}}} ", M31, M32, M33, M34)
				+ string.Format(c, "{{M41:{0} M42:{1} M43:{2} M44:{3}}} ", M41, M42, M43, M44) + "}";
		}
	}
}
