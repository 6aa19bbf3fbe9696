using System;
using System.Collections.Generic;
using System.IO;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Detour.Constructions;
using Detour.GamePlay;
using Detour.Graphics;

namespace Detour
{
	/// <summary>
	/// One square of the board, Sc.Board[y][x]. It holds the ground model, its rotation and
	/// owner, an optional construction on top (the artifact), and the per-player path data the
	/// trucks follow. Every visible change is passed on to the local players' tile trackers.
	/// </summary>
	public partial class Tile : DetourBase, LoadStoreI, Sfx.SfxSource
	{
		//==============
		// Rotations
		//==============
		public const float ZERO = 0.0f;
		public const float NINETY = MathHelper.PiOver2;
		public const float ONEEIGHTY = MathHelper.Pi;
		public const float TWOSEVENTY = MathHelper.Pi + MathHelper.PiOver2;

		/// <summary>
		/// A rotation names the board direction it faces: board y grows with world z, and a
		/// rotation about the world y axis by NINETY turns +x into -z, that is -y on the board.
		/// </summary>
		public const float ROT_PLUSX = ZERO;
		public const float ROT_MINUSX = ONEEIGHTY;
		public const float ROT_MINUSY = NINETY;
		public const float ROT_PLUSY = TWOSEVENTY;

		//==============
		// Board constants
		//==============
		public const int DefaultSurfaceHeight = 475;
		public const int DefaultBridgeHeight = 30;
		public const int MinimapTileSize = 64;
		public const float COOLDOWN_AFTER_BOMB = 10.0f;
		public const float COOLDOWN_AFTER_BULLDOZE = 3.0f;
		public const float DEFAULT_SHIELD = 100.0f;
		public const float DEFAULT_GOLDMINE_CAPACITY = 100.0f;

		public static Texture2D TruckIcon;
		public static Texture2D CursorIcon;
		public static Texture2D MineCountIcon;
		public static Texture2D GarageCountIcon;
		public static Texture2D MinimapTileTexture;

		//==============
		// State
		//==============
		private Point _locationBoard;
		private int _groundModelId;
		private float _rotationRads = 0;
		private Player.PlayerPositionType _owner = Player.PlayerPositionType.None;
		private Construction _artifact = null;
		private bool _isBridgeFarEndFlag = false;
		private int _suspendCount = 0;

		public Player.PlayerPositionType SuggestedOwner = Player.PlayerPositionType.None;
		public Player.PlayerPositionType SuggestedTeam = Player.PlayerPositionType.None;
		public bool LockRotation = false;

		public float Cooldown = 0;
		public float EmpCooldown = 0;
		public float GarageCooldown = 0;
		public float ShieldValue = DEFAULT_SHIELD;
		public int TimesHitByTruck = 0;
		public bool HasBeenHitThisCycle = false;
		public bool IsProtectedByTruckBubble = false;
		public Dynamite[] BombSlots = new Dynamite[4];

		public float GoldMineCapacity = DEFAULT_GOLDMINE_CAPACITY;
		public float GoldMineCapacityLeft = DEFAULT_GOLDMINE_CAPACITY;

		public bool NeedsConnectivityChecked = true;
		public bool NeedsOwnershipChecked = true;

		/// <summary>
		/// A new tile is water (model id 0) until a model is set; the scenario builds tiles before
		/// the models are loaded.
		/// </summary>
		public Tile()
		{
			for (int i = 0; i < PathCostToEdge.Length; i++)
			{
				PathCostToEdge[i] = NOPATH;
				PathCostToEdgePredictive[i] = NOPATH;
			}
		}

		public static void LoadResources()
		{
			TruckIcon = Gm.Content.Load<Texture2D>("GUI\\minimap_truck");
			CursorIcon = Gm.Content.Load<Texture2D>("GUI\\minimap_cursor");
			MineCountIcon = Gm.Content.Load<Texture2D>("GUI\\minecount");
			GarageCountIcon = Gm.Content.Load<Texture2D>("GUI\\garagecount");
			MinimapTileTexture = Gm.Content.Load<Texture2D>("GUI\\minimap_tile");
		}

