using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;

using Detour.Constructions;
using Detour.Graphics;

namespace Detour
{
	/// <summary>
	/// Roads: passability, the connectivity and ownership checks Scenario runs over flagged tiles,
	/// and the per-player path data (cost to the target edge and the step to take) trucks follow.
	/// </summary>
	public partial class Tile
	{
		/// <summary>
		/// The step a path takes from this tile: one tile along an axis, over a bridge to its
		/// other end, through a tunnel still to be dug (predicted paths), or off the target edge.
		/// </summary>
		public enum PathFlagType
		{
			NONE,
			EDGE,
			PX,
			MX,
			PY,
			MY,
			BRIDGE_PX,
			BRIDGE_MX,
			BRIDGE_PY,
			BRIDGE_MY,
			TUNNEL_X,
			TUNNEL_Y
		}

		/// <summary>
		/// Path cost meaning "no way to the edge". Costs stay below it; Scenario caps scrolled
		/// costs at this value.
		/// </summary>
		public const int NOPATH = 10000;

		public const int ROAD_COST = 10;
		public const int BUILD_COST = 20;
		public const int DIG_COST = 40;
		public const int BOMB_COST = 60;
		public const int BRIDGE_COST = 50;

		private static readonly int PositionCount = Enum.GetValues(typeof(Player.PlayerPositionType)).Length;

		/// <summary>
		/// Indexed by player position. The actual values follow built road only; the predictive
		/// values also cross ground that could still be built on.
		/// </summary>
		public int[] PathCostToEdge = new int[PositionCount];
		public int[] PathCostToEdgePredictive = new int[PositionCount];
		public PathFlagType[] PathFlag = new PathFlagType[PositionCount];
		public PathFlagType[] PathPredictedFlag = new PathFlagType[PositionCount];

		/// <summary>
		/// Seconds a vehicle takes to cross this tile, handed out with each path point.
		/// </summary>
		public float PathTime = 1.0f;

		//====================================
		// Passability
		//====================================
		/// <summary>
		/// Anything a truck drives on: road, tunnel, either bridge end, garage, mine.
		/// </summary>
		public bool IsPassableRoadway()
		{
			return IsRoadway || IsTunnel || IsBridge || IsAddonGarage || IsAddonMine;
		}

		public bool IsPassableRoadway(Player owner)
		{
			return IsPassableRoadwayVirtual(owner);
		}

		public bool IsPassableRoadwayVirtual(Player owner)
		{
			return IsPassableRoadway() && IsVirtualOwnedBy(owner);
		}

		/// <summary>
		/// Scenario keeps the tile under a bridge apart with IsOver; a bridge end itself must stay
		/// passable here, or no road could join it, so this is the same set as IsPassableRoadway.
		/// </summary>
		public bool IsPassableRoadwayNotIncludingBridge()
		{
			return IsPassableRoadway();
		}

		public bool IsPassableRoadwayNotIncludingBridgeVirtual(Player owner)
		{
			return IsPassableRoadwayNotIncludingBridge() && IsVirtualOwnedBy(owner);
		}

		/// <summary>
		/// A bombed or bulldozed tile cannot be built on again until its cooldown has run out.
		/// </summary>
		public bool IsCool(Player.PlayerPositionType pos)
		{
			return Cooldown <= 0;
		}

		/// <summary>
		/// Cost for the side vpos to get a road across this tile, NOPATH when it cannot. Only the
		/// predictive cost counts work still to do (digging a tunnel, clearing rocks, bombing a
		/// city).
		/// </summary>
		public int MovementCost(Player.PlayerPositionType vpos, bool predictive)
		{
			if (!IsCool(vpos))
			{
				return NOPATH;
			}
			if (IsPassableRoadway())
			{
				if (VirtualOwner == vpos)
				{
					return ROAD_COST;
				}
				if (IsUnOwned)
				{
					return BUILD_COST;
				}
				return NOPATH;
			}
			// No road can be built in another side's factory zone (Scenario.IsRoadable).
			if (IsTooNearEnemyFactory(vpos))
			{
				return NOPATH;
			}
			if (IsGrass || IsTrees || IsWetlands || IsFarm)
			{
				return BUILD_COST;
			}
			if (predictive)
			{
				if (IsMountain || IsRocky)
				{
					return DIG_COST;
				}
				if (IsCity)
				{
					return BOMB_COST;
				}
			}
			return NOPATH;
		}

		public int PathCostToEdgeForOwner(Player owner, bool predictive)
		{
			if (owner == null)
			{
				return NOPATH;
			}
			int i = (int)owner.PlayerPosition;
			return predictive ? PathCostToEdgePredictive[i] : PathCostToEdge[i];
		}

		//====================================
		// Connectivity and ownership checks
		//====================================
		public void NeedsOwnershipAndConnectivityChecked()
		{
			NeedsOwnershipChecked = true;
			NeedsConnectivityChecked = true;
		}

