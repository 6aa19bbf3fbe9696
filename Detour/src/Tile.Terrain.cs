using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;

using PalmEngine.Rendering;

using Detour.GamePlay;
using Detour.Graphics;

namespace Detour
{
	/// <summary>
	/// What stands on the tile: terrain, roads, bridges, buildings and factories, read from the
	/// ground model and the artifact with the DetourModel tests.
	/// </summary>
	public partial class Tile
	{
		/// <summary>
		/// Tiles a factory keeps clear around itself, in tiles on each axis.
		/// </summary>
		public const int FACTORY_ZONE = 1;

		/// <summary>
		/// Tiles a scanner tower watches on each axis, as the fog and nails code use.
		/// </summary>
		public const int SCANNER_RANGE = 4;

		private Model GroundModel
		{
			get
			{
				Model m;
				DetourModel.ModelIDToModel.TryGetValue(_groundModelId, out m);
				return m;
			}
		}

		private Model ArtifactModel
		{
			get
			{
				Model m = null;
				if (_artifact != null)
				{
					DetourModel.ModelIDToModel.TryGetValue(_artifact.ModelId, out m);
				}
				return m;
			}
		}

		//====================================
		// Terrain
		//====================================
		public DetourModel.ModelType ModelType
		{
			get
			{
				Model m = GroundModel;
				return (m == null) ? DetourModel.ModelType.Undefined : (DetourModel.ModelType)m.ModelType;
			}
		}

		public bool IsWater { get { return DetourModel.IsWaterTest(GroundModel); } }
		public bool IsGrass { get { return DetourModel.IsGrassTest(GroundModel); } }
		public bool IsTrees { get { return DetourModel.IsTreesTest(GroundModel); } }
		public bool IsRocky { get { return DetourModel.IsRockyTest(GroundModel); } }
		public bool IsWetlands { get { return DetourModel.IsWetlandsTest(GroundModel); } }
		public bool IsFarm { get { return DetourModel.IsFarmTest(GroundModel); } }
		public bool IsCity { get { return DetourModel.IsCityTest(GroundModel); } }
		public bool IsSuburbia { get { return DetourModel.IsSuburbiaTest(GroundModel); } }
		public bool IsMountain { get { return DetourModel.IsMountainTest(GroundModel); } }
		public bool IsJaggedMountain { get { return DetourModel.IsJaggedMountainTest(GroundModel); } }
		public bool IsTunnel { get { return DetourModel.IsTunnelTest(GroundModel); } }
		public bool IsDonutShop { get { return DetourModel.IsDonutShopTest(GroundModel); } }
		public bool IsAddonGarage { get { return DetourModel.IsAddonGarageTest(GroundModel); } }
		public bool IsAddonMine { get { return DetourModel.IsAddonMineTest(GroundModel); } }
		public bool IsFactory { get { return DetourModel.IsFactoryTest(GroundModel); } }
		public bool IsBrokenFactory { get { return DetourModel.IsBrokenFactoryTest(GroundModel); } }

		public bool IsRoadway
		{
			get
			{
				Model m = GroundModel;
				return m != null && DetourModel.IsRoadwayTest(m);
			}
		}

		//====================================
		// Buildings: turrets stand as an artifact on a turret base
		//====================================
		public bool IsAirTurret
		{
			get { return DetourModel.IsAirTurretTest(ArtifactModel) || DetourModel.IsAirTurretTest(GroundModel); }
		}

		public bool IsGroundTurret
		{
			get { return DetourModel.IsGroundTurretTest(ArtifactModel) || DetourModel.IsGroundTurretTest(GroundModel); }
		}

		public bool IsScannerTower
		{
			get { return DetourModel.IsScannerTowerTest(ArtifactModel) || DetourModel.IsScannerTowerTest(GroundModel); }
		}

		public bool IsAnyTurret
		{
			get { return IsAirTurret || IsGroundTurret || IsScannerTower; }
		}

