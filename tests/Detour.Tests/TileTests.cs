/*
 * Tests tile geometry and board rules on a fresh 5 by 5 empty board: rotation helpers, road piece
 * shapes, roadability, path costs, bridge linking and ownership, and the text record of a tile and
 * of a whole map. The constructor resets the shared local gamer to position One aiming North and
 * turns editing off before each test, because the board and player are shared across the "Game"
 * collection. Settle runs the scenario's ownership and connectivity passes until they report
 * nothing more to do. Tests call it after every edit, so piece shapes and owners are checked in a
 * stable state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Detour.Graphics;
using Microsoft.Xna.Framework;
using Xunit;

namespace Detour.Tests
{
    [Collection("Game")]
    public class TileTests
    {
        readonly Player p;
        readonly Scenario sc;

        public TileTests(GameFixture fixture)
        {
            p = DetourBase.Gm.ALocalGamer;
            p.PlayerPosition = Player.PlayerPositionType.One;
            p.PlayerTarget = Player.BoardSideType.North;
            // Set to null so no factory tile set is left over from an earlier test.
            p.FactoryTileRawSet = null;
            sc = DetourBase.Sc;
            DetourBase.Gm.IsEditing = false;
            sc.SetupEmptyBoard(5, 5);
        }

        /// <summary>
        /// The board is stored row first, Board[y][x], so T takes x and y and swaps them for the
        /// lookup.
        /// </summary>
        Tile T(int x, int y) { return sc.Board[y][x]; }

        void Settle()
        {
            // Each pass is repeated while it returns true, capped at 20 rounds; ownership is
            // settled first, then road connectivity.
            for (int i = 0; i < 20 && sc.EnsureConnectedOwnership(); i++) { }
            for (int i = 0; i < 20 && sc.EnsureValidRoadConnectivity(); i++) { }
        }

        // ---------- rotation helpers ----------

        [Fact]
        public void FixRotationNormalisesAndSnapsToQuarterTurns()
        {
            // FixRotation wraps an angle into one turn: minus ninety degrees becomes 270, 180 plus
            // 90 becomes 270, and a full turn becomes zero.
            Assert.Equal(Tile.TWOSEVENTY, Tile.FixRotation(-Tile.NINETY));
            Assert.Equal(Tile.TWOSEVENTY, Tile.FixRotation(Tile.ONEEIGHTY + Tile.NINETY));
            Assert.Equal(Tile.ZERO, Tile.FixRotation(MathHelper.TwoPi));
            // A quarter turn written as text and read back compares equal again.
            Assert.Equal(Tile.NINETY, Tile.FixRotation(float.Parse(Tile.NINETY.ToString(), System.Globalization.CultureInfo.InvariantCulture)));
            Assert.Equal(0.5f, Tile.FixRotation(0.5f));
            // 1.2 rad lies about 0.37 from a quarter turn (about 1.571) but 1.2 from zero, so it
            // goes to NINETY; -0.3 rad is nearest zero.
            Assert.Equal(Tile.NINETY, Tile.ForceRotationToNearestQuadrant(1.2f));
            Assert.Equal(Tile.ZERO, Tile.ForceRotationToNearestQuadrant(-0.3f));
        }

        [Fact]
        public void RotationsFaceTheDirectionsTheBoardUses()
        {
            // Rotations map to unit steps on the board; ROT_MINUSY steps toward y 0 and its far
            // side is North, so North is the y 0 edge.
            Assert.Equal(new Point(1, 0), Tile.GetRotationVector(Tile.ROT_PLUSX));
            Assert.Equal(new Point(-1, 0), Tile.GetRotationVector(Tile.ROT_MINUSX));
            Assert.Equal(new Point(0, 1), Tile.GetRotationVector(Tile.ROT_PLUSY));
            Assert.Equal(new Point(0, -1), Tile.GetRotationVector(Tile.ROT_MINUSY));
            Assert.Equal(Player.BoardSideType.East, PlayerDestinationProcessor.GetRotationFarSide(Tile.ROT_PLUSX));
            Assert.Equal(Player.BoardSideType.North, PlayerDestinationProcessor.GetRotationFarSide(Tile.ROT_MINUSY));
        }

        // ---------- placing and removing road ----------

        [Fact]
        public void RoadPiecesFollowTheirNeighbours()
        {
            // An L of road: three tiles along y 1, then a turn down to (3,2). Each end piece faces
            // away from its one neighbour, so (1,1) gets ROT_MINUSX and (3,2) gets ROT_PLUSY, and
            // only the assertions on (1,1) check for a roadblock on top.
            sc.AddRoad(p.GamerTag, 1, 1);
            sc.AddRoad(p.GamerTag, 2, 1);
            sc.AddRoad(p.GamerTag, 3, 1);
            sc.AddRoad(p.GamerTag, 3, 2);
            Settle();

            Assert.Equal(DetourModel.RoadEndModel.ModelId, T(1, 1).GroundModelId);
            Assert.Equal(Tile.ROT_MINUSX, T(1, 1).RotationRads);
            Assert.Equal(DetourModel.RoadblockModel.ModelId, T(1, 1).ArtifactModelId);
            // The straight piece may be either of two models, so both are accepted.
            Assert.True(T(2, 1).GroundModelId == DetourModel.RoadStraightModel.ModelId || T(2, 1).GroundModelId == DetourModel.RoadStraightModel2.ModelId);
            Assert.Equal(DetourModel.RoadTurnModel.ModelId, T(3, 1).GroundModelId);
            Assert.Equal(DetourModel.RoadEndModel.ModelId, T(3, 2).GroundModelId);
            Assert.Equal(Tile.ROT_PLUSY, T(3, 2).RotationRads);
            Assert.Equal(Player.PlayerPositionType.One, T(3, 2).Owner);
        }

        [Fact]
        public void RemovingRoadReshapesTheNeighbours()
        {
            sc.AddRoad(p.GamerTag, 1, 1);
            sc.AddRoad(p.GamerTag, 2, 1);
            sc.AddRoad(p.GamerTag, 3, 1);
            Settle();
            // Clearing the middle tile leaves two single road tiles; each turns into a lone piece,
            // and (1,1) loses its roadblock, shown by artifact id 0.
            sc.ClearTileToGrass(p, 2, 1);
            Settle();

            Assert.True(T(2, 1).IsGrass);
            Assert.Equal(Player.PlayerPositionType.None, T(2, 1).Owner);
            Assert.Equal(DetourModel.RoadLoneModel.ModelId, T(1, 1).GroundModelId);
            Assert.Equal(DetourModel.RoadLoneModel.ModelId, T(3, 1).GroundModelId);
            Assert.Equal(0, T(1, 1).ArtifactModelId);
        }

        [Fact]
        public void GrassIsRoadableOnlyNextToOwnRoadAndNotWhileCooling()
        {
            // Road on the bottom row at (2,4); (2,3) touches it, (0,0) touches no road.
            sc.AddRoad(p.GamerTag, 2, 4);
            Settle();
            Assert.True(sc.IsRoadable(p, 2, 3));
            Assert.False(sc.IsRoadable(p, 0, 0));
            // The same tile, still next to road, is refused while its cooldown is set to the
            // after-bulldoze value.
            T(2, 3).Cooldown = Tile.COOLDOWN_AFTER_BULLDOZE;
            Assert.False(sc.IsRoadable(p, 2, 3));
        }

        // ---------- connectivity, ownership and paths ----------

        [Fact]
        public void PathCostsLeadAlongOwnRoadToTheTargetEdge()
        {
            // A column of road at x 2 running from y 0 to y 4 reaches the North target edge at y
            // 0.
            for (int y = 0; y < 5; y++)
                sc.AddRoad(p.GamerTag, 2, y);
            Settle();
            Tile.CalcPathCosts(p, false);
            int pos = (int)p.PlayerPosition;

            // Costs count up from the edge: (2,0) is 0 and flagged EDGE, and (2,4) costs more than
            // (2,3), while grass at (0,4) has no path.
            Assert.Equal(0, T(2, 0).PathCostToEdge[pos]);
            Assert.Equal(Tile.PathFlagType.EDGE, T(2, 0).PathFlag[pos]);
            Assert.Equal(Tile.PathFlagType.MY, T(2, 4).PathFlag[pos]);
            Assert.True(T(2, 4).PathCostToEdge[pos] > T(2, 3).PathCostToEdge[pos]);
            Assert.Equal(Tile.NOPATH, T(0, 4).PathCostToEdge[pos]);

            LinkedList<PathPoint> path = new LinkedList<PathPoint>();
            // The path from (2,4) follows the column and ends on the edge tile (2,0).
            sc.FindBestPathActual(p.PlayerPosition, 2, 4, 10, path);
            Assert.Equal(new Point(2, 0), path.Last.Value.Pt);

            // Clearing (2,2) cuts the column, so after recalculation (2,4) has no path to the
            // edge.
            sc.ClearTileToGrass(p, 2, 2);
            Settle();
            Tile.CalcPathCosts(p, false);
            Assert.Equal(Tile.NOPATH, T(2, 4).PathCostToEdge[pos]);
        }

        [Fact]
        public void BridgeFarEndTakesTheNearEndsOwnerAndBareGroundLosesIt()
        {
            // A bridge at (0,2) facing +X, with its far end flagged at (2,2); (4,4) is given an
            // owner without any road under it.
            Tile near = T(0, 2);
            near.GroundModelId = DetourModel.BridgeModel.ModelId;
            near.RotationRads = Tile.ROT_PLUSX;
            near.Owner = Player.PlayerPositionType.One;
            T(2, 2).IsBridgeFarEndFlag = true;
            T(4, 4).Owner = Player.PlayerPositionType.One;
            // Every tile is marked for both checks so that Settle's passes visit the whole board,
            // not only tiles touched by edits.
            sc.MarkAllForConnectivityCheck();
            foreach (Tile[] row in sc.Board)
                foreach (Tile t in row)
                    t.NeedsOwnershipChecked = true;
            Settle();

            // Linking pairs the two ends both ways and marks (1,2) between them as under the
            // bridge; the far end takes the near end's owner, and the bare tile at (4,4) loses its
            // owner.
            Assert.Same(T(2, 2), near.OtherEndOfBridge);
            Assert.Same(near, T(2, 2).OtherEndOfBridge);
            Assert.True(T(1, 2).IsUnderABridge);
            Assert.True(near.IsOver(T(1, 2)));
            Assert.Equal(Player.PlayerPositionType.One, T(2, 2).Owner);
            Assert.Equal(Player.PlayerPositionType.None, T(4, 4).Owner);
        }

        // ---------- the tile record ----------

        [Fact]
        public void TileRecordRoundTripsThroughStoreAndLoad()
        {
            // A mine tile with an owner, a suggested owner, a capacity and a rotated, raised
            // roadblock, so that each field of the record is written.
            Tile t = T(1, 3);
            t.GroundModelId = DetourModel.MineModel.ModelId;
            t.RotationRads = Tile.TWOSEVENTY;
            t.Owner = Player.PlayerPositionType.One;
            t.SuggestedOwner = Player.PlayerPositionType.Two;
            t.GoldMineCapacity = 250;
            t.Artifact = new Constructions.Construction(t, DetourModel.RoadblockModel.ModelId);
            t.Artifact.RotationRads = Tile.NINETY;
            t.Artifact.VertOffset = 70;

            StringWriter w = new StringWriter();
            t.Store(w);

            Tile back = ReadTile(w.ToString(), true);
            Assert.Equal(t.GroundModelId, back.GroundModelId);
            Assert.Equal(t.RotationRads, back.RotationRads);
            Assert.Equal(t.Owner, back.Owner);
            Assert.Equal(t.SuggestedOwner, back.SuggestedOwner);
            Assert.Equal(250f, back.GoldMineCapacity);
            // The capacity left after loading equals the full stored capacity of 250.
            Assert.Equal(250f, back.GoldMineCapacityLeft);
            Assert.Equal(t.ArtifactModelId, back.ArtifactModelId);
            Assert.Equal(Tile.NINETY, back.Artifact.RotationRads);
            Assert.Equal(70f, back.Artifact.VertOffset);

            // Ownership is only kept when the load asks for it.
            Assert.Equal(Player.PlayerPositionType.None, ReadTile(w.ToString(), false).Owner);
        }

        /// <summary>
        /// The board location is set to the stored tile's (1,3) before Load; AtAnEnd checks that
        /// the record was read to its end with nothing left over.
        /// </summary>
        Tile ReadTile(string text, bool preserveOwnership)
        {
            ScenarioLoadState st = new ScenarioLoadState(new StringReader(text));
            st.PreserveOwnership = preserveOwnership;
            Tile t = new Tile();
            t.LocationBoard = new Point(1, 3);
            t.Load(st);
            Assert.True(st.AtAnEnd());
            return t;
        }

        [Fact]
        public void SavedMapLoadsBackIntoAnEqualBoard()
        {
            // A map with road, a city, a mountain turned 180 degrees and a linked bridge is saved,
            // described, loaded back onto the same board and described again.
            sc.AddRoad(p.GamerTag, 2, 3);
            sc.AddRoad(p.GamerTag, 2, 4);
            T(0, 0).GroundModelId = DetourModel.CityModel.ModelId;
            T(4, 0).GroundModelId = DetourModel.MountainModel.ModelId;
            T(4, 0).RotationRads = Tile.ONEEIGHTY;
            Tile near = T(0, 2);
            near.GroundModelId = DetourModel.BridgeModel.ModelId;
            near.RotationRads = Tile.ROT_PLUSX;
            T(2, 2).IsBridgeFarEndFlag = true;
            T(2, 2).RotationRads = Tile.ROT_PLUSX;
            Settle();

            StringWriter w = new StringWriter();
            sc.Store(w);
            string saved = w.ToString();
            string[] before = Describe();

            ScenarioLoadState st = new ScenarioLoadState(new StringReader(saved));
            st.PreserveOwnership = true;
            sc.Load(st, true);

            Assert.Equal(5, sc.WidthInTiles);
            Assert.Equal(5, sc.HeightInTiles);
            Assert.Equal(before, Describe());
        }

        /// <summary>
        /// One string per tile in row order, holding its ground model, rotation, owner, artifact
        /// and bridge far-end flag; equal arrays mean these fields match tile for tile.
        /// </summary>
        string[] Describe()
        {
            List<string> d = new List<string>();
            for (int y = 0; y < sc.HeightInTiles; y++)
                for (int x = 0; x < sc.WidthInTiles; x++)
                {
                    Tile t = T(x, y);
                    d.Add(x + "," + y + " " + t.GroundModelId + " " + t.RotationRads + " " + t.Owner + " " + t.ArtifactModelId + " " + t.IsBridgeFarEnd);
                }
            return d.ToArray();
        }
    }
}
