using System;
using System.IO;
using System.Linq;
using System.Text;
using PalmEngine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Point = Microsoft.Xna.Framework.Point;
using Detour.Graphics;
using Detour.GamePlay;
using Detour.NetFacade;
using Detour.AIRules;
using Detour.Properties;
using Detour.ScreenComponents;
using Detour.Sfx;

namespace Detour
{
	public partial class Player : DetourBase, LoadStoreI, SfxListener
	{

		/// <summary>
		/// Sets up the road blueprint based on where the truck is currently targeting and which tile the player is
		/// mousing over. NOTE: This must be called before the model IsFocused flag has been set.
		/// </summary>
		private void SetupBuildRoadBlueprint()
		{
			Scenario.ModelIdAndRotation modelIdAndRotation = Sc.CalcRoadTileIdAndRotation(this, FocusCoords.X, FocusCoords.Y, true);
			if (modelIdAndRotation == null)
				return;

			// A lone road piece facing a north or south target is turned ninety degrees so it
			// lines up with the truck's direction.
			if(modelIdAndRotation.ModelId == DetourModel.RoadLoneModel.ModelId)
			{//The lone road nub needs adjusting based on the truck's target direction
				if(PlayerTarget == BoardSideType.North || 
					PlayerTarget == BoardSideType.South)
					modelIdAndRotation.Rotation = Tile.NINETY;
			}

			//Conditionally update our blueprint
			if (TheBlueprint == null || TheBlueprint.TheModel.ModelID != modelIdAndRotation.ModelId)
			{
				TheBlueprint = new Screens.Blueprints.RoadBlueprint(this, modelIdAndRotation.ModelId, modelIdAndRotation.Rotation);
				this.UpdateBlueprintIf();
			}
		}

		/// <summary>
		/// Evaluates AI behavior (if we were built with support for this)
		/// It will be evaluated against any of the AIRules, if there are any in the current scenario.
		/// </summary>
		private void UpdateAI()
		{
			if (Gm.IsInStartupCountdown)
				return;

			TimeSinceLastAIMove += DeltaT;
			SecondsSinceTilePathAvoidanceFlip += DeltaT;

			//Periodically turn the blast avoidance of AI on or off
			if (SecondsSinceTilePathAvoidanceFlip > 60)
			{
				SetGroundCannonAvoidances();
				SecondsSinceTilePathAvoidanceFlip = 0;
			}

			// AIRule.Update runs every frame outside the startup countdown. Paths and rule
			// evaluation below only run once TimeBetweenAIMovesSeconds has built up, after which
			// the timer restarts from zero.
			AIRule.Update(this);
			if (TimeSinceLastAIMove < TimeBetweenAIMovesSeconds)
				return;
			TimeSinceLastAIMove = 0;

			// All three paths are recomputed before any rule or command runs, so rules act on
			// paths measured from the current start tile. The start is the tile in front of the
			// factory when it already carries road, a bridge, a garage or a mine, and the factory
			// tile otherwise.
			Tile ft = FactoryInFrontTile;
			if (ft.IsRoadway || ft.IsBridge || ft.IsAddonGarage || ft.IsAddonMine)
			{//We're at a bridge or road ourselves, therefore paths should be relative to that point
				Point pt = ft.LocationBoard;
				Sc.FindBestPathTowardEdge(this, pt.X, pt.Y,2000, true,false, CurrentBestPathRoadOnly);
				Sc.FindBestPathTowardEdgePredictive(this, pt.X, pt.Y, 2000, CurrentBestPathPredictive);
				Sc.FindBestPathTowardEdge(this, pt.X,pt.Y,2000,true,true,CurrentBestPathRoadOnlyPredictive);
                
			} else
			{//Just go from the factory
				Tile fwd = FactoryTile;
				Point pt = fwd.LocationBoard;
				Sc.FindBestPathTowardEdge(this, pt.X,pt.Y,2000,true,false,CurrentBestPathRoadOnly);
				Sc.FindBestPathTowardEdgePredictive(this, pt.X, pt.Y, 2000, CurrentBestPathPredictive);
				Sc.FindBestPathTowardEdge(this, pt.X,pt.Y,2000,true,true,CurrentBestPathRoadOnlyPredictive);
			}

			// In command-only mode the queued commands run one per AI move, oldest first, and no
			// weighted rules are evaluated.
			if (AIOnCommandOnly)
			{
				if (AICommands.Count == 0)
					return;
				Tutorial.AICommand cmd = AICommands.First.Value;
				AICommands.RemoveFirst();
				cmd.Action();
			}
			else
				EvalAIRules();
		}

		/// <summary>
		/// Sets the ground cannon tile avoidances conditionally THIS SHOULD BE CALLED EVERY 60 SECONDS.
		/// </summary>
		private void SetGroundCannonAvoidances()
		{
			for (int j = 0; j < Sc.HeightInTiles; j++)
			{
				PlayerTileTracker[] tileTrackerArr = TileTrackers[j];
				for (int i = 0; i < Sc.WidthInTiles; i++)
				{
					PlayerTileTracker tileTracker = tileTrackerArr[i];

					// Extra path cost is added only on ground turret tiles owned by someone other
					// than this player, so the AI's paths tend to steer around enemy turret tiles.
					if (Sc.Board[j][i].IsGroundTurret && Sc.Board[j][i].IsOwnedByVirtualOther(this.PlayerPosition))
					{
						tileTracker.SetExtraMovementCost(200, 30, 2);
					}
				}
			}
		}