		public bool IsOnOrNextToAnyTurret
		{
			get
			{
				for (int dy = -1; dy <= 1; dy++)
				{
					for (int dx = -1; dx <= 1; dx++)
					{
						if (Sc.IsOnBoard(BoardX + dx, BoardY + dy) && Sc.Board[BoardY + dy][BoardX + dx].IsAnyTurret)
						{
							return true;
						}
					}
				}
				return false;
			}
		}

		/// <summary>
		/// The obstacles a turret-defense player puts in the trucks' lanes; they take armour
		/// upgrades and are worn down by trucks like turrets.
		/// </summary>
		public bool IsTurretModeRoadblock
		{
			get { return IsRocky || IsMountain || IsJaggedMountain || IsWetlands || IsCity; }
		}

		/// <summary>
		/// What a turret-defense player placed and may bulldoze again.
		/// </summary>
		public bool IsTowerDefensePlacable
		{
			get { return IsAnyTurret || IsTurretModeRoadblock || IsAddonMine; }
		}

		/// <summary>
		/// Turret-defense trucks drive along the odd rows.
		/// </summary>
		public static bool IsTowerDefenseLanePosition(int x, int y)
		{
			return y % 2 == 1;
		}

		public bool HasBomb
		{
			get
			{
				for (int i = 0; i < BombSlots.Length; i++)
				{
					if (BombSlots[i] != null)
					{
						return true;
					}
				}
				return false;
			}
		}

		/// <summary>
		/// The things an EMP visibly switches off.
		/// </summary>
		public bool NeedsEmpCrackle()
		{
			return IsAnyTurret || IsFactory || IsAddonGarage;
		}

		public Truck GetBrakedTruckIf
		{
			get
			{
				for (int i = 0; i < Gm.Players.Count; i++)
				{
					Player p = Gm.Players[i];
					if (!p.TruckBreaksFlag)
					{
						continue;
					}
					for (int j = 0; j < p.Vehicles.Count; j++)
					{
						Truck t = p.Vehicles[j] as Truck;
						if (t != null && t.BoardX == BoardX && t.BoardY == BoardY)
						{
							return t;
						}
					}
				}
				return null;
			}
		}

		//====================================
		// Scanner towers
		//====================================
		public bool IsNearEnemyScannerTower(Player p)
		{
			return IsNearScannerTower(p, false);
		}

		public bool IsNearFriendlyScannerTower(Player p)
		{
			return IsNearScannerTower(p, true);
		}

		private bool IsNearScannerTower(Player p, bool friendly)
		{
			for (int dy = -SCANNER_RANGE; dy <= SCANNER_RANGE; dy++)
			{
				for (int dx = -SCANNER_RANGE; dx <= SCANNER_RANGE; dx++)
				{
					if (!Sc.IsOnBoard(BoardX + dx, BoardY + dy))
					{
						continue;
					}
					Tile t = Sc.Board[BoardY + dy][BoardX + dx];
					if (t.IsScannerTower && t.EmpCooldown <= 0 && t.IsOwned)
					{
						if (friendly == t.IsVirtualOwnedBy(p))
						{
							return true;
						}
					}
				}
			}
			return false;
		}

		//====================================
		// Bridges. A bridge is stored on its near end ("raw"), which carries the bridge model and
		// faces across the middle tile to the far end two tiles away; the far end only carries
		// the far-end flag and the same rotation.
		//====================================
		public bool IsBridgeUndamagedRaw { get { return DetourModel.IsBridgeTest(GroundModel); } }
		public bool IsBridgeDamagedRaw { get { return DetourModel.IsBridgeDamagedTest(GroundModel); } }

		public bool IsBridgeRaw
		{
			get { return IsBridgeUndamagedRaw || IsBridgeDamagedRaw; }
		}

		public bool IsBridgeFarEndFlag
		{
			get { return _isBridgeFarEndFlag; }
			set
			{
				if (_isBridgeFarEndFlag != value)
				{
					_isBridgeFarEndFlag = value;
					TellAllLocalNonAIPlayersThatTileStateChanged();
				}
			}
		}

