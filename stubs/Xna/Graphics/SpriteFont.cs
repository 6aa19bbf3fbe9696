// Stand-in for XNA 3.1: a sprite font answered from a System.Drawing font of the same size.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Imaging;

namespace Microsoft.Xna.Framework.Graphics
{
	public class SpriteFont
	{
		/// <summary>The font sprite text is drawn with; sizes are in pixels (points at 96 dpi).</summary>
		internal readonly Font Font;
		internal static readonly StringFormat Format;
		static readonly System.Drawing.Graphics measure = System.Drawing.Graphics.FromImage(new Bitmap(1, 1, PixelFormat.Format32bppArgb));

		static SpriteFont()
		{
			Format = (StringFormat)StringFormat.GenericTypographic.Clone();
			Format.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces | StringFormatFlags.NoWrap;
		}

		internal SpriteFont(float sizeInPoints)
		{
			Font = new Font(FontFamily.GenericSansSerif, sizeInPoints * 96f / 72f, GraphicsUnit.Pixel);
			LineSpacing = (int)Math.Ceiling(Font.GetHeight(96f));
			List<char> chars = new List<char>();
			for (char c = ' '; c <= '~'; c++)
				chars.Add(c);
			Characters = new ReadOnlyCollection<char>(chars);
		}

		public int LineSpacing { get; set; }
		/// <summary>
		/// DefaultCharacter is only stored, and Characters is a fixed printable range. Measuring
		/// and drawing take any character from the System.Drawing font, where XNA throws on one
		/// outside Characters without a default.
		/// </summary>
		public char? DefaultCharacter { get; set; }
		public ReadOnlyCollection<char> Characters { get; private set; }

		public Vector2 MeasureString(string text)
		{
			string[] lines = text.Split('\n');
			float width = 0;
			foreach (string line in lines)
				width = Math.Max(width, LineWidth(line));
			return new Vector2(width, lines.Length * LineSpacing);
		}

		internal float LineWidth(string line)
		{
			line = line.TrimEnd('\r');
			if (line.Length == 0)
				return 0;
			return measure.MeasureString(line, Font, PointF.Empty, Format).Width;
		}
	}
}
