/*
 * Holds a board cell X, Y with a float time stamp in Ticks; Pt reads or writes both coordinates as
 * an XNA Point, and ToString prints for example "3 7 t=1.5".
 */
using Detour.ScreenComponents;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Detour.Graphics;
using Detour.Sfx;

namespace Detour
{
	public class PathPoint
	{
		public int X, Y;
		public float Ticks;

		public PathPoint(int x, int y, float ticks) { X = x; Y = y; Ticks = ticks; }

		public PathPoint(Point pt, float ticks) { X = pt.X; Y = pt.Y; Ticks = ticks; }

		public Point Pt { get { return new Point(X, Y); } set { X = value.X; Y = value.Y; } }

		public override string ToString()
		{
			return X + " " + Y + " t=" + Ticks;
		}
	}
}