		public bool IsBridgeFarEnd
		{
			get { return _isBridgeFarEndFlag && !IsBridgeRaw; }
		}

		public bool IsBridge
		{
			get { return IsBridgeRaw || IsBridgeFarEnd; }
		}

		public bool IsBridgeUndamagedFarEnd
		{
			get
			{
				Tile t = IsBridgeFarEnd ? OtherEndOfBridge : null;
				return t != null && t.IsBridgeUndamagedRaw;
			}
		}

		public bool IsBridgeDamagedFarEnd
		{
			get
			{
				Tile t = IsBridgeFarEnd ? OtherEndOfBridge : null;
				return t != null && t.IsBridgeDamagedRaw;
			}
		}

		public bool IsXBridge
		{
			get { return IsBridge && (_rotationRads == ZERO || _rotationRads == ONEEIGHTY); }
		}

		public bool IsYBridge
		{
			get { return IsBridge && (_rotationRads == NINETY || _rotationRads == TWOSEVENTY); }
		}

		/// <summary>
		/// The tile two steps along the rotation, where this near end lands; null off the board.
		/// </summary>
		public Tile OtherEndOfRawBridge
		{
			get
			{
				Point d = GetRotationVector(_rotationRads);
				int x = BoardX + d.X * 2;
				int y = BoardY + d.Y * 2;
				if (!Sc.IsOnBoard(x, y))
				{
					return null;
				}
				return Sc.Board[y][x];
			}
		}

		/// <summary>
		/// The far end for a near end, the near end for a far end, otherwise null.
		/// </summary>
		public Tile OtherEndOfBridge
		{
			get
			{
				if (IsBridgeRaw)
				{
					return OtherEndOfRawBridge;
				}
				if (IsBridgeFarEnd)
				{
					foreach (Point d in Scenario.AdjacentDeltas)
					{
						int x = BoardX + d.X * 2;
						int y = BoardY + d.Y * 2;
						if (Sc.IsOnBoard(x, y))
						{
							Tile t = Sc.Board[y][x];
							if (t.IsBridgeRaw && t.OtherEndOfRawBridge == this)
							{
								return t;
							}
						}
					}
				}
				return null;
			}
		}

		public bool IsUnderABridge
		{
			get { return Sc.IsBridged(BoardX, BoardY); }
		}

		public Tile GetBridgeAbove
		{
			get { return Sc.BridgeOverThis(BoardX, BoardY); }
		}

		/// <summary>
		/// True when this is a bridge end and other is the tile it spans over.
		/// </summary>
		public bool IsOver(Tile other)
		{
			if (!IsBridge)
			{
				return false;
			}
			Tile end = OtherEndOfBridge;
			if (end == null)
			{
				return false;
			}
			return other.BoardX * 2 == BoardX + end.BoardX && other.BoardY * 2 == BoardY + end.BoardY;
		}

		/// <summary>
		/// Too tall, or too important, for a bridge to span.
		/// </summary>
		public bool IsUnBridgable
		{
			get
			{
				return IsMountain || IsJaggedMountain || IsTunnel || IsCity || IsFactory || IsBrokenFactory ||
					IsAnyTurret || IsDonutShop || IsAddonGarage || IsAddonMine || IsBridge;
			}
		}

		//====================================
		// Tunnels
		//====================================
		/// <summary>
		/// A tunnel only connects along its own axis; other tiles connect any way.
		/// </summary>
		public bool AlignsTo(Tile other)
		{
			if (!IsTunnel)
			{
				return true;
			}
			if (_rotationRads == ZERO || _rotationRads == ONEEIGHTY)
			{
				return other.BoardY == BoardY;
			}
			return other.BoardX == BoardX;
		}

		/// <summary>
		/// Whether a tunnel here could join p's road on the neighbour at (dx, dy).
		/// </summary>
		public bool IsTunnelConnectable(Player p, int dx, int dy)
		{
			return Sc.IsOwnerRoadConnected(p, BoardX + dx, BoardY + dy, BoardX, BoardY, true);
		}

