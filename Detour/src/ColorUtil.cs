using System;
using System.Globalization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Detour
{
    /// <summary>
    /// Colour helpers: blending, the RRGGBBAA hex form used by the [#hex] text colour tag, and
    /// the bar colour that runs from red (empty) through yellow to green (full).
    /// </summary>
    public static class ColorUtil
    {
        /// <summary>
        /// Mixes a toward b: 0 gives a, 1 gives b.
        /// </summary>
        public static Color Blend(Color a, Color b, float t)
        {
            return Color.Lerp(a, b, MathHelper.Clamp(t, 0f, 1f));
        }

        /// <summary>
        /// Eight hex digits, RRGGBBAA, for example opaque red is "FF0000FF".
        /// </summary>
        public static string ColorToHexString(Color c)
        {
            return c.R.ToString("X2") + c.G.ToString("X2") + c.B.ToString("X2") + c.A.ToString("X2");
        }

        /// <summary>
        /// Reads RRGGBB (opaque) or RRGGBBAA.
        /// </summary>
        public static Color FromHexString(string hex)
        {
            byte r = byte.Parse(hex.Substring(0, 2), NumberStyles.HexNumber);
            byte g = byte.Parse(hex.Substring(2, 2), NumberStyles.HexNumber);
            byte b = byte.Parse(hex.Substring(4, 2), NumberStyles.HexNumber);
            byte a = hex.Length >= 8 ? byte.Parse(hex.Substring(6, 2), NumberStyles.HexNumber) : (byte)255;
            return new Color(r, g, b, a);
        }

        /// <summary>
        /// 0 is red, 0.5 yellow and 1 green; the bars (shields, pump, cooldown, mine) use it for how
        /// full they are.
        /// </summary>
        public static Color ThermalColor(float t)
        {
            t = MathHelper.Clamp(t, 0f, 1f);
            if (t < 0.5f)
                return Blend(Color.Red, Color.Yellow, t * 2f);
            return Blend(Color.Yellow, Color.Green, (t - 0.5f) * 2f);
        }
    }
}