		/// <summary>
		/// Evaluates all AIRule weights and executes the winner.
		/// </summary>
		private void EvalAIRules()
		{
			// While a coin target rule is set, it is the only rule that runs. Nothing else is
			// weighed until enough coins have built up and it has been evaluated. A false result
			// clears it, so normal weighted selection resumes on the next AI move.
			if (AICoinTargetRule != null)
			{
				if (Coins < AICoinsTarget)
				{
					AIRule.LogAIStatusMessage(AICoinTargetRule, "Target Rule: Waiting for coins to acrue.");
					return;
				}
				AIRule.LogAIStatusMessage(AICoinTargetRule, "Target Rule: Eval.");
				bool targetRuleResult = AICoinTargetRule.EvaluateWrapper(this);
				AIRule.LogAIStatusMessage(AICoinTargetRule, "Target Rule: Eval returned success=" + targetRuleResult);
				if (!targetRuleResult)
					AICoinTargetRule = null;
				return;
			}
			float totalWeight = 0;
			// Game phase comes from time since game start: under 120 s is EARLY, under 480 s (120
			// * 4) is MID, and anything later is LATE. Rule weights are read per phase.
			if (Detour.TotalSecondsSinceGameStart < 120f)
				GamePhase = AIRule.GamePhase.EARLY;
			else if (Detour.TotalSecondsSinceGameStart < 120f * 4)
				GamePhase = AIRule.GamePhase.MID;
			else
				GamePhase = AIRule.GamePhase.LATE;
			AIRule.LogAIStatusMessage(AICoinTargetRule, "Phase is " + GamePhase);
			// The first pass only totals the weights. The second pass must call Weight with the
			// same GamePhase, or the running sums will not line up with the scaled random number.
			foreach (AIRule eachAIRule in Rules)
			{
				totalWeight += eachAIRule.Weight(GamePhase);
			}
			float rand = (float) Detour.Rand.NextDouble();
			rand *= totalWeight;
			// Each rule claims a slice of [0, totalWeight) as wide as its weight, in list order.
			// With weights 1, 3 and 2 (total 6) and rand 2.5, the running sums are 1, 4 and 6, so
			// the second rule is picked. If the picked rule is not cool, the loop moves on to the
			// next rule with a positive weight, because the running sum stays above rand.
			totalWeight = 0;
			foreach (AIRule eachAIRule in Rules)
			{
				float myWeight = eachAIRule.Weight(GamePhase);
				totalWeight += myWeight;
				if (myWeight > 0 && totalWeight > rand)
				{
					if (eachAIRule.IsCool)
					{
						AIRule.LogAIStatusMessage(eachAIRule, "Chosen");
						eachAIRule.EvaluateWrapper(this);
						break;	//Only run one per update
					}
				}
			}

		}
		/// <summary>
		/// Gets the tile in front of the factory (which is where trucks are produced)
		/// </summary>
		/// <value>The factory in front.</value>
		public Tile FactoryInFrontTile
		{
			get
			{
				if(Sc.IsSegmentMode)
					return null;
				Tile factoryTile = FactoryTile;
				if (factoryTile == null)
					return null;
				// The tile in front is the factory tile moved one step in this player's forward
				// direction. It is null in segment mode and when there is no factory.
				int x = factoryTile.BoardX + PlayerTargetProcessor.ForewardX();
				int y = factoryTile.BoardY + PlayerTargetProcessor.ForewardY();
				return Sc.Board[y][x];
			}
		}

		/// <summary>
		/// Returns the Tile which is farthest forward from the factory for the current player.
		/// Only roadway and bridge tiles are respected.
		/// </summary>
		/// <returns></returns>
		private Tile FindFurthestRoadTile()
		{
			Tile t = null;
			for (int i = 0; i < Sc.HeightInTiles; i++)
			{
				for (int j = 0; j < Sc.WidthInTiles; j++)
				{
					Tile tt = Sc.Board[i][j];
					if (tt.IsPassableRoadwayNotIncludingBridgeVirtual(this))
					{
						// Among passable road tiles, the tile furthest forward wins; ties keep the
						// first one found in row order. The result is null when no such tile
						// exists.
						if (t == null || PlayerTargetProcessor.MoreForeward(t, tt))
						{
							t = tt;
						}
					}
				}
			}
			return t;
		}

		/// <summary>
		/// Sets/resets the gamertag, based upon singleplayer AI anonymous gamer profiles, popular first names,
		/// color, etc.
		/// </summary>
		internal void SetGamerTagForAI()
		{
			// Only AI players may be renamed.
			if (!IsAI)
				throw new InvalidOperationException("Only AI can change gamertag on-the-fly");

			// In single player the name comes from the seat colour. A colour with no resource name
			// falls through to a random name.
			if (Sc.Singleplayer)
			{
				_gamerTag = null;

				if (this.PositionColor == PlayerColor.Red)
					this._gamerTag = Resources.computer_red;
				else if (this.PositionColor == PlayerColor.Green)
					this._gamerTag = Resources.computer_green;
				else if (this.PositionColor == PlayerColor.Blue)
					this._gamerTag = Resources.computer_blue;
				else if (this.PositionColor == PlayerColor.Yellow)
					this._gamerTag = Resources.computer_yellow;
				else if (this.PositionColor == PlayerColor.Cyan)
					this._gamerTag = Resources.computer_cyan;
				else if (this.PositionColor == PlayerColor.Orange)
					this._gamerTag = Resources.computer_orange;
				else if (this.PositionColor == PlayerColor.Pink)
					this._gamerTag = Resources.computer_pink;
				else if (this.PositionColor == PlayerColor.Purple)
					this._gamerTag = Resources.computer_purple;

				if (_gamerTag != null)
					return;
			}

			string name = RandomGamerName();
			// A random name is redrawn until no player in the game already uses it.
			while (Gm.FindPlayerByGamerTag(name) != null)
				name = RandomGamerName();

			_gamerTag = name;
		}

		#region AI Gamerprofile utilities

