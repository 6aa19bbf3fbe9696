/*
 * Manages one player's fog of war over a grid of PlayerTileTracker objects indexed
 * [BoardY][BoardX]. It also handles tile particle effects, edge water fillers for scrolling
 * boards, playtime and tree achievements, theme unlock bits and shared enums. Clearing fog around
 * owned tiles runs incrementally, since ComputeSomeFogOfWarRows handles three rows per call
 * tracked by _fogOfWarCounter, while scans and scrolling reveal the whole board at once. The fog
 * methods return early when TileTrackers is null, and most of them skip AI players. Scroll,
 * CannonFired, DoTwinkle and DoEmpSparks index TileTrackers with no null check, so they need it
 * built first.
 */
using System.Collections.Generic;
using PalmEngine;
using PalmEngine.Rendering;
using PalmEngine.Particles;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;

using Detour.ScreenComponents;
using Detour.Graphics;
using Detour.GamePlay;
using Detour.Sfx;
using Detour.Screens;
using Detour.Achievements;

namespace Detour
{
	//====================================================================
	// Player - A player in the game, either the human or AI
	//====================================================================
	public partial class Player : DetourBase, LoadStoreI, SfxListener
	{
		//-----------------------------------------------------
		//   Trivial Wrappers to TileTracker
		//-----------------------------------------------------

		internal void ClearFog(Tile t)
		{
			// Null tiles are ignored only here; ClearFogLots and SetFoggy require a non-null tile.
			if (t == null) return;
			if (!IsAI && TileTrackers != null)
			{
				TileTrackers[t.BoardY][t.BoardX].ClearFog();
				// When the tile is a bridge's far end, the tile at the other end is cleared as
				// well, so both ends of the span show together.
				if (t.IsBridgeFarEnd)
				{
					Tile farEnd = t.OtherEndOfBridge;
					TileTrackers[farEnd.BoardY][farEnd.BoardX].ClearFog();
				}
			}
		}

		internal void ClearFogLots(Tile t)
		{
			if (!IsAI && TileTrackers != null)
			{
				TileTrackers[t.BoardY][t.BoardX].ClearFogLots();
			}
		}
		internal void SetFoggy(Tile t)
		{
			if (!IsAI && TileTrackers != null)
			{
				TileTrackers[t.BoardY][t.BoardX].SetFoggy();
				if (t.IsBridgeFarEnd)
				{
					Tile farEnd = t.OtherEndOfBridge;
					TileTrackers[farEnd.BoardY][farEnd.BoardX].SetFoggy();
				}
			}
		}
		/// <summary>
		/// Unlike ClearFog, this has no IsAI or null-tile check, so it also clears fog for AI
		/// players and requires a non-null tile.
		/// </summary>
		public void SetFogOfWar(Tile t)
		{
			if (TileTrackers == null) return;

			TileTrackers[t.BoardY][t.BoardX].ClearFog();
			if (t.IsBridgeFarEnd)
			{
				Tile farEnd = t.OtherEndOfBridge;
				TileTrackers[farEnd.BoardY][farEnd.BoardX].ClearFog();
			}
		}

		internal void ClearAllFog()
		{
			if (IsAI || TileTrackers == null) return;

			// Reveals the whole board by calling ClearFogLots on every tracker in every row;
			// bridge ends get no special handling here.
			for (int boardY = 0; boardY < TileTrackers.Length; ++boardY)
			foreach (PlayerTileTracker ptt in TileTrackers[boardY])
			{
				ptt.ClearFogLots();
			}
		}

