using Detour.GamePlay;

namespace Detour.GamePlay
{
    public class TruckForewardnessComparison : System.Collections.Generic.Comparer<Vehicle>
    {
        public override int Compare(Vehicle x, Vehicle y)
        {
            Tile xBoardTile = x.BoardTile;
            Tile yBoardTile = y.BoardTile;
            // A truck with no board tile sorts after every truck that has one; trucks without
            // tiles are ordered among themselves by Id.
            if (null == xBoardTile || null == yBoardTile)
            {
                if (null == xBoardTile && null == yBoardTile)
                    return x.Id.CompareTo(y.Id);
                return null == xBoardTile ? 10000 : -10000;
            }
            // The Id divided by 10000 breaks ties so trucks on equally costed tiles keep a fixed
            // order; Id 7 at cost 3 becomes 3.0007.
            float thisCostToEdge = xBoardTile.PathCostToEdgeForOwner(xBoardTile.OwnerPlayer, false) + x.Id / 10000.0f;
            float thatCostToEdge = yBoardTile.PathCostToEdgeForOwner(yBoardTile.OwnerPlayer, false) + y.Id / 10000.0f;

            return thisCostToEdge.CompareTo(thatCostToEdge);
            
        }
    }
}