		/// <summary>
		/// Returns a default AI gamertag name from the Resource manager. Gamertag must be
		/// short enough to fit on the scoreboard.
		/// </summary>
		private string RandomGamerName()
		{
			// Random.Next excludes its upper bound, so the key ranges from random_player_name_00
			// to random_player_name_20. For example, 7 gives random_player_name_07.
			int aiGamerProfileNumber = Detour.Rand.Next(0, 21);
			string key = "random_player_name_" + aiGamerProfileNumber.ToString("D2");
			string gamerTagName = Resources.ResourceManager.GetString(key, Resources.Culture);
			return gamerTagName;
		}

		/// <summary>
		/// Returns an unused AI gamertag name, if any.  If they are all taken as of the time of the calling, the
		/// orange computer name is returned
		/// </summary>
		/// <returns>An AI gamertag name.</returns>
		public string AnyUnusedAIName()
		{
			// Names are tried in a fixed order. Orange is returned even when it is already taken.
			if (Gm.FindPlayerByGamerTag(Resources.computer_red) == null)
				return Resources.computer_red;
			if (Gm.FindPlayerByGamerTag(Resources.computer_blue) == null)
				return Resources.computer_blue;
			if (Gm.FindPlayerByGamerTag(Resources.computer_green) == null)
				return Resources.computer_green;
			if (Gm.FindPlayerByGamerTag(Resources.computer_cyan) == null)
				return Resources.computer_cyan;
			return Resources.computer_orange;
		}
		#endregion

		#region Icon Menu System Utilities, for End Game Popup
		/// <summary>
		/// Clears all menu icon flashes.
		/// </summary>
		internal void ClearMenuIconFlashes()
		{
			if (VerticalCategoryIcons == null)
				return;
			foreach (HorizontalIconButtonListComponent hlist in VerticalCategoryIcons.Children)
			{
				foreach (ScreenComponent listComp in hlist.Children)
				{
					listComp.FlashMe = false;
					foreach (InGameIconButtonComponent iconButton in listComp.Children)
					{
						iconButton.FlashMe = false;
					}
				}
			}
		}
		#endregion

		#region ViewPoint Zoom Sequence 
		/// <summary>
		/// Starts an automatic zoom request for viewpoint.  Otherwise it is under
		/// manual control with any attached GamePad.
		/// </summary>
		/// <param name="startLookAt">The start look at.</param>
		/// <param name="endLookAt">The end look at.</param>
		/// <param name="startDistance">The start distance.</param>
		/// <param name="endDistance">The end distance.</param>
		/// <param name="timeInSeconds">The time in seconds.</param>
		public void StartViewPointZoom(Vector3 startLookAt,Vector3 endLookAt,
			float startDistance,float endDistance, float timeInSeconds)
		{
			// Both ends are pinned to the minimum look-at height, so the zoom moves only across
			// the map plane.
			startLookAt.Y = MinLookat.Y;
			endLookAt.Y = MinLookat.Y;
			SetViewPoint(false);

			AutoMoveToViewPoint = true;
			AutoMoveTimeToGo = timeInSeconds;
			LookAtPoint = startLookAt;
			ViewDistance = startDistance;
			AutoMoveViewPointTarget = endLookAt;
			AutoMoveViewDistanceTarget = endDistance;
			// Rates are per second. For example, a distance change from 10 to 30 over 2 s is 10
			// per second. timeInSeconds is a divisor here.
			AutoMoveViewPointRatePerSecond = (AutoMoveViewPointTarget - LookAtPoint) / timeInSeconds;
			AutoMoveViewDistanceRate = (AutoMoveViewDistanceTarget - ViewDistance) / timeInSeconds;
		}

		/// <summary>
		/// Updates an automatic zoom for viewpoint, if running, towards the target goal
		/// associated with a local player (end game review, etc..)
		/// </summary>
		public void UpdateViewPointZoom()
		{
			// Remote players never run the automatic zoom.
			if (AutoMoveToViewPoint == false || IsRemote)
				return;
			AutoMoveTimeToGo -= DeltaT;
			// On finishing, the view snaps exactly to the targets, so drift from adding per-frame
			// steps does not remain. The win/lose popup is then shown if the game has a winner.
			if (AutoMoveTimeToGo <= 0)
			{//Done
				LookAtPoint = AutoMoveViewPointTarget;
				ViewDistance = AutoMoveViewDistanceTarget;
				AutoMoveToViewPoint = false;
				ShowWinLosePopup = Gm.HasWinner;
				SetViewPoint(false);
				return;
			}
			LookAtPoint += AutoMoveViewPointRatePerSecond * DeltaT;
			ViewDistance += AutoMoveViewDistanceRate * DeltaT;
			SetViewPoint(true);
		}

		#endregion

		#region Stats and Game Analysis
		/// <summary>
		/// Returns the number of trucks currently owned by the current player
		/// </summary>
		public int TruckCount()
		{
			int cnt = 0;
			for (int i = 0; i < Vehicles.Count; i++)
			{
				// Only trucks are counted, not other vehicle kinds.
				if (Vehicles[i] is Truck)
					cnt++;
			}
			return cnt;
		}
		#endregion

		#region LoadStoreI Members

		public void Load(ScenarioLoadState st)
		{
			Load(st, false);
		}

