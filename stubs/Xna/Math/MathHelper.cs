// Stand-in for XNA 3.1: MathHelper (the constants and helpers the code calls).
using System;

namespace Microsoft.Xna.Framework
{
	public static class MathHelper
	{
		public const float Pi = (float)Math.PI;
		public const float PiOver2 = (float)(Math.PI / 2.0);
		public const float TwoPi = (float)(Math.PI * 2.0);

		public static float Clamp(float value, float min, float max)
		{
			value = (value > max) ? max : value;
			value = (value < min) ? min : value;
			return value;
		}

		public static float ToRadians(float degrees)
		{
			return degrees * (Pi / 180f);
		}
	}
}