		/// <summary>
		/// Board-wide scan: every other player is marked as scanned, then each tile is revealed
		/// unless it is near an enemy scanner tower and not near a friendly one. Enemy trucks on
		/// revealed tiles set their owner's HasHadTruckRevealed, and those on blocked tiles get
		/// WasMissedInAnEnemyScan. Fog is lifted only when isLocalPlayersScan is true, but the stat
		/// flags are set either way.
		/// </summary>
		internal void ClearAllFogExceptWhereBlockedByEnemyScannerTowers(bool isLocalPlayersScan)
		{
			if (IsAI || TileTrackers == null) return;

			// Players whose VirtualPosition equals this player's, including this player, are not
			// marked.
			for (int i = 0; i < Gm.Players.Count; ++i)
			{
				if (Gm.Players[i].VirtualPosition != VirtualPosition)
				{
					Gm.Players[i].Stats.HasBeenScanned = true;
				}
			}

			for (int boardY = 0; boardY < TileTrackers.Length; ++boardY)
			{
				PlayerTileTracker[] boardRow = TileTrackers[boardY];
				for (int boardX = 0; boardX < boardRow.Length; ++boardX)
				{
					// Sc.Board is indexed with the tracker row's bounds, so the board and the
					// tracker grid must have the same shape.
					Tile t = Sc.Board[boardY][boardX];
					List<Vehicle> vehiclesOnTile = boardRow[boardX].GetListOfVehicles();
					// A nearby friendly scanner tower overrides an enemy one, so a tile in range
					// of both is still revealed.
					if (!t.IsNearEnemyScannerTower(this) ||
						t.IsNearFriendlyScannerTower(this))
					{
						if (isLocalPlayersScan) boardRow[boardX].ClearFogLots();

						foreach (var v in vehiclesOnTile)
						{
							if (v is Truck && v.Owner.VirtualPosition != VirtualPosition)
							{
								v.Owner.Stats.HasHadTruckRevealed = true;
							}
						}
					}
					else
					{
						foreach (var v in vehiclesOnTile)
						{
							if (v is Truck && v.Owner.VirtualPosition != VirtualPosition)
							{
								(v as Truck).WasMissedInAnEnemyScan = true;
							}
						}
					}
				}
			}
		}

		internal void SetAllFog()
		{
			if (IsAI || TileTrackers == null) return;

			for (int boardY = 0; boardY < TileTrackers.Length; ++boardY)
			foreach (PlayerTileTracker ptt in TileTrackers[boardY])
			{
				ptt.SetFoggy();
			}
		}

		/// <summary>
		/// Round-robin pass: each call advances _fogOfWarCounter one row three times and wraps at
		/// Sc.HeightInTiles, so on a 30-row board every row is revisited every 10 calls. This pass
		/// only clears fog and never sets it.
		/// </summary>
		public void ComputeSomeFogOfWarRows()
		{
			if (IsAI || TileTrackers == null) return;

			for (int partialFill = 0; partialFill < 3; partialFill++)
			{
				_fogOfWarCounter++;
				// Incrementing before the wrap check keeps the index within 0 to HeightInTiles -
				// 1, which assumes TileTrackers has at least HeightInTiles rows.
				if (_fogOfWarCounter >= Sc.HeightInTiles) _fogOfWarCounter = 0;

				PlayerTileTracker[] boardRow = TileTrackers[_fogOfWarCounter];
				// Outside active play, every tile of the row is simply revealed.
				if (!Gm.IsPlaying)
				{
					for (int boardX = 0; boardX < boardRow.Length; ++boardX)
					boardRow[boardX].ClearFog();
				}
				else
				{
					for (int boardX = 0; boardX < boardRow.Length; ++boardX)
					{
						Tile t = Sc.Board[_fogOfWarCounter][boardX];
						// Each tile this player owns reveals a square of side 2d + 1 around it:
						// FogDistance normally, or d = 4 for a scanner tower not under EMP
						// cooldown, which gives a 9 by 9 area.
						if (t.VirtualOwner == VirtualPosition)
						{
							int d = FogDistance;
							if (t.IsScannerTower && t.EmpCooldown <= 0) d = 4;

							for (int deltaY = -d; deltaY <= d; deltaY++)
							{
								for (int deltaX = -d; deltaX <= d; deltaX++)
								{
									Point p = new Point(t.BoardX + deltaX, t.BoardY + deltaY);
									// Offsets that fall off the board or onto a null tile are
									// skipped, so owned tiles near an edge reveal a clipped
									// square.
									if (Sc.IsOnBoardAndNotNull(ref p))
									{
										PlayerTileTracker ptt = TileTrackers[p.Y][p.X];
										ptt.ClearFog();
									}
								}
							}
						} // Owner
					} // For boardX
				} // !IsPLaying.
			} // Partial
		}

		public void UpdateAllTileTrackers()
		{
			if (TileTrackers == null) return;
			for (int boardY = 0; boardY < TileTrackers.Length; ++boardY)
			foreach (PlayerTileTracker ptt in TileTrackers[boardY])
			{
				ptt.Update();
			}
		}