		/// <summary>
		/// Loads the players persistent self.
		/// </summary>
		/// <param name="st">The st.</param>
		/// <param name="arbitraryFlag">not used; doesn't matter</param>
		public void Load(ScenarioLoadState st, bool arbitraryFlag)
		{
			if (IsAI)
				return;
			// This default applies when the profile has no "auykcurt" line, because Load only
			// overwrites values whose keys are present.
			EnabledThemesBits = 16384;

			while (st.NotEnd())
			{
				// The first line holds the gamer id and is read only by UpdateGamerTagAssocTable,
				// not here.
				if (st.Iz("player"))
				{
					//Gamertag line is skipped
				}
				else if (st.Iz("sp"))
				{
					this.SinglePlayerMaxCompletedNumber = st.ParseInt();
				}
				else if (st.Iz("spu"))
				{
					this.SinglePlayerMaxUnlockedNumber = st.ParseInt();
				}
				else if (st.Iz("scn"))
				{
					this.LastScenarioName = st.ParseString();
				}
				else if (st.Iz("keymap"))
				{
					// A keymap that cannot be parsed falls back to the default bindings instead of
					// stopping the load.
					try
					{
						this.KeyBindingsFromMemento(st.ParseString());
					}
					catch (Exception)
					{
						SetupDefaultKeyBindingMap(KeyBindingMap);
					}
				}
                else if (st.Iz("scnloc"))
				{
					this.LastScenarioLocation = (Scenario.ScenarioSource)st.ParseInt();
				}
				else if (st.Iz("theme"))
				{
					this.Theme = (PlayerThemeType)st.ParseInt();
				}
				else if (st.Iz("attuyi"))
				{
					TotalTrucksLostForever = st.ParseInt();
				}
				else if (st.Iz("atuouyi"))
				{
					TotalDonationsForever = st.ParseInt();
				}
				else if (st.Iz("atuffwi"))
				{
					TotalForestDestroyedForever = st.ParseInt();
				}
				else if (st.Iz("auyitr"))
				{
					TotalTrucksPulledoverForever = st.ParseInt();
				}
				else if (st.Iz("auykcurt"))
				{
					EnabledThemesBits = st.ParseInt();
				}
				else if (st.Iz("auygtr"))
				{
					GamesWonInARow = st.ParseInt();
				}
				else if (st.Iz("auygtrz3"))
				{
					TwoVTwoConglomerateGamesWonInARow = st.ParseInt();
				}
				else if (st.Iz("aurebrz3"))
				{
					TwoVTwoMergerGamesWonInARow = st.ParseInt();
				}
				else if (st.Iz("aurtebrz3"))
				{
					TotalPlaytimeHours = st.ParseFloat();
				}
				else if (st.Iz("burtbz3"))
				{
					TotalBombsLazeredForever = st.ParseInt();
				}
				else if (st.Iz("kv_count"))
				{
					// The pairs must follow the count line directly, key line then value line, as
					// Store writes them. Existing pairs are cleared first, so a count of 0 leaves
					// the table empty.
					int cnt = st.ParseInt();
					AMgr.KeyValuePairs.Clear();//this will wipe out default AMgr.KeyValuePairs
					for (int j = 0; j < cnt; j++)
					{
						st.Next();
						string key = st.ParseString();
						st.Next();
						string val = st.ParseString();
						AMgr.KeyValuePairs[key] = val;
					}
				}
				else if (st.Iz("mapscrollspeed"))
				{
					this.MapScrollSpeed = st.ParseFloat();
				}
				// Every branch reads its value from the current line, so advancing here moves to
				// the next line, including after unknown keys.
				st.Next();
			}
		}

		/// <summary>
		/// Stores the gamer profile.
		/// </summary>
		/// <param name="w">The w.</param>
		public void Store(TextWriter w)
		{
			if (this.GamerTag == null || this.IsAI)
				return;

			// The "player" line must stay first, because UpdateGamerTagAssocTable reads only the
			// first entry of each file to find its gamer id.
			ScenarioLoadState.WriteString(w, "player", (this.TheGamer as SteamGamer).SteamID.ToString());
			ScenarioLoadState.WriteInt(w, "sp", this.SinglePlayerMaxCompletedNumber, 0);
			ScenarioLoadState.WriteInt(w, "spu", this.SinglePlayerMaxUnlockedNumber, 0);
			// A missing last scenario is replaced by the default lobby map and location, and this
			// is kept on the player as well as written.
			if (LastScenarioName == null)
			{
				LastScenarioName = Resources.default_lobby_map;
				LastScenarioLocation = Scenario.ScenarioSource.DefaultMaps;
			}
			ScenarioLoadState.WriteString(w, "scn", LastScenarioName, Resources.default_lobby_map);
			ScenarioLoadState.WriteInt(w, "scnloc", (int)LastScenarioLocation, 1);
			ScenarioLoadState.WriteInt(w, "theme", (int)Theme);
			ScenarioLoadState.WriteFloat(w, "mapscrollspeed", this.MapScrollSpeed);
			ScenarioLoadState.WriteString(w, "keymap", this.KeyBindingMapToMemento());
			// Count and pairs are written together so Load can read exactly that many key/value
			// line pairs.
			if (AMgr.KeyValuePairs.Count == 0)
				ScenarioLoadState.WriteInt(w, "kv_count", 0);
			else
			{
				ScenarioLoadState.WriteInt(w, "kv_count", AMgr.KeyValuePairs.Count);
				foreach (string key in AMgr.KeyValuePairs.Keys)
				{
					ScenarioLoadState.WriteString(w, "kv_k", key);
					ScenarioLoadState.WriteString(w, "kv_v", AMgr.KeyValuePairs[key]);
				}
			}
			ScenarioLoadState.WriteInt(w, "attuyi", TotalTrucksLostForever);
			ScenarioLoadState.WriteInt(w, "atuouyi", TotalDonationsForever);
			ScenarioLoadState.WriteInt(w, "auyitr", TotalTrucksPulledoverForever);
			ScenarioLoadState.WriteInt(w, "atuffwi", TotalForestDestroyedForever);
			ScenarioLoadState.WriteInt(w, "auygtr", GamesWonInARow);
			ScenarioLoadState.WriteInt(w, "auygtrz3", TwoVTwoConglomerateGamesWonInARow);
			ScenarioLoadState.WriteInt(w, "aurebrz3", TwoVTwoMergerGamesWonInARow);
			ScenarioLoadState.WriteFloat(w, "aurtebrz3", TotalPlaytimeHours);
			ScenarioLoadState.WriteInt(w, "burtbz3", TotalBombsLazeredForever);
			ScenarioLoadState.WriteInt(w, "auykcurt", EnabledThemesBits);
			// This ends the player block.
			w.WriteLine("  end player");
		}
        #endregion

