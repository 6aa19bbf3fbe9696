using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Detour.Communicators;
using Detour.GamePlay;
using Detour.Graphics;

namespace Detour
{
	/// <summary>
	/// Per-frame work: timers counting down, and the turrets. Outside turret defense a ground
	/// turret shells enemy trucks and an air turret lasers enemy bombs in range; turret defense
	/// drives its turrets itself (TowerDefenseAI) and only uses the timers and state here.
	/// Also the tile's square on the minimap.
	/// </summary>
	public partial class Tile
	{
		public enum CannonState
		{
			Idle,
			Aim,
			Fire
		}

		/// <summary>
		/// Air turrets whose laser is showing; the beams are drawn from this list.
		/// </summary>
		public static List<Tile> AirShotList = new List<Tile>();

		public const int TURRET_BASE_RANGE = 2;
		public const float TURRET_RELOAD_SECONDS = 4.0f;
		public const float LASER_SHOT_SECONDS = 0.25f;
		public const float SLEW_RADS_PER_SECOND = MathHelper.Pi;

		public CannonState TheCannonState = CannonState.Idle;
		public Vehicle TargetVehicle = null;
		public float CannonCooldownTimer = 0;
		public float LaserShotTimer = 0;

		public int TurretUpgradeLevelArmor = 0;
		public int TurretUpgradeLevelDamage = 0;
		public int TurretUpgradeLevelRange = 0;
		public int TurretUpgradeLevelRateOfFire = 0;

		public void Update()
		{
			Cooldown = CountDown(Cooldown);
			EmpCooldown = CountDown(EmpCooldown);
			GarageCooldown = CountDown(GarageCooldown);
			CannonCooldownTimer = CountDown(CannonCooldownTimer);
			if (LaserShotTimer > 0)
			{
				LaserShotTimer = CountDown(LaserShotTimer);
				if (LaserShotTimer <= 0)
				{
					AirShotList.Remove(this);
				}
			}
			if (!Gm.IsTurretDefense)
			{
				UpdateTurret();
			}
		}

		private static float CountDown(float timer)
		{
			if (timer <= 0)
			{
				return timer;
			}
			timer -= DeltaT;
			return (timer < 0) ? 0 : timer;
		}

		//====================================
		// Turrets
		//====================================
		private void UpdateTurret()
		{
			Player owner = OwnerPlayer;
			if (!(IsGroundTurret || IsAirTurret) || owner == null || EmpCooldown > 0 || !Gm.IsPlaying)
			{
				TargetVehicle = null;
				TheCannonState = CannonState.Idle;
				return;
			}
			if (TargetVehicle != null && (TargetVehicle.NeedsRemoval || !IsTargetFor(owner, TargetVehicle)))
			{
				TargetVehicle = null;
				TheCannonState = CannonState.Idle;
			}
			if (TargetVehicle == null)
			{
				TargetVehicle = FindTarget(owner);
				if (TargetVehicle == null)
				{
					return;
				}
				TheCannonState = CannonState.Aim;
			}
			UpdateSlewAnimation(TargetVehicle.LocationWorld, false);
			if (CannonCooldownTimer <= 0)
			{
				Fire(owner);
			}
		}

		private int TurretRange
		{
			get { return TURRET_BASE_RANGE + TurretUpgradeLevelRange; }
		}

		/// <summary>
		/// Ground turrets shoot at enemy trucks they can see, air turrets at enemy bombs.
		/// </summary>
		private bool IsTargetFor(Player owner, Vehicle v)
		{
			if (v.Owner == null || v.Owner.VirtualPosition == owner.VirtualPosition)
			{
				return false;
			}
			if (Math.Abs(v.BoardX - BoardX) > TurretRange || Math.Abs(v.BoardY - BoardY) > TurretRange)
			{
				return false;
			}
			if (IsAirTurret)
			{
				return v is Missile;
			}
			Truck t = v as Truck;
			return t != null && !t.IsExploding && Sc.HasSight(this, new Point(v.BoardX, v.BoardY));
		}