		//-----------------------------------------------------
		public void BoardNullified() { ScenarioBoardSizeChanged(); }
		//-----------------------------------------------------
		internal void Scroll()
		{
			// After the vehicles scroll, every tracker gets ClearFogLots. Foam is then spawned
			// along rows 0 and HeightInTiles - 1 wherever the next inner row (1 or HeightInTiles -
			// 2) is not water.
			foreach (Vehicle v in Vehicles) v.Scroll();

			for (int y = 0; y < TileTrackers.Length; ++y)
			for (int x = 0; x < TileTrackers[y].Length; ++x)
			{
				PlayerTileTracker ptt = TileTrackers[y][x];
				ptt.ClearFogLots();
			}

			// Takes the board width from TileTrackers[0].Length, so at least one row must exist.
			for (int x = 0; x < TileTrackers[0].Length; ++x)
			{
				// clever foam at top edge
				Tile t = Sc.Board[1][x];
				if (!t.IsWater)
				{
					Missile.DoTileFoam(this, new Point(x,0), 400, -200, -100);
				}

				// clever foam at bottom edge
				t = Sc.Board[Sc.HeightInTiles - 2][x];
				if (!t.IsWater)
				{
					Missile.DoTileFoam(this, new Point(x,Sc.HeightInTiles - 1), 400, -190, -90);
				}
			}
		}

		//-------------------------------
		private void CreateScrollingWaterMaskTiles()
		{
			// Adds four water models per column at rows 0, 1, HeightInTiles - 2 and HeightInTiles
			// - 1, each at height 379.95, with the row mapped onto Z through Scenario.TileSpacing.
			// DestroyScrollingWaterMaskTiles disposes all of them and empties the list.
			for (int x = 0; x < Sc.WidthInTiles; ++x)
			{
				// y = 0
				DetourModel model = DetourModel.GetInstance(scene, DetourModel.WaterModel.ModelId);
				_topWaterModelFillers.Add(model);
				model.World = Matrix.CreateTranslation(Scenario.TileSpacing * x,  379.95f, 0f);
				// y = 1
				model = DetourModel.GetInstance(scene, DetourModel.WaterModel.ModelId);
				_topWaterModelFillers.Add(model);
				model.World = Matrix.CreateTranslation(Scenario.TileSpacing * x,  379.95f, Scenario.TileSpacing);
				// y = Height
				model = DetourModel.GetInstance(scene, DetourModel.WaterModel.ModelId);
				_topWaterModelFillers.Add(model);
				model.World = Matrix.CreateTranslation(Scenario.TileSpacing * x,  379.95f, (Sc.HeightInTiles-1) * (float)Scenario.TileSpacing);
				// y = Height - 1
				model = DetourModel.GetInstance(scene, DetourModel.WaterModel.ModelId);
				_topWaterModelFillers.Add(model);
				model.World = Matrix.CreateTranslation(Scenario.TileSpacing * x,  379.95f, (Sc.HeightInTiles-2) * (float)Scenario.TileSpacing);
			}
		}

		private void DestroyScrollingWaterMaskTiles()
		{
			for (int x = 0; x < _topWaterModelFillers.Count; ++x)
				_topWaterModelFillers[x].Dispose();

			_topWaterModelFillers.Clear();
		}
		//-------------------------------
		internal void ProtectTrucks()
		{
			// Gives every truck this player owns five seconds of ProtectTruckSeconds; other
			// vehicle types are left alone.
			for (int i = 0; i < Vehicles.Count; ++i)
			{
				Vehicle v = Vehicles[i];
				if (v is Truck)
				{
				   (v as Truck).ProtectTruckSeconds = 5f;
				}
			}
		}

		//-----------------------------------------------------
		internal void CannonFired(Tile tile)
		{
			// Nothing is shown for a null tile or for a tile this player still sees as foggy.
			// Otherwise one emitter with a 0.1 s lifetime is made for each particle effect of
			// SuburbiaModel.
			if (tile == null || TileTrackers[tile.BoardY][tile.BoardX].IsFoggy) return;

			for (int i = 0; i < DetourModel.SuburbiaModel.ParticleEffects.Length; ++i)
			{
				var te = DetourModel.SuburbiaModel.ParticleEffects[i].CreateEmitter<TimedEmitter>(Tile.CreateWorldMatrix(tile.BoardX, tile.BoardY));
				te.Lifetime = 0.1f;
			}
		}