        #region GamerPrefs

        /// <summary>
        /// Loads the gamer prefs, if any.  There should be a different one for each player.
        /// </summary>
		public void LoadGamerPrefsIf()
		{
			// Marked as loaded before the AI check, so AI players also count as loaded without
			// reading any file.
			IsGamerPrefsLoaded = true;
			if (IsAI)
				return;
			UpdateGamerTagAssocTable();
			string fileName = SteamLinkHook.SteamLink_User_GetLocalUserSteamID().ToString() + ".gmr";
			string dirName = Path.Combine(Gm.StoragePath, GamerPrefsDirectory);
			Scenario.EnsureFilePath(dirName);
			string fullPath = Path.Combine(dirName,fileName);

            // Any failure, including a missing file, is swallowed. Fields not read keep their
            // current values.
            try
            {
				StreamReader tr = null;
				try
				{
					//Open, read, and close file
					tr = File.OpenText(fullPath);
					ScenarioLoadState st = new ScenarioLoadState(tr);
					Load(st);
				}
				finally
				{
					if (tr != null)
						tr.Close();
				}
			}
			catch (Exception)
			{
				//File does not exist, or else some sort of read error occurred
			}
		}

        /// <summary>
        /// Stores the gamer prefs for the player in a profile file.
        /// </summary>
		public void StoreGamerPrefs()
		{
			if (IsAI)
				return;
            UpdateGamerTagAssocTable();
			string fileName = null;
			fileName = SteamLinkHook.SteamLink_User_GetLocalUserSteamID().ToString() + ".gmr";
			string dirName = Path.Combine(Gm.StoragePath, GamerPrefsDirectory);
			Scenario.EnsureFilePath(dirName);
			string fullPath = Path.Combine(dirName, fileName);

			StreamWriter w = null;
			try
			{
				Scenario.EnsureFilePath(dirName);
				// FileMode.Create truncates an existing profile, so the file holds only what Store
				// writes now.
				w = new StreamWriter(System.IO.File.Open(fullPath, System.IO.FileMode.Create));
				this.Store(w);
				w.Flush();
			}
            finally
            {
				if (w != null)
					w.Close();
            }
		}

		/// <summary>
		/// Removes the gamer prefs.  If player experience difficulty with "Remote Storage" being "offline",
		/// this is a way for the user to start their current GamerTag off fresh.
		/// </summary>
		public void RemoveGamerPrefs()
		{
			UpdateGamerTagAssocTable();
			string fileName = null;
			// With no known file for this gamer id, a fresh random name is used, so the delete
			// targets a file that does not exist.
			string gamerId = (this.TheGamer as SteamGamer).SteamID.ToString();
			if (GamerTagToGamerFileName.ContainsKey(gamerId))
				fileName = GamerTagToGamerFileName[gamerId];
			else
				fileName = Guid.NewGuid().ToString() + ".gmr";
			string dirName = Path.Combine(Gm.StoragePath, GamerPrefsDirectory);
			Scenario.EnsureFilePath(dirName);
			string fullPath = Path.Combine(dirName, fileName);
			File.Delete(fullPath);
		}

		/// <summary>
		/// Removes all gamer prefs that are saved on the system (at the current time)
		/// </summary>
		public static void RemoveAllGamerPrefs()
		{
			GamerTagToGamerFileName.Clear();
			string dirName = Path.Combine(Gm.StoragePath, GamerPrefsDirectory);
			Scenario.EnsureFilePath(dirName);
			// Every .gmr file in the profile directory is deleted, not only the current player's.
			string[] fileNameList = Directory.GetFiles(dirName, "*.gmr");
			foreach (string rawFileName in fileNameList)
			{
				string fullPath = Path.Combine(dirName, rawFileName);
				File.Delete(fullPath);
			}
		}

		/// <summary>
		/// Helper function for player profiles; reads in the find file for a GamerTag and gets
		/// the associated unique FileName to a dictionary.  This is so we can improve performace
		/// a bit (only disk seek is here and then one for the file which will now be in OS disk cache)
		/// </summary>
		private void UpdateGamerTagAssocTable()
		{
			// The table is rebuilt from disk on every call. Files that are unreadable or lack a
			// leading "player" line are skipped.
			GamerTagToGamerFileName.Clear();
			string dirName = Path.Combine(Gm.StoragePath, GamerPrefsDirectory);
			Scenario.EnsureFilePath(dirName);
			string[] fileNameList = Directory.GetFiles(dirName, "*.gmr" );
			foreach (string rawFileName in fileNameList)
			{
				// Directory.GetFiles returns full paths, and Path.Combine returns the second
				// argument unchanged when it is rooted.
				string fullPath = Path.Combine(dirName, rawFileName);
				string gt = null;
				//Open profile, and get gamer tag JUST to get gamerTag
				try
				{
					StreamReader tr = null;
					try
					{
						tr = File.OpenText(fullPath);
						ScenarioLoadState st = new ScenarioLoadState(tr);
						if (st.NotEnd() && st.Iz("player"))
						{
							gt = st.ParseStringToEOL();
							// Dictionary.Add throws when the id is already present; the catch
							// skips that file, so the first file listed keeps the entry.
							GamerTagToGamerFileName.Add(gt, rawFileName);
						}
					}
					finally
					{
						if (tr != null)
							tr.Close();
					}
				}
				catch (Exception)
				{
				}
			}
		}
		#endregion

		#region Rumble gamepad device

		public void Rumble(float left, float right, float seconds)
		{
			if (IsLocal == false || IsAI)
				return;
			RumbleRight = right;
			RumbleLeft = left;
			// Storing the original duration lets UpdateRumble scale strength linearly down to zero
			// when decay is on.
			RumbleCountdownTimerOrig = RumbleCountdownTimer = seconds;
			RumbleDecay = false;
		}