		/// <summary>
		/// Flags this tile and everything within two tiles (a bridge reaches that far), and the
		/// other end of a bridge, for the next checks; paths need recomputing too.
		/// </summary>
		public void FlagCheckForNeighborsNearAndFar()
		{
			for (int dy = -2; dy <= 2; dy++)
			{
				for (int dx = -2; dx <= 2; dx++)
				{
					if (Sc.IsOnBoard(BoardX + dx, BoardY + dy))
					{
						Sc.Board[BoardY + dy][BoardX + dx].NeedsOwnershipAndConnectivityChecked();
					}
				}
			}
			Tile other = OtherEndOfBridge;
			if (other != null)
			{
				other.NeedsOwnershipAndConnectivityChecked();
			}
			Sc.ClearAllCheckFlags();
		}

		/// <summary>
		/// Picks the road piece and rotation that fit the neighbours, with a roadblock on a dead
		/// end. Returns true when the tile had to change.
		/// </summary>
		public bool CalcTileRoadConnectivity()
		{
			NeedsConnectivityChecked = false;
			if (!IsRoadway || IsSuburbia)
			{
				return false;
			}
			Scenario.ModelIdAndRotation miar = Sc.CalcRoadTileIdAndRotation(OwnerPlayer, BoardX, BoardY, false);
			bool hasRoadblock = _artifact != null && _artifact.ModelId == DetourModel.RoadblockModel.ModelId;
			if (miar.ModelId == GroundModelId && miar.Rotation == RotationRads && miar.NeedsRoadblock == hasRoadblock)
			{
				return false;
			}
			SuspendStateUpdates();
			GroundModelId = miar.ModelId;
			RotationRads = miar.Rotation;
			if (miar.NeedsRoadblock)
			{
				Artifact = new Construction(this, DetourModel.RoadblockModel.ModelId);
				Artifact.RotationRads = miar.Rotation;
				Artifact.VertOffset = 70f;
			}
			else if (hasRoadblock)
			{
				Artifact = null;
			}
			ResumeStateUpdates();
			return true;
		}

		/// <summary>
		/// Keeps derived ownership true: a bridge's far end belongs to its near end's owner, an
		/// unowned garage or mine to the road joined to it (its taker's stats and script hear of it), and a tile holding nothing ownable
		/// belongs to nobody. Returns true when the owner changed.
		/// </summary>
		public bool CalcTileOwnership()
		{
			NeedsOwnershipChecked = false;
			Player.PlayerPositionType owner = Owner;
			if (IsBridgeFarEnd)
			{
				Tile near = OtherEndOfBridge;
				if (near != null)
				{
					owner = near.Owner;
				}
			}
			else if (!CanChangeOwnership && !IsFactoryGarage)
			{
				owner = Player.PlayerPositionType.None;
			}
			else if ((IsAddonGarage || IsAddonMine) && IsUnOwned)
			{
				foreach (Point d in Scenario.AdjacentDeltas)
				{
					if (Sc.IsOnBoard(BoardX + d.X, BoardY + d.Y) && Sc.Board[BoardY + d.Y][BoardX + d.X].IsRoadway)
					{
						owner = Sc.Board[BoardY + d.Y][BoardX + d.X].Owner;
					}
				}
			}
			if (owner == Owner)
			{
				return false;
			}
			// The taker of a garage or mine counts a mine among those acquired; a player's
			// connection moves a challenge's script on.
			Player taker = IsUnOwned && (IsAddonGarage || IsAddonMine) ? Gm.FindPlayerByPosition(owner) : null;
			if (taker != null)
			{
				if (IsAddonMine)
					taker.Stats.GoldminesAcquired.Add(this);
				if (!taker.IsAI)
					Tutorial.Script.FireTrigger(IsAddonMine ? Tutorial.Script.TriggerId.PlayerConnectToGoldMine : Tutorial.Script.TriggerId.PlayerConnectToGarage);
			}
			Owner = owner;
			FlagCheckForNeighborsNearAndFar();
			return true;
		}

		//====================================
		// Path data
		//====================================
		/// <summary>
		/// Recomputes p's path data when the board changed since the last time (Scenario's
		/// IsDamaged flags, raised by every board change).
		/// </summary>
		public static void UpdatePathCosts(Player p)
		{
			int i = (int)p.PlayerPosition;
			if (i >= Sc.IsDamaged.Length)
			{
				return;
			}
			if (Sc.IsDamaged[i])
			{
				Sc.IsDamaged[i] = false;
				Sc.IsDamagedPredictive[i] = true;
				CalcPathCosts(p, false);
			}
			if (Sc.IsDamagedPredictive[i])
			{
				Sc.IsDamagedPredictive[i] = false;
				CalcPathCosts(p, true);
			}
		}

