using Microsoft.Xna.Framework;

using Detour;

namespace Detour
{
    // This is...  odd. This tried to be a way to describe two states of being,
    // A player's "start side" or "win side", and a scenario's edge, and
    // also the relationship between those states.
    // since it's hard to add methods to enums in C#, 4 PlayerDestination type objects
    // handle gathering information about these states and their relations.
    public abstract class PlayerDestinationProcessor : DetourBase
    {
        
        /// <summary>
        /// These four shared instances are null until Init() runs.
        /// </summary>
        public static PlayerDestinationProcessor NORTH;
        public static PlayerDestinationProcessor WEST;
        public static PlayerDestinationProcessor EAST;
        public static PlayerDestinationProcessor SOUTH;

        
        
        //
        ///////////////////////////
        // Scenario dependent //////
        //
        //these methods are not dependent on player state,
        // but they are scenario-dependent
        // (like on what 'side' of the scenario is the 'targetted' edge)
        //

        // is this tile on the wall meant for us to win?
        // assumes we're not at the corners.
        public abstract bool IsOnTargetEdge(int bx, int by);
        /// <summary>
        /// True for coordinates past the target edge, outside the board.
        /// </summary>
        public abstract bool IsOffTargetEdge(int bx, int by);
        /// <summary>
        /// True for tiles on the edge opposite the target edge.
        /// </summary>
        public abstract bool IsOppositeTargetEdge(int bx, int by);

        // returns center point on target board side in units
        // along the wall (don't want to go over the corner)
        public abstract Vector3 TargetSideCenter();



        /////////////////////////
        // POV / Directional methods.
        // These tell which direction to go as you're headed in a
        // certain direction on an axis.
        //
        // If you're not sure if something is "LeftVector" or "RightVector" remember
        // that your ForewardVector is supposed to be "towards" the scenario side
        // that the player is targetting for "winning"

        public abstract bool IsNorthSouth();

        // Projects forward in direction of winning side
        public abstract Point ForewardPoint();
        /// <summary>
        /// Left and Right are relative to facing Forward, that is, facing the target edge.
        /// </summary>
        public abstract Point LeftPoint();
        public abstract Point RightPoint();
        public abstract Point BackwardsPoint();

        public abstract Vector3 ForewardVector();
        public abstract Vector3 LeftVector();
        public abstract Vector3 RightVector();
        public abstract Vector3 BackwardsVector();

        /// <summary>
        /// The X and Y methods are the components of the matching Point methods; for example East
        /// gives ForewardX 1 and ForewardY 0.
        /// </summary>
        public abstract int ForewardX();
        public abstract int LeftX();
        public abstract int RightX();
        public abstract int BackwardsX();

        public abstract int ForewardY();
        public abstract int LeftY();
        public abstract int RightY();
        public abstract int BackwardsY();


        /// Is bx more in the direction of the target side than ax?
        public abstract bool MoreForeward(int ax, int ay, int bx, int by);

        /// <summary>
        /// Convenience overload that compares the two tiles' board coordinates.
        /// </summary>
        public bool MoreForeward(Tile a, Tile b)
        {
            return MoreForeward(a.BoardX, a.BoardY, b.BoardX, b.BoardY);
        }


        // is that point in the Win Zone?
        // (so we could, theorhetically, say if it's a winning condition
        public abstract bool IsInWinZone(int x, int y);





        ////////////////////////////////////
        //  player / POV rotational / yaw methods
 
        // this is slighlty redundant, but it's perfect for some things,
        // and it's very similar to RotationToSide methods
        public abstract float RotationTowardTargetSide();

        // takes directional preference e.g. Player.START_SIDE 
        // returns {0,90,180,270} in radians.
        public abstract float RotationToSide(Player.BoardSideType side);

        /// <summary>
        /// Must run before any of the static direction fields are used.
        /// </summary>
        internal static void Init()
        {
            NORTH = new PlayerDestProcNorth();
            SOUTH = new PlayerDestProcSouth();
            EAST = new PlayerDestProcEast();
            WEST = new PlayerDestProcWest();
        }

        /// <summary>
        /// Exact float comparison, so r must be one of the Tile rotation constants; any other value
        /// falls through to South.
        /// </summary>
        public static Player.BoardSideType GetRotationFarSide(float r)
        {
            if (r == Tile.ROT_PLUSX)
                return Player.BoardSideType.East;
            if (r == Tile.ROT_MINUSX)
                return Player.BoardSideType.West;
            if (r == Tile.ROT_MINUSY)
                return Player.BoardSideType.North;

                return Player.BoardSideType.South;
        }

        /// <summary>
        /// Also compares exactly; any value that is not ZERO, ONEEIGHTY or NINETY gives
        /// Vector3.Backward.
        /// </summary>
        public static Vector3 GetRotationVector(float r)
        {
            if (r == Tile.ZERO)
                return Vector3.Right;
            if (r == Tile.ONEEIGHTY)
                return Vector3.Left;
            if (r == Tile.NINETY)
                return Vector3.Forward;
            return Vector3.Backward;
        }

        /// <summary>
        /// The near side is the side opposite the one the rotation faces; unmatched values give
        /// North.
        /// </summary>
        public static Player.BoardSideType GetRotationNearSide(float r)
        {
            if (r == Tile.ZERO)
                return Player.BoardSideType.West;
            if (r == Tile.ONEEIGHTY)
                return Player.BoardSideType.East;
            if (r == Tile.NINETY)
                return Player.BoardSideType.South;
                return Player.BoardSideType.North;
        }




        public abstract string BoardSideToI18NString();


        // using yaw.  since your Forward means winning 
        // these swap Forward<=>Left, or <=> Right, AND
        // preserve names (Left still points to your side)
        public abstract PlayerDestinationProcessor LeftDirectionProcessor();
        public abstract PlayerDestinationProcessor RightDirectionProcessor();
        public abstract PlayerDestinationProcessor BackwardsDirectionProcessor();



        // I know this is a strangely matrixy method to do minimap rotations.
        // I'd rather it not be here, but this was the easiest matrix trick to write.
        public abstract Vector2 MinimapRotateBoardCoords(float baordx, float boardy);


        // given a point on a REALLY 'top down' map, pretending like
        // ALL your units are already ordered to battle, how far
        // does it have to go to win?
        // This give us a 'completion' between 0 and 1.
        public abstract float FractionToTarget(Point boardPt);
    }
}