		public void Rumble(float left, float right, float seconds, bool decay)
		{
			if (IsLocal == false || IsAI)
				return;
			RumbleRight = right;
			RumbleLeft = left;
			RumbleCountdownTimerOrig = RumbleCountdownTimer = seconds;
			RumbleDecay = decay;
		}

		public void RumbleOff()
		{
			RumbleRight = 0;
			RumbleLeft = 0;
			RumbleCountdownTimerOrig = RumbleCountdownTimer = 0f;
		}

		public void UpdateRumble()
		{
			if (IsAI || IsRemote)
				return;
			float decay = 1f;
			if (RumbleCountdownTimer > 0)
			{
				RumbleCountdownTimer -= DeltaT;
				if(RumbleDecay && RumbleCountdownTimerOrig > 0)
				{
					// With decay on, strength scales by the remaining fraction. For example, 0.5 s
					// left of 2 s gives a factor of 0.25.
					decay = RumbleCountdownTimer / RumbleCountdownTimerOrig;
				}
			}
			else
			{
				// When the time runs out, both motors are zeroed and stay at zero until the next
				// Rumble call.
				RumbleCountdownTimer = 0;
				RumbleLeft = 0;
				RumbleRight = 0;
			}
			// Both motor values are clamped to 0..1 before being sent to the pad.
			RumbleLeft = Math.Max(RumbleLeft,0);
			RumbleLeft = Math.Min(1, RumbleLeft);
			RumbleRight = Math.Max(RumbleRight, 0);
			RumbleRight = Math.Min(1, RumbleRight);
			// No vibration is sent when there is no game pad.
			if(!NoGamePad)
				GamePad.SetVibration(this.PlayerControllerIndex,RumbleLeft*decay,RumbleRight*decay);
		}
		#endregion

		#region SfxListener Members

		/// <summary>
		/// Gets the players pseudo-position as a Listener location
		/// so that we can calculate decay over distance.
		/// </summary>
		/// <value>The position of the listener.</value>
		public Vector3 LookAtPointP
		{
			get { return LookAtPoint; }
		}

		/// <summary>
		/// Gets the view point P.
		/// </summary>
		/// <value>The view point P.</value>
		public Vector3 ViewPointP
		{
			get { return ViewPoint; }
		}

		/// <summary>
		/// Gets the projection P.
		/// </summary>
		/// <value>The projection P.</value>
		public Matrix ProjectionP
		{
			get { return Projection; }
		}

		/// <summary>
		/// Calculates the shadow map projection.
		/// </summary>
		/// <returns></returns>
		public Matrix CalculateShadowMapProjection()
		{
			return projection;
		}

		/// <summary>
		/// Positions the listener.
		/// </summary>
		/// <returns></returns>
		public Vector3 SfxListenerPosition()
		{
			// The listener sits on the ground plane under the look-at point, so distance falloff
			// ignores camera height.
			return new Vector3(LookAtPoint.X, 0, LookAtPoint.Z);
		}
		#endregion

		/// <summary>
		/// Call this to open the factory door for own team.
		/// </summary>
		internal void OpenFactoryDoor()
		{
			// A closed door starts the full cycle. A door that is already moving restarts at the
			// hold plus closing portion, which keeps it open without replaying the whole cycle.
			if (FactoryDoorTimer <= 0)
            {
                FactoryDoorTimer = FACTORY_DOOR_TOTAL_TIME;
            }
			else
            {
                FactoryDoorTimer = FACTORY_DOOR_DOWN_TIME + FACTORY_DOOR_HOLD_TIME;
            }
		}

		/// <summary>
		/// Call this to open factory doors for every opponent
		/// </summary>
		internal void OpenOtherFactoryDoors()
		{
			for (int i = 0; i < Gm.Players.Count; i++)
			{
				Player p = Gm.Players[i];
				// Every player except this one opens their door.
				if (p != this)
					p.OpenFactoryDoor();
			}
		}

		/// <summary>
		/// Calculates the final statistics this player has accure during play
		/// and saves/computes them in the Stats object for playing later.
		/// </summary>
		internal void CalcFinalStats()
		{
			// Garage and mine counts are taken once, when the game ends.
			this.Stats.GaragesHeld = GarageCount();
			this.Stats.GoldminesHeld = MineCount();
		}

		/// <summary>
		/// Finds the truck by id.
		/// </summary>
		/// <param name="id">The id.</param>
		/// <returns></returns>
		internal Truck FindTruckById(int id)
		{
			for (int i = 0; i < this.Vehicles.Count; i++)
			{
				Vehicle veh = this.Vehicles[i];
				// A vehicle with a matching id that is not a truck is skipped, and the search
				// continues.
				if (veh.Id == id && veh is Truck)
					return (Truck)veh;
			}
			return null;
		}

		internal Vehicle FindVehicleById(int id)
		{
			for (int i = 0; i < this.Vehicles.Count; i++)
			{
				Vehicle veh = this.Vehicles[i];
				if (veh.Id == id)
					return veh;
			}
			return null;
		}

		/// <summary>
		/// Finds the truck by id, but in the defunct (dead) list instead of the active list
		/// </summary>
		/// <param name="id">The id.</param>
		/// <returns></returns>
		internal Truck FindDefunctTruckById(int id)
		{
			for (int i = 0; i < VehiclesDefunct.Count; i++)
			{
				if (VehiclesDefunct[i].Id == id)
					return (Truck) VehiclesDefunct[i];
			}
			return null;
		}

		/// <summary>
		/// Scenario size has changed (map loaded during editor, network game started, etc..)
		/// </summary>
		public void ScenarioBoardSizeChanged()
		{
			// Only non-AI players hold scene instances, so only they clear them before the
			// trackers are rebuilt.
			if (IsAI == false)
			{
				scene.RemoveAllInstances();
				// The tool preview's model went with them, so the preview is made again.
				TheBlueprint = null;
			}
			CreateTileTrackers();
		}

