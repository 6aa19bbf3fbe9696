using Microsoft.Xna.Framework;

namespace Detour.Tutorial
{
    /// <summary>
    /// Points the local gamer's view at a board tile from the given view distance, either at once
    /// or as a glide from the current view. Passes at once.
    /// </summary>
    public class ChangePlayerFocusNode : Node
    {
        Point TilePoint;
        float ViewDistance;
        bool Glide;
        float GlideSeconds = 1.5f;

        public ChangePlayerFocusNode(int x, int y, float viewDistance, bool glide)
        {
            TilePoint = new Point(x, y);
            ViewDistance = viewDistance;
            Glide = glide;
        }

        public override bool Predicate()
        {
            return true;
        }

        public override void OnEnter()
        {
            if (Glide)
            {
                p.StartViewPointZoom(p.LookAtPoint, new Vector3(BoardToWorld(TilePoint.X), 0, BoardToWorld(TilePoint.Y)),
                    p.ViewDistance, ViewDistance, GlideSeconds);
            }
            else
            {
                // The distance is set first, since setting the focus refreshes the view.
                p.ViewDistance = ViewDistance;
                p.FocusCoords = TilePoint;
            }
        }

        public override void OnExit()
        {
        }

        public override void Reset()
        {
            base.Reset();
        }
    }
}