		//====================================
		// Factories. A factory stands on an edge tile and takes the next tile along the edge as
		// well (north edge: -x, south: +x, east: -y, west: +y); its door opens into the board.
		//====================================
		public bool IsFactoryGarage
		{
			get { return IsFactory || (_artifact != null && _artifact.IsFactory); }
		}

		public bool IsFactoryBrokenGarage
		{
			get { return IsBrokenFactory; }
		}

		private Point FactoryInwardStep
		{
			get
			{
				if (IsOnBoardEdge(Player.BoardSideType.North))
				{
					return new Point(0, 1);
				}
				if (IsOnBoardEdge(Player.BoardSideType.South))
				{
					return new Point(0, -1);
				}
				if (IsOnBoardEdge(Player.BoardSideType.East))
				{
					return new Point(-1, 0);
				}
				return new Point(1, 0);
			}
		}

		public Tile OtherFactoryTile
		{
			get
			{
				Point d;
				if (IsOnBoardEdge(Player.BoardSideType.North))
				{
					d = new Point(-1, 0);
				}
				else if (IsOnBoardEdge(Player.BoardSideType.South))
				{
					d = new Point(1, 0);
				}
				else if (IsOnBoardEdge(Player.BoardSideType.East))
				{
					d = new Point(0, -1);
				}
				else
				{
					d = new Point(0, 1);
				}
				return Sc.Board[BoardY + d.Y][BoardX + d.X];
			}
		}

		/// <summary>
		/// The tile a factory's trucks drive out onto.
		/// </summary>
		public bool IsInFrontOfFactoryGarage
		{
			get
			{
				foreach (Point d in Scenario.AdjacentDeltas)
				{
					int x = BoardX + d.X;
					int y = BoardY + d.Y;
					if (Sc.IsOnBoard(x, y))
					{
						Tile f = Sc.Board[y][x];
						if (f.IsFactoryGarage)
						{
							Point step = f.FactoryInwardStep;
							if (x + step.X == BoardX && y + step.Y == BoardY)
							{
								return true;
							}
						}
					}
				}
				return false;
			}
		}

		public bool IsInFrontOfMyFactoryGarage(Player p)
		{
			return p != null && p.FactoryInFrontTile == this;
		}

		public bool IsTooNearAnyFactory()
		{
			return IsTooNearFactory(null, false);
		}

		public bool IsTooNearEnemyFactory(Player p)
		{
			return IsTooNearEnemyFactory((p == null) ? Player.PlayerPositionType.None : p.VirtualPosition);
		}

		/// <summary>
		/// Near a factory that belongs to another side; unowned factories are nobody's enemy.
		/// </summary>
		public bool IsTooNearEnemyFactory(Player.PlayerPositionType vpos)
		{
			return IsTooNearFactory((Player.PlayerPositionType?)vpos, true);
		}

		private bool IsTooNearFactory(Player.PlayerPositionType? vpos, bool enemyOnly)
		{
			int reach = FACTORY_ZONE + 1;
			for (int dy = -reach; dy <= reach; dy++)
			{
				for (int dx = -reach; dx <= reach; dx++)
				{
					if (!Sc.IsOnBoard(BoardX + dx, BoardY + dy))
					{
						continue;
					}
					Tile f = Sc.Board[BoardY + dy][BoardX + dx];
					if (!f.IsFactoryGarage)
					{
						continue;
					}
					if (enemyOnly && !f.IsOwnedByVirtualOther(vpos.Value))
					{
						continue;
					}
					if (IsWithinFactoryZone(f))
					{
						return true;
					}
				}
			}
			return false;
		}

		private bool IsWithinFactoryZone(Tile f)
		{
			if (Math.Abs(f.BoardX - BoardX) <= FACTORY_ZONE && Math.Abs(f.BoardY - BoardY) <= FACTORY_ZONE)
			{
				return true;
			}
			Tile other = f.OtherFactoryTile;
			return Math.Abs(other.BoardX - BoardX) <= FACTORY_ZONE && Math.Abs(other.BoardY - BoardY) <= FACTORY_ZONE;
		}
	}
}