		/// <summary>
		/// Creates the tile trackers from scratch.
		/// </summary>
		public void CreateTileTrackers()
		{
			// Trackers are indexed [y][x], matching Sc.Board, and one is created per tile. Calling
			// this again replaces all per-tile state, including extra movement costs and fog.
			TileTrackers = new PlayerTileTracker[Sc.HeightInTiles][];
			for (int y = 0; y < Sc.HeightInTiles; y++)
			{
				TileTrackers[y] = new PlayerTileTracker[Sc.WidthInTiles];
				for (int x = 0; x < Sc.WidthInTiles; x++)
				{
					PlayerTileTracker pi = new PlayerTileTracker(this, new Point(x, y));
					TileTrackers[y][x] = pi;
				}
			}
		}

		/// <summary>
		/// The reference to the Tile has changed state.  Update the visual object that
		/// represents it on the screen. Also handle fog of war.  This function is also
		/// called when ScenarioSource.LoadAndProcessBoard() is updating multiple tiles such
		/// as those in a bridge.
		/// This is not used for AI; AI does not keep visual objects since it does not render.
		/// </summary>
		/// <param name="t">The tile receiving the update</param>
        /// <param name="IsRecursiveBrdegeEnd">internal only; keep this at default param to indicate
        /// that this is not a check for the apron end of a bridge, etc..
        /// since we need to check two tiles.
        /// </param>
        public void ScenarioTileStateChanged(Tile t, bool IsRecursiveBrdegeEnd)
        {
			// Tiles outside the tracker grid are ignored, which happens while the trackers are
			// missing or are smaller than the board.
			if (t == null
                || this.IsAI
                || TileTrackers == null
                || TileTrackers.Length <= t.BoardY
				|| TileTrackers[t.BoardY].Length <= t.BoardX)		//Ingame load board empty hasn't run yet
				return;

            PlayerTileTracker ptt = TileTrackers[t.BoardY][t.BoardX];

            // When the far end of a bridge changes, the apron end is repainted as well. The
            // recursive call passes true so it does not bounce back to this tile again.
            if(t.IsBridgeFarEnd && IsRecursiveBrdegeEnd == false)
            {//Make sure bridge painting (or clearing) occurs at both tiles, not just the far near end,
                //because when doing fog of war removal, we only get tile state update calls for the apron 
                //end (the default initial calculateTiles(), etc..) and not for more than one tile at a time.
                ScenarioTileStateChanged(t.OtherEndOfBridge, true);
            }

			// A foggy tile keeps whatever visuals it already had; nothing below runs for it.
			if (IsFoggy(t))
			{
				return;
			}
            else
            {
				ptt.TheColor = Vector3.One;	//white
            }
			// Colour rules: an owning player's colour wins. In the editor, a factory takes its
			// suggested team's colour, where the team value is offset from One to index the
			// colour table, and other tiles take their owner colour. Unowned tiles otherwise stay
			// white.
			Player p = t.OwnerPlayer;
			if (p != null)
			{
				ptt.TheColor = p.PositionColorColor.ToVector3();
			}
			else if (Gm.IsEditing)
			{
				if (t.IsFactory)
				{
					if (t.SuggestedTeam == PlayerPositionType.None)
						ptt.TheColor = Color.White.ToVector3();
					else
						ptt.TheColor = PlayerPositionColorValues[(int)t.SuggestedTeam - (int)PlayerPositionType.One].ToVector3();
				}
				else if (t.Owner == PlayerPositionType.None)
					ptt.TheColor = Color.White.ToVector3();
				else
					ptt.TheColor = t.OwnerColor.ToVector3();
			}
			//Update models:
			if ((ptt.TheModel == null && ptt.TheAnimatedModel == null) || ptt.ModelId() != t.GroundModelId)
            {
				//model kind has changed to t.GroundModelId
				if (t.GroundModelId == DetourModel.FactoryModel.ModelId)
				{
					ptt.TheAnimatedModel = new DetourAnimatedModel(scene, t.GroundModelId);
				}
				else if (t.GroundModelId == DetourModel.RubbleModel.ModelId)
				{
					ptt.TheModel = scene.CreateInstance<DetourModel>(
						DetourModel.RubbleModel, ref IdentityMat, false);
				}
				else if (t.GroundModelId == DetourModel.CityModel.ModelId)
				{
					ptt.TheModel = scene.CreateInstance<DetourModel>(
						DetourModel.CityModel, ref IdentityMat, false);
				}
				else if (t.GroundModelId == DetourModel.SuburbiaModel.ModelId)
				{
					ptt.TheModel = scene.CreateInstance<DetourModel>(
						DetourModel.SuburbiaModel, ref IdentityMat, false);
				}
				else if (t.GroundModelId == DetourModel.JaggedMountainModel.ModelId)
				{
					ptt.TheModel = scene.CreateInstance<DetourModel>(
						DetourModel.JaggedMountainModel, ref IdentityMat, false);
				}
				else if (t.GroundModelId == DetourModel.MountainModel.ModelId)
				{
					ptt.TheModel = scene.CreateInstance<DetourModel>(
						DetourModel.MountainModel, ref IdentityMat, false);
				}
				else
				{
					ptt.TheModel = DetourModel.GetInstance(scene, t.GroundModelId);
				}
            }

			if (t.Artifact == null && ptt.TheArtifact != null)
			{
                //The tile might not actually have an artifact, but current reference was not cleared.
				ptt.TheArtifact.Dispose();
				ptt.TheArtifact = null;
            }
            else if(t.Artifact != null && ptt.TheArtifact == null)
            {
                //the tile artifact was added since our version of the reference was cleared,i.e.
                //the reference to the Tile has changed state. Update the visual object that represents it;
                //the most common occurance is editor or network changes
                //to factories "bought" from neutral into particular colors, or vice versa
                    
                ptt.TheArtifactVertOffset = t.Artifact.VertOffset;
                ptt.TheArtifact = DetourModel.GetInstance(scene, t.Artifact.ModelId);
                ptt.TheArtifact.TeamColor = p == null ? Color.White.ToVector3() : p.PositionColorColor.ToVector3();
            }
            else if (ptt.TheArtifact != null)
            {
                //reference both exist, but the reference just changed, i.e. the reference to the
                //Tile has changed state. Update the visual object that represents it;
                //the most common occurance is editor or network changes to factories "bought"
                //from neutral into particular colors, or vice versa

                if (t.ArtifactModelId != ptt.TheArtifact.ModelID)
                {//kind differs; dispose of it and recreate it
                    ptt.TheArtifact.Dispose();
                    ptt.TheArtifactVertOffset = t.Artifact.VertOffset;
                    ptt.TheArtifact = DetourModel.GetInstance(scene, t.Artifact.ModelId);
                }
                ptt.TheArtifact.TeamColor = p == null ? Color.White.ToVector3() : p.PositionColorColor.ToVector3();
            }
            
			//models are now the same kind as t.GroundModelId
			ptt.Rotation = t.RotationRads;
            //Artifact, if any
            if(t.Artifact != null)
            {
                ptt.TheArtifactRotation = t.Artifact.RotationRads;
                ptt.TheArtifactElevation = t.Artifact.ElevationRads;
            }
            //Assume that we have a reference to correct model instances now
            ptt.CalcAndSetModelMatrix();
			if (ptt.TheModel != null)
			{
				ptt.TheModel.TeamColor = ptt.TheColor;
			}
            // The artifact colour is set last from the tile's virtual owner. This overrides the
            // owner-based tint applied above, and it also overwrites ptt.TheColor after the ground
            // model has already been tinted.
            if(ptt.TheArtifact != null)
            {
                if (t.VirtualOwner == PlayerPositionType.None)
                {
                    ptt.TheArtifact.TeamColor = ptt.TheColor = Color.White.ToVector3();
                }
                else
                {
                    ptt.TheArtifact.TeamColor = ptt.TheColor = t.OwnerColor.ToVector3();
                }
            }
        }