		//====================================
		// Location
		//====================================
		public Point LocationBoard
		{
			get { return _locationBoard; }
			set { _locationBoard = value; }
		}

		public int BoardX
		{
			get { return _locationBoard.X; }
		}

		public int BoardY
		{
			get { return _locationBoard.Y; }
		}

		/// <summary>
		/// The tile centre at ground level; vehicles add their own height on top.
		/// </summary>
		public Vector3 LocationWorld
		{
			get { return new Vector3(BoardToWorld(_locationBoard.X), 0, BoardToWorld(_locationBoard.Y)); }
		}

		public bool IsAdjacentTo(Tile other)
		{
			return Math.Abs(other.BoardX - BoardX) + Math.Abs(other.BoardY - BoardY) == 1;
		}

		public bool IsOnBoardEdge(Player.BoardSideType edge)
		{
			return Sc.IsOnBoardEdge(edge, BoardX, BoardY);
		}

		//====================================
		// Ground model, rotation, artifact
		//====================================
		/// <summary>
		/// A new ground model restores the full shield, so a fresh turret, tunnel or bridge starts
		/// undamaged.
		/// </summary>
		public int GroundModelId
		{
			get { return _groundModelId; }
			set
			{
				if (_groundModelId != value)
				{
					_groundModelId = value;
					ShieldValue = DEFAULT_SHIELD;
					TimesHitByTruck = 0;
					TellAllLocalNonAIPlayersThatTileStateChanged();
				}
			}
		}

		public float RotationRads
		{
			get { return _rotationRads; }
			set
			{
				_rotationRads = FixRotation(value);
				TellAllLocalNonAIPlayersThatTileStateChanged();
			}
		}

		public Construction Artifact
		{
			get { return _artifact; }
			set
			{
				if (_artifact != null && _artifact != value)
				{
					_artifact.Nullify();
				}
				_artifact = value;
				TellAllLocalNonAIPlayersThatTileStateChanged();
			}
		}

		/// <summary>
		/// 0 means no artifact. Setting an id builds a construction for it, or changes the model of
		/// the one in place; setting 0 removes it.
		/// </summary>
		public int ArtifactModelId
		{
			get { return (_artifact == null) ? 0 : _artifact.ModelId; }
			set
			{
				if (value == 0)
				{
					Artifact = null;
				}
				else if (_artifact == null)
				{
					Artifact = new Construction(this, value);
				}
				else
				{
					_artifact.ModelId = value;
					TellAllLocalNonAIPlayersThatTileStateChanged();
				}
			}
		}

		//====================================
		// Ownership
		//====================================
		public Player.PlayerPositionType Owner
		{
			get { return _owner; }
			set
			{
				if (_owner != value)
				{
					_owner = value;
					TellAllLocalNonAIPlayersThatTileStateChanged();
				}
			}
		}

		public Player OwnerPlayer
		{
			get
			{
				if (_owner == Player.PlayerPositionType.None)
				{
					return null;
				}
				return Gm.FindPlayerByPosition(_owner);
			}
		}

		/// <summary>
		/// The owner's side: its team in team games, its own position otherwise, None when unowned.
		/// </summary>
		public Player.PlayerPositionType VirtualOwner
		{
			get
			{
				Player p = OwnerPlayer;
				if (p == null)
				{
					return Player.PlayerPositionType.None;
				}
				return p.VirtualPosition;
			}
		}

		/// <summary>
		/// A null player stands for nobody, so it "owns" the unowned tiles; the editor and the
		/// blueprint previews rely on that.
		/// </summary>
		public bool IsVirtualOwnedBy(Player p)
		{
			return VirtualOwner == ((p == null) ? Player.PlayerPositionType.None : p.VirtualPosition);
		}

		public bool IsOwnedByVirtualOther(Player.PlayerPositionType vpos)
		{
			Player.PlayerPositionType mine = VirtualOwner;
			return mine != Player.PlayerPositionType.None && mine != vpos;
		}

		public bool IsOwnedByOther(Player.PlayerPositionType vpos)
		{
			return IsOwnedByVirtualOther(vpos);
		}

