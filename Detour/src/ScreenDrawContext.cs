#define LOG
#if !NETFX_CORE
using System.Windows.Forms;
#endif
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Detour {
    public class ScreenDrawContext {
        public Rectangle PixelRect, VirtualRect;
        private float _scale;
        public float Scale {
            get { return _scale; }
            set {     _scale = value;     ValidateVirtualRect(); }
        }

        public ScreenDrawContext(Rectangle rect, float scale) {
            PixelRect = rect;
            Scale = scale;
            ValidateVirtualRect();
        }

        private void ValidateVirtualRect() {
            VirtualRect = new Rectangle((int)(PixelRect.X / Scale), (int)(PixelRect.Y / Scale), (int)(PixelRect.Width / Scale), (int)(PixelRect.Height / Scale));
        }

        public Point ToPixels(Point pt) {
            return new Point((int)(PixelRect.X + pt.X * Scale), (int)(PixelRect.Y + pt.Y * Scale));
        }

        public Vector2 ToPixels(Vector2 pt) {
            return new Vector2(PixelRect.X + pt.X * Scale, PixelRect.Y + pt.Y * Scale);
        }

        public Point PixelsToVirtual(Point pt) {
            return new Point((int)((pt.X - PixelRect.X) / Scale), (int)((pt.Y - PixelRect.Y) / Scale));
        }

        public Vector2 PixelsToVirtual(Vector2 pt) {
            return new Vector2((pt.X - PixelRect.X) / Scale, (pt.Y - PixelRect.Y) / Scale);
        }

        public int ToPixelsX(int X) {
            return (int)(PixelRect.X + X * Scale);
        }
        public float ToPixelsX(float X) {
            return (PixelRect.X + X * Scale);
        }

        public int ToPixelsY(int Y) {
            return (int)(PixelRect.Y + Y * Scale);
        }
        public float ToPixelsY(float Y) {
            return (PixelRect.Y + Y * Scale);
        }

        public int PixelsToVirtualX(int X) {
            return (int)((X - PixelRect.X) / Scale);
        }
        public float PixelsToVirtualX(float X) {
            return (X - PixelRect.X) / Scale;
        }

        public int PixelsToVirtualY(int Y) {
            return (int)((Y - PixelRect.Y) / Scale);
        }
        public float PixelsToVirtualY(float Y) {
            return (Y - PixelRect.Y) / Scale;
        }


        public Rectangle ToPixels(Rectangle r) {
            r.X = ToPixelsX(r.X);
            r.Y = ToPixelsY(r.Y);
            r.Width = (int)(r.Width * Scale); 
            r.Height = (int)(r.Height * Scale);
            return r;
        }

        public Rectangle PixelsToVirtual(Rectangle r) {
            return new Rectangle(PixelsToVirtualX(r.X), PixelsToVirtualY(r.Y), (int)(r.Width / Scale), (int)(r.Height / Scale));
        }

        public Point Center {
            get {
                return new Point(PixelRect.X + PixelRect.Width / 2, PixelRect.Y + PixelRect.Height / 2);
            }
        }

        public int ScreenWidth {
            get {
                return (int)(PixelRect.Width * Scale);
            }
        }

        public int ScreenHeight {
            get {
                return (int)(PixelRect.Height * Scale);
            }
        }
    }
}