		/// <summary>
		/// Reference to Vehicle has changed state.  Nothing is updated here.
		/// </summary>
		/// <param name="v">The v.</param>
		public void ScenarioVehicleStateChanged(Vehicle v)
		{
		}

		/// <summary>
		/// Refreshes the board graphics.  Only used when model regeneration is occurring (which
		/// is intended for visual development and debugging only).
		/// </summary>
		public void RefreshBoardGraphics()
		{
			for (int j = 0; j < Sc.HeightInTiles; j++)
			{
          		for (int i = 0; i < Sc.WidthInTiles; i++)
				{
					Tile t = Sc.Board[j][i];
					int newTileId = t.GroundModelId;
					int artifactId = -1;
					if (t.Artifact != null)
						artifactId = t.ArtifactModelId;
					// Setting a different id and then setting the original one back forces a model
					// id change, so the visual is regenerated. Grass swaps to water because a
					// grass-to-grass change would not differ; every other id swaps to grass.
					if (newTileId == DetourModel.GrassModel.ModelId)
						t.GroundModelId = DetourModel.WaterModel.ModelId;
					else
						//Refresh/ cause tile regeneration, particularly to update roadway meshes
						t.GroundModelId = DetourModel.GrassModel.ModelId;
					t.GroundModelId = newTileId;
					// Writing the artifact id back the same way makes the artifact regenerate too.
					if (artifactId != -1)
					{
						t.ArtifactModelId = artifactId;
					}
				}
			}
		}

		/// <summary>
		/// Determines whether the specified Tile is currently NOT in a foggy state for the player.
		/// </summary>
		/// <param name="t">The Tile in question</param>
		/// <returns>
		/// True if the Tile is not in fog state, either because it has been scouted or because it is adjacent to 
		/// a ground Tile that is not in fog state.
		/// </returns>
		internal bool IsNotFoggy(Tile t)
		{
			// A null tile counts as both foggy and not foggy, because both overloads return true
			// for null.
			if (t == null)
				return true;
			return TileTrackers[t.BoardY][t.BoardX].IsFoggy == false;
		}

		/// <summary>
		/// Determines whether the specified Tile is currently NOT in a foggy state for the player.
		/// </summary>
		/// <param name="pt">The point representing the location of the ground Tile</param>
		/// <returns>
		/// True if the Tile is not in fog state, either because it has been scouted or because it is adjacent to 
		/// a ground Tile that is not in fog state.
		/// </returns>
		internal bool IsNotFoggy(Point pt)
		{
			// The Point overloads return false for both questions while TileTrackers is null.
			return TileTrackers != null && TileTrackers[pt.Y][pt.X].IsFoggy == false;
		}

		/// <summary>
		/// Determines whether the specified Tile is currently in a foggy state for the player.
		/// </summary>
		/// <param name="t">The Tile in question</param>
		/// <returns>
		/// True if the Tile is in fog state because it has not been scouted or adjacent to a ground Tile scouted.
		/// </returns>
		internal bool IsFoggy(Tile t)
		{
			if (t == null)
				return true;
			return TileTrackers[t.BoardY][t.BoardX].IsFoggy;
		}

		/// <summary>
		/// Determines whether the specified Tile is currently in a foggy state for the player.
		/// </summary>
		/// <param name="pt">The point representing the location of the ground Tile</param>
		/// <returns>
		/// True if the Tile is in fog state because it has not been scouted or adjacent to a ground Tile scouted.
		/// </returns>
		internal bool IsFoggy(Point pt)
		{
			return TileTrackers != null &&  TileTrackers[pt.Y][pt.X].IsFoggy;
		}
		}
	}