		public bool IsOwned
		{
			get { return _owner != Player.PlayerPositionType.None; }
		}

		public bool IsUnOwned
		{
			get { return _owner == Player.PlayerPositionType.None; }
		}

		public Color OwnerColor
		{
			get
			{
				Player p = OwnerPlayer;
				if (p != null)
				{
					return p.PositionColorColor;
				}
				return Player.PlayerPositionColorValues[(int)_owner];
			}
		}

		/// <summary>
		/// Only the things a player builds carry an owner the editor may set.
		/// </summary>
		public bool CanChangeOwnership
		{
			get { return IsRoadway || IsBridge || IsTunnel || IsAnyTurret || IsDonutShop || IsAddonGarage || IsAddonMine; }
		}

		//====================================
		// State change notification
		//====================================
		public void SuspendStateUpdates()
		{
			_suspendCount++;
		}

		/// <summary>
		/// The last resume tells the players once about everything that changed meanwhile.
		/// </summary>
		public void ResumeStateUpdates()
		{
			if (_suspendCount > 0)
			{
				_suspendCount--;
			}
			TellAllLocalNonAIPlayersThatTileStateChanged();
		}

		public void TellAllLocalNonAIPlayersThatTileStateChanged()
		{
			if (_suspendCount > 0)
			{
				return;
			}
			for (int i = 0; i < Gm.Players.Count; i++)
			{
				Player p = Gm.Players[i];
				if (p.IsLocal && !p.IsAI)
				{
					p.ScenarioTileStateChanged(this, false);
				}
			}
		}

		public void Nullify()
		{
			if (_artifact != null)
			{
				_artifact.Nullify();
				_artifact = null;
			}
			TargetVehicle = null;
			AirShotList.Remove(this);
			for (int i = 0; i < BombSlots.Length; i++)
			{
				BombSlots[i] = null;
			}
		}

		/// <summary>
		/// Called for every tile when a game starts: timers, damage and turret state start fresh.
		/// </summary>
		public void GameStarted()
		{
			Cooldown = 0;
			EmpCooldown = 0;
			GarageCooldown = 0;
			CannonCooldownTimer = 0;
			LaserShotTimer = 0;
			ShieldValue = DEFAULT_SHIELD;
			TimesHitByTruck = 0;
			HasBeenHitThisCycle = false;
			IsProtectedByTruckBubble = false;
			TargetVehicle = null;
			TheCannonState = CannonState.Idle;
			AirShotList.Remove(this);
			GoldMineCapacityLeft = GoldMineCapacity;
		}

		//====================================
		// Sfx source
		//====================================
		public Vector3 SfxSourcePosition(Sfx.SfxItem s)
		{
			return LocationWorld;
		}

		public bool SfxSourceIsPositional()
		{
			return true;
		}

		public void SfxSourceDisposing(Sfx.SfxItem s)
		{
		}

		//====================================
		// Load / Store
		//====================================
		public void Load(ScenarioLoadState st, bool ignored)
		{
			Load(st);
		}

		/// <summary>
		/// Reads one tile record, from its "tile" line up to its "end" line; the caller steps past
		/// the end. Unknown keys are skipped. The owner is read only when the load keeps
		/// ownership.
		/// </summary>
		public void Load(ScenarioLoadState st)
		{
			SuspendStateUpdates();
			st.Next();
			while (st.NotEnd())
			{
				if (st.Iz("model"))
				{
					GroundModelId = st.ParseInt();
				}
				else if (st.Iz("rot"))
				{
					RotationRads = st.ParseFloat();
				}
				else if (st.Iz("owner"))
				{
					if (st.PreserveOwnership)
					{
						Owner = (Player.PlayerPositionType)st.ParseInt();
					}
				}
				else if (st.Iz("suggestedowner"))
				{
					SuggestedOwner = (Player.PlayerPositionType)st.ParseInt();
				}
				else if (st.Iz("suggestedteam"))
				{
					SuggestedTeam = (Player.PlayerPositionType)st.ParseInt();
				}
				else if (st.Iz("lock"))
				{
					LockRotation = st.ParseBoolean();
				}
				else if (st.Iz("capacity"))
				{
					GoldMineCapacity = GoldMineCapacityLeft = st.ParseFloat();
				}
				else if (st.Iz("const"))
				{
					Construction c = new Construction(this);
					st.Next();
					c.Load(st);
					Artifact = c;
				}
				st.Next();
			}
			ResumeStateUpdates();
		}