		//-----------------------------------------------------
		internal void DoTwinkle(Tile tile)
		{
			// The twinkle appears only on tiles this player can see; it uses the first
			// MountainModel particle effect with a 0.015 s lifetime.
			if (TileTrackers[tile.BoardY][tile.BoardX].IsFoggy) return;

			{
				var te = DetourModel.MountainModel.ParticleEffects[0].CreateEmitter<TimedEmitter>(Tile.CreateWorldMatrix(tile.BoardX, tile.BoardY, 0, 450));
				te.Lifetime = 0.015f;
			}
		}

		//-----------------------------------------------------
		internal void DoEmpSparks(Tile tile)
		{
			PlayerTileTracker ptt = TileTrackers[tile.BoardY][tile.BoardX];
			// Keeps at most one spark emitter per tracker. It is created with a lifetime of 1000
			// while the tile is under EMP cooldown and NeedsEmpCrackle holds, and it is disposed
			// only when this method runs and finds either condition false.
			if (tile.EmpCooldown > 0.0f && tile.NeedsEmpCrackle())
			{
				if (ptt.EmpSparks != null) return; // all is well!

				ptt.EmpSparks = DetourModel.JaggedMountainModel.ParticleEffects[0].CreateEmitter<TimedEmitter>(Tile.CreateWorldMatrix(tile.BoardX, tile.BoardY));
				ptt.EmpSparks.Lifetime = 1000;
			}
			else
			{
				// Terminate any existing emp spark system.
				if (ptt.EmpSparks != null)
				{
					ptt.EmpSparks.Dispose();
					ptt.EmpSparks = null;
				}
			}
		}

		//-----------------------------------------------------
		internal void CreateViewArea(GameWrapper gameWrapper)
		{
			// The new component is sized to the effective render surface computed from
			// DrawContext.PixelRect, so DrawContext must already be set.
			ViewArea = new ScreenComponent(gameWrapper);
			ViewArea.LocationMethod = ScreenComponent.LocationMethodEnum.UpperLeft;
			ViewArea.DisposeAllChildern();

			Point renderSurfaceSize = GameWrapper.ComputeEffectiveSize(DrawContext.PixelRect);
			ViewArea.Rect = new Rectangle(0, 0, renderSurfaceSize.X, renderSurfaceSize.Y);
			ViewArea.Layout();
		}

		//-----------------------------------------------------
		internal void OnScreenResize()
		{
			// Rebuilds the draw context from the current screen rectangle and its computed scale,
			// then runs SetupCamera again.
			DrawContext = new ScreenDrawContext(Gm.ScreenRect, GameWrapper.ComputeScale(Gm.ScreenRect));
			SetupCamera();
		}

		//-----------------------------------------------------
		internal void AddToTotalGameTime(double elapsedTime)
		{
			// Hours grow by elapsedTime divided by 3600, and the achievement is requested on the
			// call that crosses 24 hours. For example, 23.999 h plus 7.2 s (0.002 h) gives 24.001
			// h. Prefs are stored on every call.
			if (TotalPlaytimeHours < 24)
			{
				TotalPlaytimeHours += (float)(elapsedTime/3600.0);
				if (TotalPlaytimeHours >= 24 && AchievementMgr.Enabled)
				{
					AMgr.AchievementAchieved("NEW_ACHIEVEMENT_1_29");
				}
			}
			else
			{
				TotalPlaytimeHours += (float)(elapsedTime/3600.0);
			}
			StoreGamerPrefs();
		}

		//-----------------------------------------------------
		internal void DestroyedATree()
		{
			// Counts trees only for human players, with achievements enabled, in multiplayer games
			// with no AI players. The achievement is requested on every count from 500 through
			// 504, not only at exactly 500.
			if (IsAI) return;

			if (AchievementMgr.Enabled)
			{
				if (AMgr.IsNoAIPlayers && AMgr.IsMultiplayer)
				{
					TotalForestDestroyedForever++;
					StoreGamerPrefs();
					if (TotalForestDestroyedForever >= 500 && TotalForestDestroyedForever < 505)
					{
						AMgr.AchievementAchieved("NEW_ACHIEVEMENT_2_7");
					}
				}
			}
		}

		//-----------------------------------------------------
		internal void UnlockTruckTheme(PlayerThemeType theme)
		{
			// Each theme is a single bit, so OR-ing adds one theme and leaves the others
			// unchanged; for example, Camo (bit 3) adds the value 8.
			EnabledThemesBits |= (int)theme;
			StoreGamerPrefs();
		}