		/// <summary>
		/// Cheapest cost from every tile to p's target edge, worked back from the edge (cost 0
		/// there). Actual paths follow p's own connected road and bridges; predictive paths cross
		/// any tile MovementCost allows, marking mountains as tunnels to dig, and span water with
		/// bridges to build.
		/// </summary>
		public static void CalcPathCosts(Player p, bool predictive)
		{
			int pos = (int)p.PlayerPosition;
			int w = Sc.WidthInTiles;
			int h = Sc.HeightInTiles;
			int[] cost = new int[w * h];
			SortedSet<long> open = new SortedSet<long>();
			for (int y = 0; y < h; y++)
			{
				for (int x = 0; x < w; x++)
				{
					Tile t = Sc.Board[y][x];
					int c = NOPATH;
					if (p.PlayerTargetProcessor.IsOnTargetEdge(x, y) && t.PathStepCost(p, predictive) < NOPATH)
					{
						c = 0;
						open.Add((long)y * w + x);
					}
					cost[y * w + x] = c;
					t.SetPath(pos, predictive, c, c == 0 ? PathFlagType.EDGE : PathFlagType.NONE);
				}
			}
			while (open.Count > 0)
			{
				long best = open.Min;
				open.Remove(best);
				int bi = (int)(best & 0xffffffff);
				Tile b = Sc.Board[bi / w][bi % w];
				foreach (Point d in Scenario.AdjacentDeltas)
				{
					int ax = b.BoardX - d.X;
					int ay = b.BoardY - d.Y;
					if (!Sc.IsOnBoard(ax, ay))
					{
						continue;
					}
					Tile a = Sc.Board[ay][ax];
					// A bridge still to be built over water: its near end two tiles back, not yet road,
					// carries the BRIDGE flag BuildRoadRule builds from.
					int nx = b.BoardX - 2 * d.X;
					int ny = b.BoardY - 2 * d.Y;
					if (predictive && a.IsWater && Sc.IsOnBoard(nx, ny) && !Sc.Board[ny][nx].IsPassableRoadway() &&
						Sc.IsBridgeable(p, nx, ny, FixRotation((float)Math.Atan2(-d.Y, d.X))))
					{
						Relax(p, pos, predictive, cost, open, Sc.Board[ny][nx], cost[bi] + BRIDGE_COST, StepFlag(d.X, d.Y, true));
					}
					if (predictive ? !a.CanStepPredicted(p, b) : !Sc.IsOwnerRoadConnected(p, ax, ay, b.BoardX, b.BoardY, false))
					{
						continue;
					}
					PathFlagType flag = StepFlag(d.X, d.Y, false);
					if (predictive && a.IsMountain)
					{
						flag = (d.X != 0) ? PathFlagType.TUNNEL_X : PathFlagType.TUNNEL_Y;
					}
					Relax(p, pos, predictive, cost, open, a, cost[bi], flag);
				}
				Tile other = b.OtherEndOfBridge;
				if (other != null && other.IsVirtualOwnedBy(p))
				{
					Relax(p, pos, predictive, cost, open, other, cost[bi], StepFlag(b.BoardX - other.BoardX, b.BoardY - other.BoardY, true));
				}
			}
		}

		private static void Relax(Player p, int pos, bool predictive, int[] cost, SortedSet<long> open, Tile a, int bCost, PathFlagType flag)
		{
			int step = a.PathStepCost(p, predictive);
			if (step >= NOPATH)
			{
				return;
			}
			int w = Sc.WidthInTiles;
			int ai = a.BoardY * w + a.BoardX;
			int c = bCost + step;
			if (c < cost[ai] && c < NOPATH)
			{
				open.Remove(((long)cost[ai] << 32) | (uint)ai);
				cost[ai] = c;
				open.Add(((long)c << 32) | (uint)ai);
				a.SetPath(pos, predictive, c, flag);
			}
		}

		private int PathStepCost(Player p, bool predictive)
		{
			int c;
			if (predictive)
			{
				c = MovementCost(p.VirtualPosition, true);
			}
			else
			{
				c = IsPassableRoadwayVirtual(p) ? ROAD_COST : NOPATH;
			}
			if (c < NOPATH && p.TileTrackers != null)
			{
				c += p.TileTrackers[BoardY][BoardX].ExtraMovementCost;
			}
			return c;
		}

		/// <summary>
		/// A predicted step must not leave a donut shop sideways or cross under a bridge end.
		/// </summary>
		private bool CanStepPredicted(Player p, Tile to)
		{
			if (IsOver(to) || to.IsOver(this))
			{
				return false;
			}
			if (IsPassableRoadwayVirtual(p) && to.IsPassableRoadwayVirtual(p))
			{
				return Sc.IsOwnerRoadConnected(p, BoardX, BoardY, to.BoardX, to.BoardY, false);
			}
			return true;
		}

		private void SetPath(int pos, bool predictive, int cost, PathFlagType flag)
		{
			if (predictive)
			{
				PathCostToEdgePredictive[pos] = cost;
				PathPredictedFlag[pos] = flag;
			}
			else
			{
				PathCostToEdge[pos] = cost;
				PathFlag[pos] = flag;
			}
		}

		private static PathFlagType StepFlag(int dx, int dy, bool bridge)
		{
			if (dx > 0)
			{
				return bridge ? PathFlagType.BRIDGE_PX : PathFlagType.PX;
			}
			if (dx < 0)
			{
				return bridge ? PathFlagType.BRIDGE_MX : PathFlagType.MX;
			}
			if (dy > 0)
			{
				return bridge ? PathFlagType.BRIDGE_PY : PathFlagType.PY;
			}
			return bridge ? PathFlagType.BRIDGE_MY : PathFlagType.MY;
		}
	}
}