		/// <summary>
		/// Writes one tile record. The far end of a bridge is not marked: Scenario.Load rebuilds it
		/// from the near end.
		/// </summary>
		public void Store(TextWriter w)
		{
			w.WriteLine("   tile");
			ScenarioLoadState.WriteInt(w, "    model", GroundModelId);
			ScenarioLoadState.WriteFloat(w, "    rot", RotationRads);
			ScenarioLoadState.WriteInt(w, "    owner", (int)Owner, (int)Player.PlayerPositionType.None);
			ScenarioLoadState.WriteInt(w, "    suggestedowner", (int)SuggestedOwner, (int)Player.PlayerPositionType.None);
			ScenarioLoadState.WriteInt(w, "    suggestedteam", (int)SuggestedTeam, (int)Player.PlayerPositionType.None);
			ScenarioLoadState.WriteBoolean(w, "    lock", LockRotation, false);
			ScenarioLoadState.WriteFloat(w, "    capacity", GoldMineCapacity, DEFAULT_GOLDMINE_CAPACITY);
			if (_artifact != null)
			{
				_artifact.Store(w);
			}
			w.WriteLine("   end tile");
		}

		//====================================
		// Rotation helpers
		//====================================
		/// <summary>
		/// Brings an angle into [0, 2 pi). An angle within a thousandth of a quarter turn becomes
		/// that exact constant, so rotations read back from text or summed compare equal.
		/// </summary>
		public static float FixRotation(float rads)
		{
			float full = MathHelper.TwoPi;
			rads = rads % full;
			if (rads < 0)
			{
				rads += full;
			}
			float nearest = ForceRotationToNearestQuadrant(rads);
			float diff = Math.Abs(rads - nearest);
			if (diff < 0.001f || Math.Abs(diff - full) < 0.001f)
			{
				return nearest;
			}
			return rads;
		}

		public static float ForceRotationToNearestQuadrant(float rads)
		{
			float full = MathHelper.TwoPi;
			rads = rads % full;
			if (rads < 0)
			{
				rads += full;
			}
			int quadrant = (int)Math.Round(rads / NINETY) % 4;
			switch (quadrant)
			{
				case 1: return NINETY;
				case 2: return ONEEIGHTY;
				case 3: return TWOSEVENTY;
				default: return ZERO;
			}
		}

		/// <summary>
		/// The board step a rotation faces: ZERO is +x, ONEEIGHTY -x, NINETY -y, anything else +y.
		/// </summary>
		public static Point GetRotationVector(float rads)
		{
			if (rads == ZERO)
			{
				return new Point(1, 0);
			}
			if (rads == ONEEIGHTY)
			{
				return new Point(-1, 0);
			}
			if (rads == NINETY)
			{
				return new Point(0, -1);
			}
			return new Point(0, 1);
		}

		public static Matrix CreateWorldMatrix(int bx, int by)
		{
			return CreateWorldMatrix(bx, by, 0, 0, false);
		}

		public static Matrix CreateWorldMatrix(int bx, int by, float rotation, float height)
		{
			return CreateWorldMatrix(bx, by, rotation, height, false);
		}

		/// <summary>
		/// Places a model on the tile: turned about the vertical axis and raised to height. In the
		/// editor tiles are drawn slightly smaller so the grid shows between them.
		/// </summary>
		public static Matrix CreateWorldMatrix(int bx, int by, float rotation, float height, bool editing)
		{
			Matrix m = Matrix.CreateRotationY(rotation);
			if (editing)
			{
				m = Matrix.CreateScale(0.96f, 1.0f, 0.96f) * m;
			}
			return m * Matrix.CreateTranslation(BoardToWorld(bx), height, BoardToWorld(by));
		}
	}
}