		internal bool IsThemeEnabled(PlayerThemeType playerThemeType)
		{
			// True when the theme's bit is set in EnabledThemesBits.
			return ((int)playerThemeType & EnabledThemesBits) != 0 ? true : false;
		}

		//-----------------------------------------------------
		internal void AboutToReplaceGroundTile(Tile tile)
		{
			// Did we just destroy a tree?
			if (tile.IsTrees) DestroyedATree();
		}


		public class CooldownTracker
		{
			public float SecondsLeft = 0;
		}
		public enum AIDifficultyFlags { Easy = 0, Medium = 1, Hard = 2, NoAI = 3, }
		public enum BoardSideType { North, South, East, West, None, };
		//-----------------------------------------------------
		//   Enums for Menu Items
		//-----------------------------------------------------
		public enum MenuItemId
		{
			/// <summary>
			/// Values fall into numbered ranges: build items from 1, scan and shield from 20, bribe
			/// and charity from 30, bombs from 40, towers from 50, editor from 60 and 100, upgrades
			/// from 200 and menus from 500.
			/// </summary>
			None = 0,

			// Build Items
			BuildRoad = 1,
			BuildBridge = 2,
			BuildTunnel = 3,
			Bulldoze = 4,
			LaunchTruck = 5,
			FasterSpeed = 6,
			FasterSpeed2 = 7,
			FasterSpeed3 = 8,
			StreetSweeper = 9,

			Scan = 20,
			ShieldTruck = 21,
			Bribe = 30,
			DonateToCharity = 31,

			// Bombs
			SmallBomb = 40,
			LargeBomb = 41,
			EmpBomb = 42,
			Nails = 43,

			// Towers
			BuildAirTurret = 50,
			BuildGroundTurret = 51,
			BuildDonutShop = 52,
			BuildScannerTower = 53,

			// Editor only
			EditorBuildDamagedBridge = 60,

			// Editor
			EditorFactory = 100,
			EditorGarage = 101,
			EditorMine = 102,
			EditorGrass = 103,
			EditorMountain = 104,
			EditorJaggedMountains = 105,
			EditorRough = 106,
			EditorCity = 107,
			EditorWetlands = 108,
			EditorTrees = 109,
			EditorRubble = 110,
			EditorSuburbia = 111,
			EditorFarm = 112,
			EditorGroundTurret = 113,

			// Upgrade
			UpgradeTurrets = 200,
			PlaceGoldmine = 201,
			PlaceJaggedMountain = 202,
			PlaceHill = 203,
			PlaceCity = 204,
			PlaceWetlands = 205,
			PlaceRough = 206,
			UpgradeTurretArmor = 207,
			UpgradeTurretDamage = 208,
			UpgradeTurretRange = 209,
			UpgradeTurretRateOfFire = 210,
			
			// Selectable Menus
			MainGameMenuRoads = 500,
			MainGameMenuTerrain = 501,
			MainGameMenuUpgrades = 502,
			MainGameMenuFactory = 503,
			MainGameMenuTurrets = 504,
			MainGameMenuVehicles = 505,
			MainGameMenuWeapons = 506,
			MainGameMenuEconomy = 507,
		}

		public enum PlayerColor
		{
			Red,
			Blue,
			Green,
			Yellow,
			Purple,
			Pink,
			Orange,
			Cyan,
			None,
		}

		public enum PlayerPositionType
		{
			One,
			Two,
			Three,
			Four,
			None,
			TeamOne,
			TeamTwo,
			TeamThree,
		}

		public enum PlayerThemeType
		{
			/// <summary>
			/// Default takes bit 14, above the named themes at bits 0 to 13, so it fits in the same
			/// bit set as the others.
			/// </summary>
			Default     = 1 << 14,
			Evil        = 1 << 0,
			Medieval    = 1 << 1,
			HotRod      = 1 << 2,
			Camo        = 1 << 3,
			Brick       = 1 << 4,
			Toxic       = 1 << 5,
			Carnival    = 1 << 6,
			DETOUR      = 1 << 7,
			Holy        = 1 << 8,
			Hippy       = 1 << 9,
			Girly       = 1 << 10,
			Aquarium    = 1 << 11,
			Skeleton    = 1 << 12,
			Valentine   = 1 << 13,
			// bits 15 thru 31 remain open for expansion
		};

		public enum PostGameCategoryType
		{
			Trucks,
			Production,
			Carnage,
		}
	}
}
