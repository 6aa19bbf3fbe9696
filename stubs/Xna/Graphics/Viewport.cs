// Stand-in for XNA 3.1: the viewport, with XNA's projection and unprojection math.
using System;
using Num = System.Numerics;

namespace Microsoft.Xna.Framework.Graphics
{
	public struct Viewport
	{
		public int X { get; set; }
		public int Y { get; set; }
		public int Width { get; set; }
		public int Height { get; set; }
		public float MinDepth { get; set; }
		public float MaxDepth { get; set; }

		/// <summary>On Windows the whole viewport is title safe.</summary>
		public Rectangle TitleSafeArea
		{
			get { return new Rectangle(X, Y, Width, Height); }
		}

		public Vector3 Project(Vector3 source, Matrix projection, Matrix view, Matrix world)
		{
			Num.Matrix4x4 m = ToNumerics(world * view * projection);
			Num.Vector4 v = Num.Vector4.Transform(new Num.Vector3(source.X, source.Y, source.Z), m);
			if (Math.Abs(v.W - 1f) > float.Epsilon)
				v /= v.W;
			return new Vector3((v.X + 1f) * 0.5f * Width + X,
				(-v.Y + 1f) * 0.5f * Height + Y,
				v.Z * (MaxDepth - MinDepth) + MinDepth);
		}

		public Vector3 Unproject(Vector3 source, Matrix projection, Matrix view, Matrix world)
		{
			Num.Matrix4x4 m;
			Num.Matrix4x4.Invert(ToNumerics(world * view * projection), out m);
			Num.Vector3 s = new Num.Vector3((source.X - X) / Width * 2f - 1f,
				-((source.Y - Y) / Height * 2f - 1f),
				(source.Z - MinDepth) / (MaxDepth - MinDepth));
			Num.Vector4 v = Num.Vector4.Transform(s, m);
			if (Math.Abs(v.W - 1f) > float.Epsilon)
				v /= v.W;
			return new Vector3(v.X, v.Y, v.Z);
		}

		static Num.Matrix4x4 ToNumerics(Matrix m)
		{
			return new Num.Matrix4x4(m.M11, m.M12, m.M13, m.M14, m.M21, m.M22, m.M23, m.M24,
				m.M31, m.M32, m.M33, m.M34, m.M41, m.M42, m.M43, m.M44);
		}
	}
}