		private Vehicle FindTarget(Player owner)
		{
			for (int i = 0; i < Gm.Players.Count; i++)
			{
				List<Vehicle> vehicles = Gm.Players[i].Vehicles;
				for (int j = 0; j < vehicles.Count; j++)
				{
					Vehicle v = vehicles[j];
					if (!v.NeedsRemoval && IsTargetFor(owner, v))
					{
						return v;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Every machine shows the shot; only the leader box destroys the target and tells the
		/// others. A truck in a protection bubble survives the shell.
		/// </summary>
		private void Fire(Player owner)
		{
			TheCannonState = CannonState.Fire;
			CannonCooldownTimer = TURRET_RELOAD_SECONDS / (1 + TurretUpgradeLevelRateOfFire);
			Vehicle v = TargetVehicle;
			if (IsAirTurret)
			{
				LaserShotTimer = LASER_SHOT_SECONDS;
				if (!AirShotList.Contains(this))
				{
					AirShotList.Add(this);
				}
				Gm.PlayLocalSfx(this, "action_airturretfire");
			}
			else
			{
				for (int i = 0; i < Gm.Players.Count; i++)
				{
					Player p = Gm.Players[i];
					if (p.IsLocal && !p.IsAI)
					{
						p.CannonFired(this);
					}
				}
			}
			if (!Gm.IsLeaderBox || v.ProtectTruckSeconds > 0)
			{
				return;
			}
			if (v is Missile)
			{
				owner.Stats.BombsLazered++;
				owner.TotalBombsLazeredForever++;
			}
			v.NeedsRemoval = true;
			Communicator.Communicators[(int)VehicleDestroyed.Id].Broadcast(v.Owner, v.Id, owner.GamerTag, true);
		}

		/// <summary>
		/// Turns the turret on top toward a point, at a fixed rate or, when instant, at once.
		/// </summary>
		public void UpdateSlewAnimation(Vector3 target, bool instant)
		{
			if (_artifact == null)
			{
				return;
			}
			Vector3 d = target - LocationWorld;
			float want = FixRotation((float)Math.Atan2(-d.Z, d.X));
			float have = _artifact.RotationRads;
			float diff = want - have;
			if (diff > MathHelper.Pi)
			{
				diff -= MathHelper.TwoPi;
			}
			else if (diff < -MathHelper.Pi)
			{
				diff += MathHelper.TwoPi;
			}
			float step = SLEW_RADS_PER_SECOND * DeltaT;
			if (instant || Math.Abs(diff) <= step)
			{
				_artifact.RotationRads = want;
			}
			else
			{
				_artifact.RotationRads = have + Math.Sign(diff) * step;
			}
		}

		/// <summary>
		/// The nearest enemy ground turret whose range covers t, or null.
		/// </summary>
		public Tile FindNearbyEnemyGroundCannon(Player p, Tile t)
		{
			Tile found = null;
			int foundDist = int.MaxValue;
			for (int y = 0; y < Sc.HeightInTiles; y++)
			{
				for (int x = 0; x < Sc.WidthInTiles; x++)
				{
					Tile g = Sc.Board[y][x];
					if (g.IsGroundTurret && g.IsOwnedByVirtualOther(p.VirtualPosition))
					{
						int dist = Math.Max(Math.Abs(x - t.BoardX), Math.Abs(y - t.BoardY));
						if (dist <= g.TurretRange && dist < foundDist)
						{
							found = g;
							foundDist = dist;
						}
					}
				}
			}
			return found;
		}

		//====================================
		// Minimap
		//====================================
		/// <summary>
		/// The ground colour of the tile on the minimap.
		/// </summary>
		private Color MinimapColor
		{
			get
			{
				if (IsWater) return new Color(40, 90, 200);
				if (IsTrees) return new Color(30, 110, 40);
				if (IsWetlands) return new Color(70, 120, 110);
				if (IsFarm) return new Color(170, 160, 70);
				if (IsRocky) return new Color(130, 130, 130);
				if (IsMountain || IsTunnel) return new Color(140, 110, 80);
				if (IsJaggedMountain) return new Color(100, 80, 60);
				if (IsCity || IsSuburbia) return new Color(180, 180, 180);
				return new Color(80, 160, 60);
			}
		}

		/// <summary>
		/// First layer: the ground, darkened where the viewer sees only fog.
		/// </summary>
		public void DrawMinimap(int px, int py, float pixelsPerTile, Player plyr)
		{
			Color c = MinimapColor;
			if (plyr != null && plyr.IsFoggy(this))
			{
				c = new Color((byte)(c.R / 2), (byte)(c.G / 2), (byte)(c.B / 2));
			}
			DrawMinimapSquare(px, py, pixelsPerTile, plyr, c, 1.0f);
		}

		/// <summary>
		/// Second layer: what players built, in the owner's colour (white when unowned), and
		/// factories.
		/// </summary>
		public void DrawMinimapLayerTwo(int px, int py, float pixelsPerTile, Player plyr)
		{
			if (!(IsPassableRoadway() || IsAnyTurret || IsDonutShop || IsFactoryGarage || IsBrokenFactory))
			{
				return;
			}
			if (plyr != null && plyr.IsFoggy(this) && !IsVirtualOwnedBy(plyr))
			{
				return;
			}
			Color c = IsOwned ? OwnerColor : Color.White;
			float size = (IsPassableRoadway()) ? 0.5f : 0.8f;
			DrawMinimapSquare(px, py, pixelsPerTile, plyr, c, size);
		}

		private void DrawMinimapSquare(int px, int py, float pixelsPerTile, Player plyr, Color c, float size)
		{
			Vector2 pt = Sc.MinimapCoordToScreen(BoardX, BoardY, plyr, px, py, pixelsPerTile);
			Sd.Draw(Gm.DrawContext,
				MinimapTileTexture,
				pt,
				new Rectangle(0, 0, MinimapTileTexture.Width, MinimapTileTexture.Height),
				c,
				0.0f,
				new Vector2(MinimapTileTexture.Width / 2, MinimapTileTexture.Height / 2),
				size * pixelsPerTile / MinimapTileTexture.Width,
				SpriteEffects.None, 0);
		}
	}
}
