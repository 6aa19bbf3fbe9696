/*
 * Gives game classes one place to reach the shared game, scenario, screen and network objects, and
 * converts between world space and board tiles. Most members are static forwards to statics on
 * Detour. The screen-size members read the draw context's pixel rectangle when one is set, and
 * otherwise fall back to the graphics device viewport. Board-to-world conversions take the height
 * from the scenario's road altitude, so a scenario has to be loaded before they are called.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Net;

namespace Detour
{
    // Common access to the game, the scenario and screen/board helpers.
    public class DetourBase
    {
        public static Detour Gm { get { return Detour.Gm; } }
        public static Scenario Sc { get { return Detour.Sc; } }
        public static ScreenDrawAdaptor Sd { get { return Detour.Sd; } }
        public static Achievements.AchievementMgr AMgr { get { return Achievements.AchievementMgr.AMgrGlobal; } }
        public bool UseMouse { get { return Detour.UseMouse; } }

        /// <summary>
        /// Uses the PC key when Detour.IsPC is set and the other key otherwise, looking both up in
        /// the project's resource table for its current culture.
        /// </summary>
        public string XResource(string resourceKey, string resourceKeyPC)
        {
            if (Detour.IsPC)
                return Properties.Resources.ResourceManager.GetString(resourceKeyPC, Properties.Resources.Culture);
            return Properties.Resources.ResourceManager.GetString(resourceKey, Properties.Resources.Culture);
        }

        public PacketWriter ThePacketWriter { get { return Detour.Gm.ThePacketWriter; } }
        public PacketReader ThePacketReader { get { return Detour.Gm.ThePacketReader; } }
        public static float DeltaT { get { return Detour.DeltaT; } }
        public static float FreezeDeltaT { get { return Detour.FreezeDeltaT; } }
        public static ContentManager Content { get { return Detour.Gm.Content; } }

        public static Point ScreenCenter
        {
            get
            {
                // With no draw context, the centre comes from the full device viewport; otherwise
                // it comes from the draw context's pixel rectangle, whose origin is not used.
                if (Gm.DrawContext == null)
                {
                    Viewport viewport = Gm.GraphicsDevice.Viewport;
                    return new Point(viewport.Width / 2, viewport.Height / 2);
                }
                return new Point(Gm.DrawContext.PixelRect.Width / 2, Gm.DrawContext.PixelRect.Height / 2);
            }
        }

        public static int ScreenWidth
        {
            get
            {
                if (Gm.DrawContext == null) return Gm.GraphicsDevice.Viewport.Width;
                return Gm.DrawContext.PixelRect.Width;
            }
        }

        public static int ScreenHeight
        {
            get
            {
                if (Gm.DrawContext == null) return Gm.GraphicsDevice.Viewport.Height;
                return Gm.DrawContext.PixelRect.Height;
            }
        }

        public static Rectangle ScreenRect
        {
            get
            {
                if (Gm.DrawContext == null)
                    return new Rectangle(0, 0, Gm.GraphicsDevice.Viewport.Width, Gm.GraphicsDevice.Viewport.Height);
                return Gm.DrawContext.PixelRect;
            }
        }

        /// <summary>
        /// Adds half a tile before the int cast so that, for non-negative input, the value rounds
        /// to the nearest tile centre. With a spacing of 10, for example, 14 gives (14+5)/10 = 1.9,
        /// which becomes 1, while 15 gives 2.0, which becomes 2.
        /// </summary>
        public static int WorldToBoard(float x_or_z)
        {
            return (int)((x_or_z + Scenario.TileSpacing / 2) / Scenario.TileSpacing);
        }

        public static Point WorldToBoard(ref Vector3 world)
        {
            // World X maps to board X and world Z maps to board Y, and the result is passed
            // through Sc.KeepOnBoard before it is returned.
            return Sc.KeepOnBoard(new Point(WorldToBoard(world.X), WorldToBoard(world.Z)));
        }

        public static float BoardToWorld(int x_or_y)
        {
            return x_or_y * Scenario.TileSpacing;
        }

        public static Vector3 BoardToWorld(int x, int y)
        {
            // Unlike the single-axis overload, this one fills world Y from Sc.RoadAltitude at that
            // tile.
            return new Vector3(BoardToWorld(x), Sc.RoadAltitude(x, y), BoardToWorld(y));
        }

        public static Vector3 BoardToWorld(Point pt)
        {
            return new Vector3(BoardToWorld(pt.X), Sc.RoadAltitude(pt.X, pt.Y), BoardToWorld(pt.Y));
        }
    }
}
