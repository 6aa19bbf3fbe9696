/*
 * Holds one game map's tile board and the rules around it. It loads and saves the .scn text
 * format, runs the per-frame Update (scenario clock, time-limit winner, survival weather, wetlands
 * protest, tutorial script, network tile sync and board scrolling), draws the minimap, and answers
 * the road, bridge, tunnel and path questions that players, AI and network messages ask. Board is
 * a jagged array indexed [row][column], that is [y][x], with HeightInTiles and WidthInTiles kept
 * in step with it by SetupEmptyBoard, NullifyBoard and ResizeBoard. Much state is shared with the
 * global Gm (players, screens, mode flags) and the scenario singleton reached as Sc or
 * DetourBase.Sc. A load runs ClearScenario, then Load (SetupEmptyBoard plus tile parsing), then
 * factory, mine, garage and player-side validation; in-game edits go through the ClearTile* and
 * Add* methods, which end in ProcessRoadChange.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Windows.Forms;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

using PalmEngine;
using PalmEngine.Rendering;
using PalmEngine.Particles;

using Detour.Screens;
using Detour.Communicators;
using Detour.GamePlay;
using Detour.Graphics;

namespace Detour
{
    /// <summary>
    /// Serves as the LoadStoreI object through Load and Store, and as a non-positional sound source
    /// at the origin through the three Sfx methods near the end.
    /// </summary>
    public class Scenario : DetourBase, LoadStoreI, global::Detour.Sfx.SfxSource
    {
        //----------- Fields --------------

        // Shockingly dark magic. This gives a UID to each custom map (i.e. any map that doesn't have a real UID) on the fly as the user loads their custom maps
        // to check them for newness, etc. Each time we give one a UID, we bump this counter up. I know, shocking. But, it has the same number for all custom maps,
        // so we can still select all of them at once for a deletion etc.
        public static int UidForCustomMaps = 9999;

        /// <summary>
        /// Assigned directly rather than through Name, so this resource value is never passed
        /// through SanitizeScenarioName.
        /// </summary>
        private string _Name = Properties.Resources.default_lobby_map;

        /// <summary>
        /// The setter drops each '/', '\\', ':' and '~', so setting "my/map:1" stores "mymap1";
        /// other characters pass through unchanged.
        /// </summary>
        public string Name { // This class will not let bad filesystem characters into its Name, so the database can simply use from the Name of a scenario to reference it uniquely... (Necessary for Xbox live as a database primary key)
            get
            {
                return _Name;
            }
            set
            {
                _Name = SanitizeScenarioName(value);
            }
        }

        /// <summary>
        /// Starts at the shared custom value, is replaced by a "uid" line in Load, and is forced
        /// back to UidForCustomMaps whenever SaveToFile writes to MyMaps.
        /// </summary>
        public int TheUid = UidForCustomMaps; // This is some unique id number that we can assign to two scenarios that really are the same scenario to say that they are the same scenario.
        // Because of the nature of the Detour filesystem it is not good enough that a duplicate be saved to a different filename. Detour assumes files with the same name are the same file. We need this unique id so the chances are higher that we can detect that, under two different names, the user actually has the same two scenario files...
        public bool OutstandingScrollEvent = false;
        public bool newSegHappened = false;
        /// <summary>
        /// Records which folder LoadFromFile read from, so callers can tell default maps from user
        /// or recent maps.
        /// </summary>
        public ScenarioSource SourceLocation = ScenarioSource.DefaultMaps;

        /// <summary>
        /// Each value picks a folder in SourceLocationToPath: DefaultMaps under the title's Content
        /// folder, the other two under Gm.StoragePath.
        /// </summary>
        public enum ScenarioSource
        {
            MyMaps,
            DefaultMaps,
            RecentMaps // A place where we store maps the user has only visited (and that are not in "MyMaps")
        };

        /// <summary>
        /// The numeric values are cast to int and used as an altitude clip by RemoveVehiclesOnTile:
        /// a vehicle on the cleared tile is removed only when its LocationBoard.Y is below the
        /// value, so All (100000) takes every vehicle and MidAltitude (1000) spares higher ones.
        /// </summary>
        public enum TileClearVehicleLevel
        {
            All = 100000,
            MidAltitude = 1000 // Clears all half constructing, other half flying trucks
        };

        /// <summary>
        /// Seconds between random weather changes in survival games; Update reloads
        /// TimeUntilWeatherChange from this after each change.
        /// </summary>
        public static int TimeTillWeatherChangeSetting = 147;
        /// <summary>
        /// Counted down by DeltaT in Update only while Gm.IsSurvival is set.
        /// </summary>
        public float TimeUntilWeatherChange = TimeTillWeatherChangeSetting;

        /// <summary>
        /// Read from a "gamertag" line to end of line, and written back by Store only when not
        /// null.
        /// </summary>
        public string GamerTag = null;

        /// <summary>
        /// Each ping is advanced every frame in UpdateMinimapPings, removed once it reports
        /// NeedsRemoval, and drawn by DrawMinimap only while Gm.IsPlaying.
        /// </summary>
        public List<MinimapPingState> MinimapPings = new List<MinimapPingState>();
        /// <summary>
        /// When set, Update calls its Update each frame unless the game is hard paused; while it is
        /// null or paused, Tutorial.Script.TutorialPrompt is cleared instead.
        /// </summary>
        public Tutorial.Script TheScript = null;
        public TalkingHeadManager TheCrease = null;
        public TalkingHeadManager TheRightActor = null;

        /// <summary>
        /// True while either talking-head manager exists and is deployed; a null manager counts as
        /// not deployed.
        /// </summary>
        public bool IsAnyTalkingHeadDeployed
        {
            get
            {
                return (TheCrease != null && TheCrease.IsDeployed) || (TheRightActor != null && TheRightActor.IsDeployed);
            }
        }

        /// <summary>
        /// The same test as IsAnyTalkingHeadDeployed, but made static by reading the managers
        /// through Detour.Sc, so it needs no Scenario reference.
        /// </summary>
        public static bool IsDialogShowing
        {
            get
            {
                return (Detour.Sc.TheCrease != null && Detour.Sc.TheCrease.IsDeployed) || (Detour.Sc.TheRightActor != null && Detour.Sc.TheRightActor.IsDeployed);
            }
        }

        /// <summary>
        /// -1 means the map is not single player; Load sets Singleplayer from this value, and Store
        /// writes it only when Singleplayer is true.
        /// </summary>
        public int SingleplayerIdx = -1;
        /// <summary>
        /// One colour per "ai" line; Store writes them back in this order, and LoadInfo collects
        /// them into ScenarioFileInfo.AIPlayerColors.
        /// </summary>
        public List<Player.PlayerColor> SingleplayerAIs = new List<Player.PlayerColor>();

        /// <summary>
        /// Filled by UpdateUidAndFileNameCaches from the DefaultMaps folder: uid to bare file name
        /// (no folder, no ".scn"), keeping the first file found for each uid.
        /// </summary>
        public static Dictionary<int, string> MapUidToName = new Dictionary<int, string>();
        /// <summary>
        /// Keyed by the full path that Directory.GetFiles returned, mapping to that file's uid.
        /// </summary>
        public static Dictionary<string, int> MapNameToUid = new Dictionary<string, int>();

        /// <summary>
        /// Set by a "melterix" line, and forced true by LoadFromFile for any map read from
        /// DefaultMaps; Store writes it back as a bare "melterix" line.
        /// </summary>
        public bool IsMelterixMap = false;
        public bool IsTurretDefenseMap = false;
        /// <summary>
        /// Records the noAIPlayers argument of the last LoadFromFile so later code can tell how the
        /// AI list was handled.
        /// </summary>
        public bool LoadedWithNoAIPlayersSet = false;

        public bool Singleplayer = false;
        /// <summary>
        /// Set by a "singleplayeronly" line; it must be read before a "truckswin" line, because
        /// Load applies TrucksToWin only when this is already true.
        /// </summary>
        public bool SingleplayerOnly = false; // True if this is an exclusively single player map (i.e. no multiplayer access)
        /// <summary>
        /// Seconds left of the wetlands protest started by CharityOn; Update counts it down, calls
        /// CharityOff at zero, and holds it at 2 in turret-defense games.
        /// </summary>
        public float CharityTime = 0;
        /// <summary>
        /// While CharityTime is non-zero, only the player with this gamer tag may build on wetlands
        /// (see IsRoadable, IsRoadOrRoadable and IsBridgeLandingSpot).
        /// </summary>
        public string CharityGamerTag = null;
        /// <summary>
        /// Colour of the player who started the protest, or white when the gamer tag matched no
        /// player.
        /// </summary>
        public Color CharityColor = Color.White;
        /// <summary>
        /// Protester models made by CharityOn; CharityUpdate bobs and prunes them, and CharityOff
        /// disposes and clears all of them.
        /// </summary>
        public List<global::Detour.Graphics.DetourModel> CharityModels = new List<global::Detour.Graphics.DetourModel>();
        //-----------------------------------
        public Tile[] Factories = new Tile[5]; // Stores an array that contains all of the factory tiles available on the map
        /// <summary>
        /// Rebuilt from scratch by ValidateGaragesAndMines; a tile that is both a garage and a mine
        /// lands only here.
        /// </summary>
        public List<Tile> Garages = new List<Tile>(); // List of tiles that are garages available for building trucks
        /// <summary>
        /// Rebuilt by ValidateGaragesAndMines from tiles whose IsAddonMine is true and
        /// IsAddonGarage is false.
        /// </summary>
        public List<Tile> Mines = new List<Tile>(); // List of tiles that are mines available for building trucks

        /// <summary>
        /// Read from the "version" line but otherwise unused here; Store always writes 1.
        /// </summary>
        public int Version = 1;
        /// <summary>
        /// 1 means no real board yet: NullifyBoard leaves a 1x1 board and HasBeenLoaded tests for
        /// width above 1.
        /// </summary>
        public int WidthInTiles = 1;
        public int HeightInTiles = 1;

        /// <summary>
        /// Tile grids read once from DefaultMaps segment files by LoadAllSegmentsIf;
        /// InsertNewSegmentRow copies one of their rows into row 0 of Board on each scroll step.
        /// </summary>
        public List<Tile[][]> Segments = new List<Tile[][]>();

        private Tile[][] _board = null;
        /// <summary>
        /// Rows are indexed by y and columns by x, so a tile at board point (x, y) is Board[y][x].
        /// </summary>
        public Tile[][] Board
        {
            get
            {
                return _board;
            }
            set
            {
                _board = value;
            }
        }

        private bool _isSegmentMode = false;
        /// <summary>
        /// When true, Update drives UpdateScrollingMode, CanMoveTruckTo forbids row 0, and vehicle
        /// removal on tile changes spares trucks.
        /// </summary>
        public bool IsSegmentMode
        {
            get
            {
                return _isSegmentMode;
            }
            set
            {
                _isSegmentMode = value;
            }
        }

        // These are scenario specific parameters that we save with the board.
        public float ScrollRatePerSecond = 100.0f;

        /// <summary>
        /// World units scrolled toward the next row; once it exceeds TileSpacing (254) the leader
        /// broadcasts ScrolledBoard, which at the default rate of 100 per second takes about 2.54
        /// seconds.
        /// </summary>
        public float ScrollOffset = 0;
        /// <summary>
        /// Which grid in Segments InsertNewSegmentRow reads its new row 0 from.
        /// </summary>
        public int currentSegmentIdx = 0;
        /// <summary>
        /// Which row of that segment grid becomes the new row 0.
        /// </summary>
        public int currentRowIdx = 0;
        /// <summary>
        /// Advanced only while scrolling is running and not paused; GameStarted resets it to 0.
        /// </summary>
        public float secondsSinceLastSegment = 100.0f;
        public float secondsSinceLastSpeedup = 100.0f;
        /// <summary>
        /// When this reaches 2, UpdateScrollingMode resets secondsSinceLastSpeedup on the leader.
        /// </summary>
        public int segmentsSinceLastSpeedup = 0;
        /// <summary>
        /// Seconds of scroll pause left; while above zero, UpdateScrollingMode counts this down
        /// instead of moving ScrollOffset.
        /// </summary>
        public float ScrollPause = 0.0f;
        /// <summary>
        /// Incremented once per InsertNewSegmentRow and reset by GameStarted.
        /// </summary>
        public int TotalRowsScrolled = 0;
        /// <summary>
        /// Row cursor for UpdateSomeTileStates, which sends the board to clients a few rows at a
        /// time and wraps to 0 after the last row.
        /// </summary>
        private int _tileStateRow = 0;
        /// <summary>
        /// Game time in seconds of the last UpdateSomeTileStates call, so the host sends at most
        /// one chunk per second.
        /// </summary>
        private double _lastTileUpdate;

        // FLAGS
        public Boolean[] IsDamaged = new Boolean[] { true, true, true, true, true };
        /// <summary>
        /// A second set of five flags, the predictive counterpart of IsDamaged.
        /// </summary>
        public Boolean[] IsDamagedPredictive = new Boolean[] { true, true, true, true, true };
        /// <summary>
        /// Set by edits that go through ProcessRoadChange or the Add* building methods, and cleared
        /// by a successful load or save.
        /// </summary>
        public bool IsDamagedInEditor = false;
        /// <summary>
        /// Menu actions this map forbids, read from "exclude" lines and written back one line per
        /// entry by Store.
        /// </summary>
        public List<Player.MenuItemId> ExcludedActions = new List<Player.MenuItemId>();

        // Energy System
        private float _coinsPerSecond = 0.8f;
        /// <summary>
        /// Coin rate of the energy system; kept here but not read by this class.
        /// </summary>
        public float CoinsPerSecond
        {
            get { return _coinsPerSecond; }
            set { _coinsPerSecond = value; }
        }
        /// <summary>
        /// Copied into every player's Coins after each successful Load.
        /// </summary>
        public float StartCredits = 5.0f;
        private int _trucksToWin = 10;
        /// <summary>
        /// Stored as a float by Store; Load only applies a "truckswin" line on single-player-only
        /// maps.
        /// </summary>
        public int TrucksToWin
        {
            get { return _trucksToWin; }
            set { _trucksToWin = value; }
        }

        // Completion reporting
        public int GarageCount = 0;
        /// <summary>
        /// Recounted by RefreshMineAndGarageCounts; a tile that is both a mine and a garage counts
        /// only as a mine.
        /// </summary>
        public int MineCount = 0;

        /// <summary>
        /// 20 minutes; Update ends a non-tutorial game with a winner decision once
        /// TotalScenarioSeconds reaches this, and any value of zero or below turns the limit off.
        /// </summary>
        public float TimeLimitSeconds = 20 * 60;
        /// <summary>
        /// Game clock for this map; only ticks when the frame is not frozen and the screen is the
        /// game or chat input, or more than one real player is present.
        /// </summary>
        public float TotalScenarioSeconds = 0;
        /// <summary>
        /// Recomputed after every Load as true when any tile is wetlands.
        /// </summary>
        public bool HasSwamps = false;
        /// <summary>
        /// Side in pixels of the square area the minimap is fitted into.
        /// </summary>
        public static int MINIMAP_SIZE = 360;

        /// <summary>
        /// Loaded by LoadResources from the content pipeline.
        /// </summary>
        public static Texture2D MiniMapPing;

        public static Matrix FogView;
        /// <summary>
        /// Filled by the static constructor in the order +x, -x, +y, -y; the two axis arrays share
        /// the same Point values.
        /// </summary>
        public static Point[] AdjacentDeltas = new Point[4]; // Four directions around a tile (north, south, east, west)
        public static Point[] AdjacentNorthSouthDeltas = new Point[2];
        public static Point[] AdjacentEastWestDeltas = new Point[2];
        /// <summary>
        /// Twelve offsets two tiles out from a tile on each side, each spread one tile to either
        /// side: three for -y, three for +y, three for -x, three for +x.
        /// </summary>
        public static Point[] TruckSaveDeltas = new Point[12]; // All points around 1 tile away, but towards the corners

        //----------- Constructor ---------
        public Scenario()
        {
            // ClearScenario leaves Name as the new-game name; this then overrides it with the
            // lobby map name, bypassing the sanitizing setter.
            ClearScenario();
            _Name = Properties.Resources.default_lobby_map;
        }

        //------------- Static Methods -------
        static Scenario()
        {
            // Each assignment fills one slot of the four-way array and one of the two-way arrays
            // with the same Point.
            AdjacentEastWestDeltas[0] = AdjacentDeltas[0] = new Point(1, 0);
            AdjacentEastWestDeltas[1] = AdjacentDeltas[1] = new Point(-1, 0);
            AdjacentNorthSouthDeltas[0] = AdjacentDeltas[2] = new Point(0, 1);
            AdjacentNorthSouthDeltas[1] = AdjacentDeltas[3] = new Point(0, -1);


            // Offsets two rows up (-y), spread from x-1 to x+1.
            TruckSaveDeltas[0] = new Point(-1, -2);
            TruckSaveDeltas[1] = new Point(0, -2);
            TruckSaveDeltas[2] = new Point(1, -2);

            // Offsets two rows down (+y).
            TruckSaveDeltas[3] = new Point(-1, 2);
            TruckSaveDeltas[4] = new Point(0, 2);
            TruckSaveDeltas[5] = new Point(1, 2);

            // Offsets two columns left (-x), spread from y-1 to y+1.
            TruckSaveDeltas[6] = new Point(-2, -1);
            TruckSaveDeltas[7] = new Point(-2, 0);
            TruckSaveDeltas[8] = new Point(-2, 1);

            // Offsets two columns right (+x).
            TruckSaveDeltas[9] = new Point(2, -1);
            TruckSaveDeltas[10] = new Point(2, 0);
            TruckSaveDeltas[11] = new Point(2, 1);
        }

        // ---------- Public Help Methods ----------

        public static void LoadResources()
        {
            // Loads the minimap ping texture; needs Gm.Content to be ready.
            MiniMapPing = Gm.Content.Load<Texture2D>("GUI\\minimap_ping");
        }

        /// <summary>
        /// The scenario name with ".scn" appended; this is the file name used by SaveToFile.
        /// </summary>
        public string FileName
        {
            get
            {
                return ComposeFileName(Name);
            }
        }

        /// <summary>
        /// Appends ".scn" unconditionally, so "desert" becomes "desert.scn" and a name already
        /// ending in ".scn" gains a second one.
        /// </summary>
        public static string ComposeFileName(string fileNameWithNoScnOnTheEnd)
        {
            return fileNameWithNoScnOnTheEnd + ".scn";
        }

        /// <summary>
        /// Returns the scenario and much shared game state to a blank condition: particles, scan
        /// wave, board, name, uid, mode flags, tutorial highlights and freezes, per-player
        /// exclusions, vehicles, scanner towers and stats. LoadFromFile and Load both start here,
        /// so anything set before a load is lost.
        /// </summary>
        public void ClearScenario()
        {
            // Particles and the scan wave belong to the old board, so they are cleared or hidden
            // before it is dropped.
            ParticleEffect.ClearParticles();
            if (Graphics.ScanWave.Instance != null)
            {
                Graphics.ScanWave.Instance.Visible = false;
            }
            // Replaces the board with a 1x1 placeholder, which makes HasBeenLoaded false until a
            // real board is built.
            NullifyBoard();
            // Goes through the Name setter, so the resource value is sanitized.
            Name = Properties.Resources.default_new_game_name;
            TheUid = UidForCustomMaps;
            IsMelterixMap = false;
            IsTurretDefenseMap = false;
            IsSegmentMode = false;
            ScrollOffset = 0;
            Version = 1;
            if (TheCrease != null)
                TheCrease.AsHippie = false;
            MineCount = GarageCount = 0;
            SingleplayerAIs.Clear();
            SingleplayerIdx = -1;
            Singleplayer = false;
            Weather.Current = Weather.WeatherType.Day;
            Tutorial.HighlightTilesNode.ClearHighlights();
            Tutorial.FreezeNode.ClearFreeze();
            Tutorial.ClearIconFlashersNode.ClearFlashers();
            Tutorial.ClearTargetNode.ClearTarget();
            // Per-player action exclusions are cleared separately from this scenario's
            // ExcludedActions, which Load fills again from "exclude" lines.
            for (int i = 0; i < Gm.Players.Count; i++)
            {
                Gm.Players[i].ExcludedActions.Clear();
            }
            // Clears the global credit and frame freezes a tutorial script may have set.
            Gm.FreezeCredits = false;
            Gm.FreezeFlag = false;
            Tutorial.Script.EnableTriggers(false);
            TheScript = null;
            // Removes each player's vehicles, scanner towers and stats and drops their cached
            // factory tile set, since these refer to the old board.
            for (int i = 0; i < Gm.Players.Count; i++)
            {
                Gm.Players[i].Vehicles.Clear();
                Gm.Players[i].ScannerTowers.Clear();
                Gm.Players[i].Stats.Clear();
                Gm.Players[i].FactoryTileRawSet = null;
            }
            ClearAIFlags();
        }

        public void ClearAIFlags()
        {
            for (int row = 0; row < HeightInTiles; row++)
            {
                Tile[] tiles = Board[row];
                for (int col = 0; col < WidthInTiles; col++)
                {
                    for (int i = 0; i < 5; i++)
                    {
                    }
                }
            }
        }

        /** Counts and assigns MineCount and GarageCount values by examining the board */
        public void RefreshMineAndGarageCounts()
        {
            // Both counters are zeroed first, so repeated calls never accumulate.
            MineCount = GarageCount = 0;
            for (int row = 0; row < HeightInTiles; row++)
            {
                Tile[] tiles = Board[row];
                for (int col = 0; col < WidthInTiles; col++)
                {
                    // The else-if means a tile flagged both as mine and garage counts only as a
                    // mine.
                    if (tiles[col].IsAddonMine)
                        MineCount++;
                    else if (tiles[col].IsAddonGarage)
                        GarageCount++;
                }
            }
        }

        /// <summary>
        /// Board width in world units, for example 16 tiles x 254 = 4064.
        /// </summary>
        public int WidthInUnits
        {
            get
            {
                return (WidthInTiles * TileSpacing);
            }
        }

        /// <summary>
        /// Board height in world units, for example 20 tiles x 254 = 5080.
        /// </summary>
        public int HeightInUnits
        {
            get
            {
                return (HeightInTiles * TileSpacing);
            }
        }

        /// <summary>
        /// World units per tile; also written as the obsolete "tilespace" line by Store and used to
        /// turn world coordinates into board coordinates.
        /// </summary>
        public static int TileSpacing
        {
            get { return 254; }
        }

        /// <summary>
        /// Relies on NullifyBoard's 1x1 placeholder: any real board wider than one tile reports
        /// true.
        /// </summary>
        public bool HasBeenLoaded
        {
            get
            {
                return WidthInTiles > 1;
            }
        }

        /// <summary>
        /// Builds a width x height board of grass tiles with random quarter-turn rotations, after
        /// clearing the old board and all five factory slots. Border art and each player's
        /// board-size-dependent state are rebuilt before the tiles exist.
        /// </summary>
        public void SetupEmptyBoard(int width, int height)
        {
            NullifyBoard();
            Factories[0] = null;
            Factories[1] = null;
            Factories[2] = null;
            Factories[3] = null;
            Factories[4] = null;
            // Allocated as height rows; each row gets width tiles below.
            Board = new Tile[height][];
            HeightInTiles = height;
            WidthInTiles = width;

            // Regenerates the board border for the new size from the caution-stripe and checker
            // textures.
            Border.Instance.Generate(WidthInTiles, HeightInTiles, Gm.Content, "Effects/cautionstripes", "Effects/checker");

            // Players are told of the new size before the tiles are created.
            for (int p = 0; p < Gm.Players.Count; p++)
            {
                Gm.Players[p].ScenarioBoardSizeChanged();
            }

            for (int i = 0; i < HeightInTiles; i++)
            {
                Board[i] = new Tile[width];
                Tile[] row = Board[i];
                for (int j = 0; j < WidthInTiles; j++)
                {
                    row[j] = new Tile();
                    // Updates are suspended while a tile is set up and stay suspended until every
                    // row has been built.
                    row[j].SuspendStateUpdates();
                    row[j].GroundModelId = DetourModel.GrassModel.ModelId;
                    row[j].LocationBoard = new Point(j, i);
                    row[j].RotationRads = RandomRotation();
                }
            }
            // Second pass: state updates resume only after every tile of every row exists.
            for (int i = 0; i < HeightInTiles; i++)
            {
                Tile[] rowTiles = Board[i];
                for (int j = 0; j < WidthInTiles; j++)
                {
                    rowTiles[j].ResumeStateUpdates();
                }
            }
        }

        /// <summary>
        /// Picks one of four quarter-turn rotations with equal odds from one random draw, for
        /// example 0.6 gives ONEEIGHTY.
        /// </summary>
        public static float RandomRotation()
        {
            float rnd = (float)Detour.Rand.NextDouble();
            if (rnd < 0.25)
                return 0.0f;
            if (rnd < 0.5)
                return Tile.NINETY;
            if (rnd < 0.75)
                return Tile.ONEEIGHTY;
            return Tile.TWOSEVENTY;
        }

        /// <summary>
        /// Detaches and nullifies every tile of the current board, then installs a 1x1 placeholder
        /// so Board[0][0] always exists, and tells each player the board is gone.
        /// </summary>
        private void NullifyBoard()
        {
            if (Board != null)
            {
                for (int i = 0; i < HeightInTiles; i++)
                {
                    // Guards rows the array may lack, since HeightInTiles is trusted only as an
                    // upper bound here.
                    if (Board.Length > i)
                    {
                        Tile[] row = Board[i];
                        if (row != null)
                        {
                            for (int j = 0; j < WidthInTiles; j++)
                            {
                                // Updates are suspended before Nullify so the tile being torn down
                                // does not react to its own changes.
                                row[j].SuspendStateUpdates();
                                row[j].Nullify();
                                row[j] = null;
                            }
                        }
                    }
                }
            }

            // A single-tile board instead of null lets code that indexes Board keep working on an
            // empty scenario.
            Board = new Tile[1][];
            Board[0] = new Tile[1];
            Board[0][0] = new Tile();

            HeightInTiles = 1;
            WidthInTiles = 1;

            // Players drop board-dependent state after the placeholder is in place.
            for (int i = 0; i < Gm.Players.Count; i++)
            {
                Gm.Players[i].BoardNullified();
            }
        }

        /// <summary>
        /// Per-frame driver. Clock and time limit are skipped while frozen; weather, protest,
        /// script, tile updates, pings and scrolling run every frame as their conditions allow, and
        /// the network host sends one tile-state chunk per second outside survival.
        /// </summary>
        public void Update()
        {
            if (!Gm.FreezeFlag)
            {
                // The clock runs on the game or chat screens, or whenever more than one real
                // player is present, so single-player editing and pre-game screens do not use up
                // time.
                if (Gm.CurrentScreen is GameWrapper || Gm.CurrentScreen is ChatInput || Gm.CountOfRealPlayers > 1) // While they are editing or past leader screen, we don't tick the board clock...
                {
                    TotalScenarioSeconds += DeltaT;
                }

                // A limit of zero or below disables the time-out, and tutorials never time out.
                if (TimeLimitSeconds > 0)
                {
                    // And the decider is set to 20 minutes if it hasn't finished...

                    if (!Gm.IsTutorial && TotalScenarioSeconds >= TimeLimitSeconds)
                    {
                        if (Gm.WinnerGamertag == null)
                        {
                            if (Gm.IsLeaderBox)
                            {
                                // Looks for the player with the most trucks that reached the far
                                // edge. Counts 0, 3 and 5 leave the player with 5; counts 4 and 4
                                // end with p null because an equal count clears the current
                                // leader.
                                Player p = null;
                                for (int i = 0; i < Gm.Players.Count; i++)
                                {
                                    Player plyr = Gm.Players[i];
                                    if (plyr.Stats.TruckWinCount > 0)
                                    {
                                        if (p == null || p.Stats.TruckWinCount < plyr.Stats.TruckWinCount)
                                        {
                                            p = plyr;
                                        }
                                        else
                                            if (p != null && p.Stats.TruckWinCount == plyr.Stats.TruckWinCount)
                                            {
                                                p = null;
                                            }
                                    }
                                }

                                // Without a single leader the result is sent under the "TimeOut"
                                // gamer tag; in both branches the winning truck id is -1 because
                                // the win came from the clock, not a particular truck.
                                if (p == null) // Nobody has any trucks to winners...
                                {
                                    Gm.WinnerGamertagHost = "TimeOut";
                                    Gm.WinningTruckId = -1;
                                }
                                else
                                {
                                    Gm.WinnerGamertagHost = p.GamerTag;
                                    Gm.WinningTruckId = -1;
                                }

                                // Only the leader box decides, and it tells all machines through
                                // the Winner communicator.
                                Communicator.Communicators[(int)Winner.Id].Broadcast(null, Gm.WinnerGamertagHost, Gm.WinningTruckId);
                            }
                        }
                    }
                }
            }

            // Survival games change weather on a timer, not by map setting.
            if (Gm.IsSurvival)
            {
                TimeUntilWeatherChange -= DeltaT;
                if (TimeUntilWeatherChange < 0)
                {
                    TimeUntilWeatherChange = TimeTillWeatherChangeSetting;
                    // Next(11) yields 0 to 10, cast straight to the weather enum.
                    Weather.Current = (Weather.WeatherType)Detour.Rand.Next(11);
                }
            }

            // In turret defense the protest timer is pinned at 2 so it never runs out.
            if (Gm.IsTurretDefense)
            {
                CharityTime = 2;
            }
            else if (CharityTime > 0)
            {
                if (!Gm.IsGameHardPaused)
                {
                    // Bobs and prunes protesters before the timer is reduced; CharityOff runs once
                    // when the timer crosses zero.
                    CharityUpdate();
                    CharityTime -= DeltaT;
                    if (CharityTime <= 0)
                    {
                        CharityTime = 0;
                        CharityOff();
                    }
                }
            }
            // The tutorial script pauses with the game; otherwise the prompt is cleared each
            // frame.
            if (TheScript != null && !Gm.IsGameHardPaused)
            {
                TheScript.Update();
            }
            else
            {
                Tutorial.Script.TutorialPrompt = null;
            }

            // Tile updates run only during play, and only the leader box sends periodic truck
            // updates.
            if (Gm.IsPlaying)
            {
                UpdateAllTiles();

                if (Gm.IsLeaderBox)
                {
                    CheckVehicleUpdates();
                }
            }
            UpdateMinimapPings();

            // Scrolling starts only after the first 4 seconds of play and stops once a winner
            // exists.
            if (IsSegmentMode)
            {
                // if running in scrolling mode
                if (Gm.IsPlaying && Sc.TotalScenarioSeconds > 4 && !Gm.HasWinner)
                {
                    UpdateScrollingMode();
                }
            }
            // Only the host of an active network session sends tile state, and survival games skip
            // it.
            if (Gm.IsNetworkSessionActive && Gm.TheNetworkSession.IsHost)
            {
                if (!Gm.IsSurvival)
                {
                    if (Detour.Gt.TotalGameTime.TotalSeconds > _lastTileUpdate + 1.0)
                    {
                        _lastTileUpdate = Detour.Gt.TotalGameTime.TotalSeconds;
                        UpdateSomeTileStates();
                    }
                }
            }
        }

        /// <summary>
        /// Zero means no truck update has been timed yet.
        /// </summary>
        double LastVehicleUpdateTime = 0;

        /// <summary>
        /// The first call only records the time; after that an UpdateTruck broadcast goes out
        /// whenever more than 0.25 seconds have passed, at most one per frame.
        /// </summary>
        private void CheckVehicleUpdates()
        {
            if (LastVehicleUpdateTime == 0)
            {
                LastVehicleUpdateTime = Detour.Gt.TotalGameTime.TotalSeconds;
                return;
            }
            if (Detour.Gt.TotalGameTime.TotalSeconds - LastVehicleUpdateTime > 0.25)
            {
                Communicator.Communicators[(int)UpdateTruck.Id].Broadcast(null);
                LastVehicleUpdateTime = Detour.Gt.TotalGameTime.TotalSeconds;
            }
        }

        /// <summary>
        /// Sends a chunk of rows of tile state per call and advances _tileStateRow, wrapping to 0
        /// after the last row. For a 10-row board the chunks start at rows 0 and 4 with four rows
        /// each, then row 8 with two, and the cursor goes back to 0.
        /// </summary>
        public void UpdateSomeTileStates()
        {
            if (!Gm.IsPlaying)
            {
                return;
            }
            // We chunk them up, to avoid flooding the network
            if (_tileStateRow < Sc.HeightInTiles - 3)
            {
                // Broadcasts from column 0 across the full width, starting at the cursor row, four
                // rows at a time while at least four remain.
                Communicator.Communicators[(int)TileCommHelper.Id].Broadcast(null, 0, _tileStateRow, Sc.WidthInTiles, 4);
                _tileStateRow += 4;
            }
            else if (_tileStateRow < Sc.HeightInTiles - 2)
            {
                // Three rows when exactly three remain.
                Communicator.Communicators[(int)TileCommHelper.Id].Broadcast(null, 0, _tileStateRow, Sc.WidthInTiles, 3);
                _tileStateRow += 3;
            }
            else if (_tileStateRow < Sc.HeightInTiles - 1)
            {
                // Two rows when exactly two remain.
                Communicator.Communicators[(int)TileCommHelper.Id].Broadcast(null, 0, _tileStateRow, Sc.WidthInTiles, 2);
                _tileStateRow += 2;
            }
            else if (_tileStateRow < Sc.HeightInTiles)
            {
                Communicator.Communicators[(int)TileCommHelper.Id].Broadcast(null, 0, _tileStateRow, Sc.WidthInTiles, 2);
                _tileStateRow += 1;
            }
            if (_tileStateRow >= Sc.HeightInTiles) // and reset to avoid new broadcast on 0
            {
                _tileStateRow = 0;
            }
        }

        /// <summary>
        /// All pings are advanced first, then finished ones are removed in a second pass so the
        /// list is not changed while it is enumerated.
        /// </summary>
        private void UpdateMinimapPings()
        {
            foreach (MinimapPingState ping in MinimapPings)
            {
                ping.Update();
            }
            int i;
            for (i = 0; i < MinimapPings.Count; i++)
            {
                if (MinimapPings[i].NeedsRemoval)
                {
                    // Stepping i back one keeps the element that shifted into slot i from being
                    // skipped.
                    MinimapPings.RemoveAt(i);
                    i--;
                }
            }
        }

        /// <summary>
        /// Calls each tile's Update in row order; Update calls this only while playing.
        /// </summary>
        private void UpdateAllTiles()
        {
            for (int r = 0; r < HeightInTiles; r++)
            {
                for (int c = 0; c < WidthInTiles; c++)
                {
                    Board[r][c].Update();
                }
            }
        }

        /// <summary>
        /// Spawns a nuclear-style effect at location as two waypoint models owned by p: a mushroom
        /// cloud that grows over 1 s then swells and fades over 0.5 s, and a refraction sphere that
        /// grows and fades over 1 s. In survival, Z drifts by ScrollRatePerSecond per second, for
        /// example 100 units in the first second at the default rate.
        /// </summary>
        public void PlaceCloud(Player p, Vector3 location)
        {
            float mushroomMag = 2.0f;
            float heatRise = 0;
            if (Gm.IsSurvival)
            {
                heatRise = Sc.ScrollRatePerSecond;
            }
            // Main cloud
            WaypointModel w = new WaypointModel(p, new Vector3(location.X, 0, location.Z), DetourModel.MushroomcloudModel.ModelId, Color.White);
            // Added to the player's vehicle list so it updates and draws with that player's
            // vehicles.
            p.Vehicles.Add(w);
            // Immune to EMP, and DontRemoveOnTileChange makes RemoveVehiclesOnTile skip it when
            // its tile changes.
            w.EmpImmune = true;
            w.DontRemoveOnTileChange = true;
            // First phase: rises from 30 to 50 above location and scales uniformly from 0.2 to 2.0
            // (0.1 and 1.0 times the magnitude of 2).
            Interp.Interp3D intr = new Interp.Interp3D(null);
            float seconds = 1.0f;
            intr.X = Interp.Interp.GetInstance(location.X, location.X, seconds);
            intr.Y = Interp.Interp.GetInstance(location.Y + 30, location.Y + 50, seconds);
            intr.Z = Interp.Interp.GetInstance(location.Z, location.Z + heatRise * seconds, seconds);
            intr.ScaleX = Interp.Interp.GetInstance(0.1f * mushroomMag, 1.0f * mushroomMag, seconds);
            // ScaleY and ScaleZ copy the X scale interpolation so the cloud grows evenly in all
            // directions.
            intr.ScaleY = Interp.Interp.SafeNew(intr.ScaleX);
            intr.ScaleZ = Interp.Interp.SafeNew(intr.ScaleX);
            w.Interps.Add(intr);

            // Second phase, queued after the first: stays at height 50, scales from 2.0 to 2.4 and
            // fades from fully visible to invisible in half a second.
            intr = new Interp.Interp3D(null);
            seconds = 0.5f;
            intr.X = Interp.Interp.GetInstance(location.X, location.X, seconds);
            intr.Y = Interp.Interp.GetInstance(location.Y + 50, location.Y + 50, seconds);
            intr.Z = Interp.Interp.GetInstance(location.Z, location.Z + heatRise * seconds, seconds);
            intr.ScaleX = Interp.Interp.GetInstance(1.0f * mushroomMag, 1.2f * mushroomMag, seconds);
            intr.ScaleY = Interp.Interp.SafeNew(intr.ScaleX);
            intr.ScaleZ = Interp.Interp.SafeNew(intr.ScaleX);
            intr.Fade = Interp.Interp.GetInstance(1.0f, 0.0f, seconds);
            w.Interps.Add(intr);

            // The sphere uses a magnitude of 225, so its scale runs from 112.5 to 337.5 over one
            // second while its fade goes from 0.1 to 0.
            seconds = 1.0f;
            w = new WaypointModel(p, new Vector3(location.X, 0, location.Z), DetourModel.RefractionSphereModel.ModelId, Color.White);
            w.EmpImmune = true;
            w.DontRemoveOnTileChange = true;
            mushroomMag = 225.0f;
            p.Vehicles.Add(w);
            intr = new Interp.Interp3D(null);
            intr.X = Interp.Interp.GetInstance(location.X, location.X, seconds);
            intr.Y = Interp.Interp.GetInstance(location.Y + 30, location.Y + 50, seconds);
            intr.Z = Interp.Interp.GetInstance(location.Z, location.Z + heatRise * seconds, seconds);
            intr.ScaleX = Interp.Interp.GetInstance(0.5f * mushroomMag, mushroomMag * 1.5f, seconds);
            intr.ScaleY = Interp.Interp.SafeNew(intr.ScaleX);
            intr.ScaleZ = Interp.Interp.SafeNew(intr.ScaleX);
            intr.Fade = Interp.Interp.GetInstance(0.1f, 0.0f, seconds);
            w.Interps.Add(intr);
        }

        /// <summary>
        /// Returns the screen origin for the minimap so the board is centred in the MINIMAP_SIZE
        /// square. The tile size is the smaller of the two fits: a 16x20 board gives 22.5 and 18,
        /// so 18 is used; xOffset is 180 - 144 = 36 and yOffset is 180 - 180 = 0.
        /// </summary>
        public Point CalcMinimapLocation(int px, int py, Player plyr)
        {
            float pixelsPerTile = (float)MINIMAP_SIZE / (float)WidthInTiles;
            float pixelsPerTileY = (float)MINIMAP_SIZE / (float)HeightInTiles;
            if (pixelsPerTileY < pixelsPerTile)
            {
                pixelsPerTile = pixelsPerTileY;
            }
            int xOffset = (int)(MINIMAP_SIZE / 2 - (WidthInTiles * pixelsPerTile) / 2);
            int yOffset = (int)(MINIMAP_SIZE / 2 - (HeightInTiles * pixelsPerTile) / 2);
            if (plyr != null)
            {
                // Players facing east or west see the minimap turned a quarter turn, so the
                // offsets swap with the board's axes.
                if (plyr.PlayerTarget == Player.BoardSideType.West || plyr.PlayerTarget == Player.BoardSideType.East)
                {
                    int tempyb = xOffset;
                    xOffset = yOffset;
                    yOffset = tempyb;
                }
            }

            return new Point(px + xOffset, py + yOffset);
        }

        /** This renders the miniature version of the board on the display */
        public void DrawMinimap(int px, int py, Player plyr, bool showCursor)
        {
            // Replaces the caller's origin with the centred one.
            Point pt = CalcMinimapLocation(px, py, plyr);
            px = pt.X;
            py = pt.Y;
            // Integer division here: 360 / 16 gives 22 before conversion, and the smaller of the
            // two fits is kept, as in CalcMinimapLocation.
            float pixelsPerTile = MINIMAP_SIZE / WidthInTiles;
            float pixelsPerTileY = MINIMAP_SIZE / HeightInTiles;
            if (pixelsPerTileY < pixelsPerTile)
            {
                pixelsPerTile = pixelsPerTileY;
            }

            // Scales icons drawn at MinimapTileSize to the chosen tile pixel size.
            float vectorScale = pixelsPerTile / Tile.MinimapTileSize;

            for (int row = 0; row < HeightInTiles; row++)
            {
                Tile[] tiles = Board[row];
                for (int col = 0; col < WidthInTiles; col++)
                {
                    tiles[col].DrawMinimap(px, py, pixelsPerTile, plyr);
                }
            }
            // Layer two is drawn only after every tile's first layer, so it sits over all of it.
            for (int row = 0; row < HeightInTiles; row++)
            {
                Tile[] tiles = Board[row];
                for (int col = 0; col < WidthInTiles; col++)
                {
                    tiles[col].DrawMinimapLayerTwo(px, py, pixelsPerTile, plyr);
                }
            }

            if (Gm.IsPlaying)
            {
                // Regular minimap pings, created by player click
                foreach (MinimapPingState ping in MinimapPings)
                {
                    ping.Draw(px, py, plyr, pixelsPerTile);
                }
            }

            // Draws a truck icon in its owner's colour for each truck this viewer can see,
            // skipping trucks already driving off the board.
            for (int playerCounter = 0; playerCounter < Gm.Players.Count; playerCounter++)
            {
                Player p = Gm.Players[playerCounter];
                for (int vidx = 0; vidx < p.Vehicles.Count; vidx++)
                {
                    Vehicle v = p.Vehicles[vidx];
                    if (v.IsVisibleToViewer(plyr) && v is Truck && !(v as Truck).IsDrivingOffBoard)
                    {
                        Truck t = v as Truck;
                        // World X and Z divided by TileSpacing give fractional board coordinates,
                        // so icons move smoothly between tiles.
                        Vector2 pt1 = MinimapCoordToScreen(t.LocationWorld.X / TileSpacing, t.LocationWorld.Z / TileSpacing, plyr, px, py, pixelsPerTile);
                        Sd.Draw
                        (Gm.DrawContext,
                            Tile.TruckIcon,
                            pt1, // Post translation and rotation of view
                            new Rectangle(0, 0, Tile.TruckIcon.Width, Tile.TruckIcon.Height),
                            p.PositionColorColor,
                            0.0f,
                            new Vector2(Tile.MinimapTileSize / 2, Tile.MinimapTileSize / 2),
                            vectorScale,
                            SpriteEffects.None, 0
                        );
                    }
                }
            }

            // The viewer's focus cursor is drawn only for a real viewer and when asked.
            if (plyr != null)
            {
                if (showCursor)
                {
                    Vector2 pt1 = MinimapCoordToScreen(plyr.FocusCoords.X, plyr.FocusCoords.Y, plyr, px, py, pixelsPerTile);
                    Sd.Draw
                        (Gm.DrawContext,
                        Tile.CursorIcon,
                        pt1, // Post translation and rotation of view
                        new Rectangle(0, 0, Tile.CursorIcon.Width, Tile.CursorIcon.Height),
                        plyr.PositionColorColor,
                        0.0f,
                        new Vector2(Tile.MinimapTileSize / 2, Tile.MinimapTileSize / 2),
                        vectorScale,
                        SpriteEffects.None, 0
                    );
                }
            }


            // Ends the current draw batch and starts a new one so the outline is drawn in a
            // separate batch.
            Gm.EndDrawDefault();
            Gm.BeginDrawDefault("Minimap outline");



            // The outline corners sit half a tile outside the first and last tile centres; the
            // rectangle takes the minimum and absolute difference because rotation can swap which
            // corner is which.
            Vector2 sp1 = MinimapCoordToScreen(WidthInTiles - .5f, HeightInTiles - .5f, plyr, px, py, pixelsPerTile);
            Vector2 sp2 = MinimapCoordToScreen(-.5f, -.5f, plyr, px, py, pixelsPerTile);
            Rectangle r = new Rectangle(Math.Min((int)sp1.X, (int)sp2.X), Math.Min((int)sp1.Y, (int)sp2.Y), Math.Abs((int)sp1.X - (int)sp2.X), Math.Abs((int)sp1.Y - (int)sp2.Y));
            Color color = new Color(223, 223, 223);

            // The same rectangle is drawn three times with the last argument 0, -1 and -2.
            Gm.DrawRect(Gm.DrawContext, r, color, 0);
            Gm.DrawRect(Gm.DrawContext, r, color, -1);
            Gm.DrawRect(Gm.DrawContext, r, color, -2);
        }

        /** Helper function to Draw mini-map */
        public Vector2 MinimapCoordToScreen(float boardx, float boardy, Player p, int screenX, int screenY, float pixelsPerTile)
        {
            // Without a viewer, board coordinates are used as they are.
            Vector2 pt = new Vector2(boardx, boardy);
            if (p != null)
            {
                // The viewer's target processor turns board coordinates into that player's minimap
                // orientation.
                pt = p.PlayerTargetProcessor.MinimapRotateBoardCoords(boardx, boardy);
            }
            // Adds half a tile so the point lands on the tile centre; for example board x 2 at 18
            // pixels per tile and origin 36 gives 36 + 36 + 9 = 81.
            return new Vector2(screenX + pt.X * pixelsPerTile + pixelsPerTile / 2, screenY + pt.Y * pixelsPerTile + pixelsPerTile / 2);
        }

        /// <summary>
        /// Turns board coordinates so the given target side is drawn at the top. On a 16x20 board,
        /// South sends (0, 0) to (15, 19), East sends (0, 0) to (0, 15) and West sends (0, 0) to
        /// (19, 0); North returns the point unchanged.
        /// </summary>
        public Vector2 MinimapCoordToXYFloat(float boardX, float boardY, Player.BoardSideType targetSide)
        {
            if (targetSide == Player.BoardSideType.South)
            {
                return new Vector2(WidthInTiles - boardX - 1, HeightInTiles - boardY - 1);
            }
            if (targetSide == Player.BoardSideType.East)
            {
                return new Vector2(boardY, WidthInTiles - boardX - 1);
            }
            if (targetSide == Player.BoardSideType.West)
            {
                return new Vector2(HeightInTiles - boardY - 1, boardX);
            }
            return new Vector2(boardX, boardY);
        }

        /** Accepts the info of a scenario file. Calls the other version of LoadFromFile */
        public void LoadFromFile(ScenarioFileInfo inf, ScenarioSource source, bool noAIPlayers, bool preserveOwnership)
        {
            // Builds "name.scn" from the info's name and discards the success flag of the other
            // overload.
            string fileName = ComposeFileName(inf.Name);
            LoadFromFile(fileName, source, noAIPlayers, preserveOwnership);
        }

        /// <summary>
        /// Clears the scenario, reads fileName from the folder of source and returns false on any
        /// failure. A null name falls back to the lobby map and ".scn" is added when missing.
        /// </summary>
        public bool LoadFromFile(string fileName, ScenarioSource source, bool noAIPlayers, bool preserveOwnership)
        {
            // Clearing happens before the file is opened, so even a failed load leaves a cleared
            // scenario behind.
            ClearScenario();
            if (fileName == null)
            {
                fileName = Properties.Resources.default_lobby_map;
            }
            // The extension is added only when absent, so "turrets" and "turrets.scn" open the
            // same file.
            if (!fileName.EndsWith(".scn"))
            {
                fileName = fileName + ".scn";
            }
            StreamReader file = null;

            try
            {

                // Resolving the path may create the MyMaps or RecentMaps folder as a side effect.
                string fullpath = FileNameToFullPath(fileName, source);

                file = File.OpenText(fullpath); // may throw FileNotFoundException

                // Ownership preservation is handed to the reader state before Load runs.
                ScenarioLoadState st = new ScenarioLoadState(file);
                st.PreserveOwnership = preserveOwnership;
                SourceLocation = source;
                LoadedWithNoAIPlayersSet = noAIPlayers;
                // Load throws after showing message boxes if parsing fails; the catch below turns
                // that into false.
                Load(st, noAIPlayers);
                // Any map loaded from DefaultMaps is flagged as a Melterix map, whatever the file
                // says.
                if (source == ScenarioSource.DefaultMaps)
                {
                    IsMelterixMap = true;
                }
            }
            catch
            {
                // Handle no files found by returning false
                return false;
            }
            finally
            {
                if (file != null)
                    file.Close();
                // Runs on success and failure alike: every tile is flagged and road connectivity
                // is recomputed on whatever board is now in place.
                MarkAllForConnectivityCheck();
                EnsureValidRoadConnectivity();

            }

            return true;
        }

        /// <summary>
        /// Turns the scenario into the scrolling game: clears all vehicles, switches to segment
        /// mode and day weather, makes sure segments are loaded and builds a 16-wide, 20-high
        /// board. Each human player then gets a 15-tile straight road up from the bottom of their
        /// own column and one truck on it.
        /// </summary>
        public void SetupForScrollingBoard()
        {
            Sc.RemoveAllVehicles();
            Sc.IsSegmentMode = true;
            Weather.Current = Weather.WeatherType.Day;
            // Loads segment files only if Segments is still empty.
            LoadAllSegmentsIf();

            // Width 16 and height 20, despite the comment below.
            Sc.SetupEmptyBoard(16, 20);
            // Make new tiles for 20x16 and place starting tiles.


            // Setup ready for scrolling...
            for (int p = 0; p < Gm.Players.Count; p++)
            {
                Player player = Gm.Players[p];
                if (player.IsAI)
                {
                    continue;
                }
                player.PlayerTarget = Player.BoardSideType.North;
                player.RemoveAllVehicles();
                // Columns are spread evenly by position in Gm.Players, AI included: with two
                // players, (1*16)/3 truncates to 5 and (2*16)/3 to 10.
                int startCol = (int)(((p + 1) * Sc.WidthInTiles)
                                        / (float)(Gm.Players.Count + 1));
                // Rows H-1 up to H-15 become owned straight road turned NINETY.
                for (int i = 0; i < 15; i++)
                {
                    Tile t = Sc.Board[HeightInTiles - i - 1][startCol];
                    t.GroundModelId = DetourModel.RoadStraightModel.ModelId;
                    t.RotationRads = Tile.NINETY;
                    t.Owner = player.PlayerPosition;
                }

                player.RefreshBoardGraphics();
                // The truck starts on row H-13, inside the road just laid.
                Truck truck = new Truck(player, new Point(startCol,
                                    Sc.HeightInTiles - 13), Player.BoardSideType.North, player.Theme);
                player.Vehicles.Add(truck);
            }
        }

        /// <summary>
        /// Loads the "turrets" default map without touching AI players, then points every player at
        /// the north side with no vehicles.
        /// </summary>
        public void SetupForTowerDefenseBoard()
        {
            IsSegmentMode = false;
            // Goes through LoadFromFile, so the whole scenario is cleared first and IsMelterixMap
            // ends up true.
            Sc.LoadFromFile("turrets", ScenarioSource.DefaultMaps, true, false);
            for (int p = 0; p < Gm.Players.Count; p++)
            {
                Player player = Gm.Players[p];

                player.PlayerTarget = Player.BoardSideType.North;
                player.RemoveAllVehicles();
                player.RefreshBoardGraphics();
            }
        }

        /// <summary>
        /// Only leaves segment mode; the board and segment data stay as they are.
        /// </summary>
        public void UnSetupForScrollingBoard()
        {
            IsSegmentMode = false;

        }

        //-------------- Scrolling Board------------------

        public void SyncScrolling() // When a user joins mid game, we use this to send the segments already displayed...
        {
            // First we send the segments already scrolled
            InsertNewSegmentRow();
        }

        /// <summary>
        /// Advances scrolling on the game screen and, on the leader, raises one ScrolledBoard event
        /// once a full tile's worth of offset has built up. OutstandingScrollEvent stops a second
        /// broadcast until something else clears it.
        /// </summary>
        public void UpdateScrollingMode()
        {
            LoadAllSegmentsIf();
            if (Gm.CurrentScreen is GameWrapper)
            {
                // A positive ScrollPause holds the board still and is used up first.
                if (ScrollPause > 0.0)
                {
                    ScrollPause -= DeltaT;
                }
                else
                {
                    ScrollOffset += ScrollRatePerSecond * DeltaT;
                    secondsSinceLastSegment += DeltaT;

                    secondsSinceLastSpeedup += DeltaT;
                }
            }
            // Only the leader decides when the board scrolls, and only when no scroll event is
            // still outstanding.
            if (Gm.IsLeaderBox && !OutstandingScrollEvent)
            {
                // Reached after at least two segments since the last speed-up.
                if (segmentsSinceLastSpeedup >= 2)
                {
                    secondsSinceLastSpeedup = 0;
                }

                // ScrollOffset is not reduced here; it only triggers the broadcast.
                if (ScrollOffset > TileSpacing)
                {
                    OutstandingScrollEvent = true;
                    Communicator.Communicators[(int)ScrolledBoard.Id].Broadcast(Gm.ALocalGamer);
                }
            }
        }

        /// <summary>
        /// Scrolls the board one row toward +y: each row takes the tiles of the row above, path
        /// costs rise by 400 for the added row, players scroll, and row 0 is rebuilt from the
        /// current segment row. Rows 1 and the last row then have every player's path flag set to
        /// MY.
        /// </summary>
        public void InsertNewSegmentRow()
        {
            LoadAllSegmentsIf();
            TotalRowsScrolled += 1;

            // Walks from the bottom up so each row is copied before it is overwritten; the old
            // bottom row's tiles are dropped from Board.
            for (int row = HeightInTiles - 1; row > 0; row--)
            {
                for (int col = 0; col < WidthInTiles; col++)
                {
                    Tile t = Board[row - 1][col];
                    Board[row][col] = t;
                    t.LocationBoard = new Point(col, row);
                    for (int p = 0; p < Gm.Players.Count; p++)
                    {
                        // Each tile is one row further from the top, so 400 is added to every
                        // player's cost. The result is capped at Tile.NOPATH, so unreachable tiles
                        // stay unreachable.
                        t.PathCostToEdge[p] += 400;
                        if (t.PathCostToEdge[p] > Tile.NOPATH)
                        {
                            t.PathCostToEdge[p] = Tile.NOPATH;
                        }
                        t.PathCostToEdgePredictive[p] += 400;
                        if (t.PathCostToEdgePredictive[p] > Tile.NOPATH)
                        {
                            t.PathCostToEdgePredictive[p] = Tile.NOPATH;
                        }
                    }

                }
            }
            // Players move their own board-tied state after the tiles have shifted.
            foreach (Player p in Gm.Players)
            {
                p.Scroll();
            }
            {
                // Builds fresh row 0 tiles that copy only rotation and ground model from the
                // segment, with updates suspended while they are set up.
                for (int col = 0; col < WidthInTiles; col++)
                {
                    Tile t = new Tile();
                    // Reads from Segments[currentSegmentIdx][currentRowIdx]; that segment must be
                    // at least WidthInTiles wide.
                    Tile t2 = Segments[currentSegmentIdx][currentRowIdx][col];
                    t.SuspendStateUpdates();
                    t.LocationBoard = new Point(col, 0);
                    t.RotationRads = t2.RotationRads;
                    t.GroundModelId = t2.GroundModelId;
                    t.ResumeStateUpdates();
                    for (int p = 0; p < Gm.Players.Count; p++)
                    {
                        t.PathFlag[p] = Tile.PathFlagType.NONE;
                        t.PathCostToEdge[p] = 400;
                        t.PathCostToEdgePredictive[p] = 400;
                    }
                    Board[0][col] = t;
                }

                // Row 1 and the bottom row get MY flags for every player, pointing paths toward
                // -y.
                for (int col = 0; col < WidthInTiles; col++)
                {
                    Tile t = Sc.Board[1][col];
                    for (int p = 0; p < Gm.Players.Count; p++)
                    {
                        t.PathFlag[p] = Tile.PathFlagType.MY;
                    }

                    t = Sc.Board[Sc.HeightInTiles - 1][col];
                    for (int p = 0; p < Gm.Players.Count; p++)
                    {
                        t.PathFlag[p] = Tile.PathFlagType.MY;
                    }
                }
            }
        }

        /// <summary>
        /// Reads every DefaultMaps file whose header says "segment" into Segments, once; later
        /// calls return at once, and any exception leaves whatever was loaded so far.
        /// </summary>
        public void LoadAllSegmentsIf()
        {
            if (Segments.Count > 0)
                return;

            try
            {
                // Single-player maps allowed, single-player-only maps excluded, scroll segments
                // kept, so the segment files appear in the list.
                List<ScenarioFileInfo> infos = Sc.GetScenarioFileInfos(ScenarioSource.DefaultMaps, false, true, false);
                foreach (ScenarioFileInfo inf in infos)
                {
                    if (inf.Segment)
                    {
                        Segments.Add(LoadFromFileSegment(inf.Name, ScenarioSource.DefaultMaps));
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Reads only the tile grid of a segment file; returns null if the file is missing or its
        /// grid does not parse.
        /// </summary>
        public Tile[][] LoadFromFileSegment(string fileName, ScenarioSource source)
        {
            Tile[][] ret = null;


            // Adds ".scn" only when absent, like LoadFromFile.
            if (!fileName.EndsWith(".scn"))
            {
                fileName = fileName + ".scn";
            }
            StreamReader file = null;

            try
            {

                string fullpath = FileNameToFullPath(fileName, source);

                file = File.OpenText(fullpath); // may throw FileNotFoundException

                ScenarioLoadState st = new ScenarioLoadState(file);

                // LoadForSegment builds a separate Tile[][] and does not touch Board.
                ret = LoadForSegment(st);
            }
            catch
            {
                return null;
            }
            finally
            {
                if (file != null)
                    file.Close();
            }
            return ret;
        }

        /// <summary>
        /// Saves to source; DefaultMaps saves still need MelterixStaffMode.
        /// </summary>
        public void ReviseToFile(ScenarioSource source)
        {
            SaveToFile(source);
        }

        /// <summary>
        /// Reads only the header of a scenario file into a ScenarioFileInfo and returns null on any
        /// failure, including a missing file.
        /// </summary>
        internal ScenarioFileInfo LoadInfoFromFile(string fileName, ScenarioSource source)
        {
            try
            {
                ScenarioFileInfo ret = null;
                StreamReader file = null;
                try
                {

                    string fullpath = FileNameToFullPath(fileName, source);

                    file = File.OpenText(fullpath); // may throw FileNotFoundException

                    ScenarioLoadState st = new ScenarioLoadState(file);
                    ret = LoadInfo(st);
                }
                finally
                {
                    if (file != null)
                        file.Close();
                }
                return ret;
            }
            catch
            {
                return null;
            }
        }

        /** Returns an actual file name (without .scn at the end) for the given map Uid by scanning the DefaultMaps folder...Warning! Easy to make this CPU expensive... */
        public string FindFileNameFromUid(int uid)
        {
            // Custom maps share one uid, so they all resolve to the custom map name without
            // touching the disk.
            if (uid == UidForCustomMaps)
                return Properties.Resources.custom_map_name;

            // Reads the header of every default map until one carries the uid; each file is opened
            // in turn.
            string path = SourceLocationToPath(ScenarioSource.DefaultMaps);
            EnsureFilePath(path);
            // Directory.GetFiles returns paths with the searched folder in front, so the returned
            // name keeps its folder.
            string[] files = Directory.GetFiles(path, "*.scn");
            foreach (string fpath in files)
            {
                ScenarioFileInfo inf = LoadInfoFromFile(fpath, ScenarioSource.DefaultMaps);
                if (inf != null)
                {
                    if (inf.TheUid == uid)
                    {
                        // Cuts the last four characters, the ".scn" extension.
                        string fileName = fpath.Substring(0, fpath.Length - 4);
                        return fileName;
                    }
                }
            }
            return Properties.Resources.custom_map_name;
        }

        /** Returns UidForCustomMaps if the source is not DefaultMaps or no such file is found, else the map Uid for the scenario at this location */
        public int FindUidFromFileName(string fileName, ScenarioSource source)
        {
            // Only default maps carry real uids, so any other source answers with the shared
            // custom uid.
            if (source != ScenarioSource.DefaultMaps)
                return UidForCustomMaps;

            string path = SourceLocationToPath(ScenarioSource.DefaultMaps);
            EnsureFilePath(path);
            // fileName must equal one of these paths exactly, folder included, to match.
            string[] files = Directory.GetFiles(path, "*.scn");
            foreach (string fileNamePath in files)
            {
                if (fileName == fileNamePath)
                {
                    ScenarioFileInfo inf = LoadInfoFromFile(fileNamePath, ScenarioSource.DefaultMaps);
                    return inf.TheUid;
                }
            }
            return UidForCustomMaps;
        }

        /// <summary>
        /// Rebuilds MapUidToName and adds to MapNameToUid from every default map that has its own
        /// uid; custom-uid files are skipped.
        /// </summary>
        public void UpdateUidAndFileNameCaches()
        {
            MapUidToName.Clear();

            string path = SourceLocationToPath(ScenarioSource.DefaultMaps);
            EnsureFilePath(path);
            string[] files = Directory.GetFiles(path, "*.scn");
            foreach (string fpath in files)
            {
                ScenarioFileInfo inf = LoadInfoFromFile(fpath, ScenarioSource.DefaultMaps);
                // LoadInfoFromFile returns null for a file it cannot read.
                if (inf.TheUid != UidForCustomMaps)
                {
                    if (!MapUidToName.ContainsKey(inf.TheUid))
                    {
                        string fileName = Path.GetFileName(fpath);
                        fileName = fileName.Substring(0, fileName.Length - 4);
                        MapUidToName[inf.TheUid] = fileName;
                    }
                    // Keyed by the full path from Directory.GetFiles; an existing entry is kept.
                    if (!MapNameToUid.ContainsKey(fpath))
                    {
                        MapNameToUid[fpath] = inf.TheUid;
                    }
                }
            }
        }

        /// <summary>
        /// Empties both uid caches.
        /// </summary>
        public void DisposeUidAndFileNameCaches()
        {
            MapUidToName.Clear();
            MapNameToUid.Clear();
        }

        /// <summary>
        /// Writes the scenario as FileName into the folder of source; exceptions from opening or
        /// writing reach the caller after the stream is closed. In MelterixStaffMode the same
        /// content is written again to the build tree.
        /// </summary>
        public void SaveToFile(ScenarioSource source)
        {
            // Never save out files that that conflict with defaults / official maps
            if (source == ScenarioSource.DefaultMaps)
            {
                if (!Detour.MelterixStaffMode)
                {
                    return;
                }
            }

            // Anything saved to MyMaps becomes a custom map with the shared uid, so a copy of a
            // default map is never taken for the original.
            if (source == ScenarioSource.MyMaps)
                TheUid = UidForCustomMaps;
            StreamWriter file = null;
            try
            {
                // FileName already ends in ".scn", so the check below normally changes nothing.
                string fullpath = FileNameToFullPath(FileName, source);

                if (!fullpath.EndsWith(".scn"))
                {
                    fullpath = fullpath + ".scn";
                }
                EnsureFilePath(source);
                // FileMode.Create replaces any existing file of the same name.
                file = new StreamWriter(File.Open(fullpath, FileMode.Create));
                Store(file);
                IsDamagedInEditor = false;    // Any map saves, once we get into the editor, should be enough to clear this...
                file.Flush();


            }
            finally
            {
                if (file != null)
                    file.Close();
            }







            // Only in staff mode: a second copy goes to the path from FileNameToFullBuildPath.
            if (Detour.MelterixStaffMode)
            {

                file = null;
                try
                {
                    // Must Also store out to the build directory, for version control
                    string fullbuildpath = FileNameToFullBuildPath(FileName, source);

                    if (!fullbuildpath.EndsWith(".scn"))
                    {
                        fullbuildpath = fullbuildpath + ".scn";
                    }
                    file = new StreamWriter(File.Open(fullbuildpath, FileMode.Create));
                    Store(file);
                    file.Flush();


                }
                finally
                {
                    if (file != null)
                        file.Close();
                }
            }
        }

        /// <summary>
        /// Returns the folder for a source; for RecentMaps and MyMaps the folder under
        /// Gm.StoragePath is created when missing.
        /// </summary>
        public static string SourceLocationToPath(ScenarioSource source)
        {
            string path = "";
            if (source == ScenarioSource.DefaultMaps)
            {
                path = Path.Combine(StorageContainer.TitleLocation, "Content", "ScenarioFiles", "DefaultMaps");
            }
            else if (source == ScenarioSource.RecentMaps)
            {
                path = Path.Combine(Gm.StoragePath, "RecentMaps");
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
            }
            else
            {
                path = Path.Combine(Gm.StoragePath, "MyMaps");
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
            }
            return path;
        }

        /// <summary>
        /// Creates the MyMaps or RecentMaps folder when missing; DefaultMaps is never created.
        /// </summary>
        public static void EnsureFilePath(ScenarioSource source)
        {
            string path = "";
            if (source == ScenarioSource.DefaultMaps)
            {
                return;             // All defaults will be installed
            }
            else if (source == ScenarioSource.RecentMaps)
            {
                path = Path.Combine(Gm.StoragePath, "RecentMaps");

            }
            else
            {
                path = Path.Combine(Gm.StoragePath, "MyMaps");
            }
            EnsureFilePath(path);
        }

        /// <summary>
        /// Creates the folder, and any missing parents, if it does not exist.
        /// </summary>
        public static void EnsureFilePath(string path)
        {
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
        }

        /// <summary>
        /// Joins the source folder with the file name.
        /// </summary>
        public string FileNameToFullPath(string fileNameWithScnOnEnd, ScenarioSource source)
        {
            string path = SourceLocationToPath(source);
            path = Path.Combine(path, fileNameWithScnOnEnd);
            return path;
        }

        /// <summary>
        /// Points into the Content/ScenarioFiles tree three levels above the title location, or
        /// through ../Code/Detour/Detour when the title location contains "Stable".
        /// </summary>
        public string FileNameToFullBuildPath(string fileNameWithScnOnEnd, ScenarioSource source)
        {
            string addedPath = Path.Combine("..", "..", "..");
            if (StorageContainer.TitleLocation.Contains("Stable"))
                addedPath = Path.Combine("..", "Code", "Detour", "Detour");
            if (source == ScenarioSource.DefaultMaps)
            {
                return Path.Combine(StorageContainer.TitleLocation, addedPath, "Content", "ScenarioFiles", "DefaultMaps", fileNameWithScnOnEnd);
            }
            if (source == ScenarioSource.RecentMaps)
            {
                return Path.Combine(StorageContainer.TitleLocation, addedPath, "Content", "ScenarioFiles", "RecentMaps", fileNameWithScnOnEnd);
            }
            return Path.Combine(StorageContainer.TitleLocation, addedPath, "Content", "ScenarioFiles", "MyMaps", fileNameWithScnOnEnd);
        }

        /// <summary>
        /// Parses only the "board" block: a width x height grid where every tile starts with a
        /// "tile" line and must leave the reader on its end line. Any failure, including a count
        /// mismatch, is rethrown as one exception naming the current line and Name.
        /// </summary>
        public Tile[][] LoadForSegment(ScenarioLoadState st)
        {
            Tile[][] res = null;
            try
            {
                while (st.NotEnd())
                {
                    // ParseInt(1) and ParseInt(2) read the second and third words of the "board"
                    // line as width and height.
                    if (st.Iz("board"))
                    {
                        int width = st.ParseInt(1);
                        int height = st.ParseInt(2);
                        st.Next();
                        res = new Tile[height][];
                        for (int j = 0; j < height; j++)
                        {
                            res[j] = new Tile[width];
                            Tile[] rowTile = res[j];
                            for (int k = 0; k < width; k++)
                            {
                                // Each grid slot must start with a "tile" tag, or the counts
                                // disagree.
                                if (!st.Iz("tile"))
                                {
                                    throw new Exception("Count of tiles did not match board width x height (tile). Scenario=" + Name);
                                }
                                Tile st1 = new Tile();
                                st1.LocationBoard = new Point(k, j);
                                st1.Load(st);
                                rowTile[k] = st1;
                                // After Tile.Load the reader must sit on the tile's end line;
                                // anything else means the tile consumed too much or too little.
                                if (st.NotEnd())
                                {
                                    throw new Exception("Count of tiles did not match board width x height (tile end). Scenario=" + Name);
                                }
                                st.Next();
                            }

                        }

                        if (st.NotEnd())
                        {
                            throw new Exception("LoadForSegment: Count of tiles did not match board width x height (end board). Scenario=" + Name);
                        }
                    }
                    st.Next();
                }
            }
            catch
            {
                // Replaces the original exception, so its message is not kept.
                throw new Exception("LoadForSegment: Board failed to load on tag " + st.Line + " file " + Name);
            }
            return res;
        }

        /// <summary>
        /// Loads with AI players from the file.
        /// </summary>
        public void Load(ScenarioLoadState st)
        {
            Load(st, false);
        }

        /// <summary>
        /// Parses a scenario file line by line, applying each known tag and building the board when
        /// the "board" tag is reached. On failure it shows message boxes, leaves an empty 20x20
        /// board and throws; on success it marks swamps and bridge far ends, gives players
        /// StartCredits and revalidates factories and player sides.
        /// </summary>
        public void Load(ScenarioLoadState st, bool noAIPlayers)
        {
            try
            {
                // Clears even when LoadFromFile has just done so, because Load can also be called
                // directly.
                ClearScenario();
                if (!noAIPlayers)
                {
                    Gm.RemoveAIPlayers();
                }
                // The scenario name is the second word of the first line.
                Name = st.Words[1];

                // Each pass handles the current line and then calls Next; unknown tags are
                // ignored.
                while (st.NotEnd())
                {
                    /////////////////////////////////////////////////////////////
                    // prop setup
                    if (st.Iz("version"))
                    {
                        Version = st.ParseInt(); // for now we ignore, but have read it
                    }
                    else if (st.Iz("ai"))
                    {
                        // With noAIPlayers the "ai" lines are skipped and existing AI players are
                        // left alone; otherwise both the colour list and a new AI player are
                        // added.
                        if (!noAIPlayers)
                        {
                            SingleplayerAIs.Add((Player.PlayerColor)st.ParseInt());
                            AddAI(st);
                        }
                    }
                    else if (st.Iz("uid"))
                    {
                        TheUid = st.ParseInt();
                    }
                    else if (st.Iz("gamertag"))
                    {
                        GamerTag = st.ParseStringToEOL();
                    }
                    else if (st.Iz("singleplayer"))
                    {
                        SingleplayerIdx = st.ParseInt();
                        // -1 marks a map that is not single player; any other index turns single
                        // player on.
                        Singleplayer = (SingleplayerIdx == -1) ? false : true;
                    }
                    else if (st.Iz("segment"))
                    {
                        IsSegmentMode = st.ParseBoolean();
                    }
                    else if (st.Iz("melterix"))
                    {
                        IsMelterixMap = true;
                    }
                    else if (st.Iz("turrets"))
                    {
                        IsTurretDefenseMap = true;
                    }
                    else if (st.Iz("singleplayeronly"))
                    {
                        SingleplayerOnly = st.ParseBoolean();
                    }
                    else if (st.Iz("tilespace"))
                    {
                        // obsolete
                    }
                    else if (st.Iz("truckswin"))
                    {
                        // Only modify trucks to win if single player, otherwise allow default to prevail...
                        if (SingleplayerOnly)
                            TrucksToWin = st.ParseInt();
                    }
                    else if (st.Iz("exclude"))
                    {
                        Player.MenuItemId menuItem = (Player.MenuItemId)(st.ParseInt());
                        ExcludedActions.Add(menuItem);
                    }
                    else if (st.Iz("board"))
                    {
                        // Mine and garage counts are reset before the grid is rebuilt.
                        this.MineCount = this.GarageCount = 0;
                        int w = st.ParseInt(1);
                        int h = st.ParseInt(2);
                        SetupEmptyBoard(w, h);
                        st.Next();
                        // LoadTileGridSeries fills the board just set up and needs the reader on
                        // the first "tile" line.
                        LoadTileGridSeries(st, Board);

                        // After the grid the reader must sit on the "end board" line.
                        if (st.NotEnd())
                        { throw new Exception("Count of tiles did not match board width x height (end board). Scenario=" + Name); }
                    }
                    else if (st.Iz("weather"))
                    {
                        Weather.Current = (Weather.WeatherType)st.ParseInt();
                    }
                    st.Next();
                } // while part
            }
            catch (Exception me)
            {
                // Each failure is reported to the user with its message and stack trace, plus
                // those of any inner exception.
                System.Windows.Forms.MessageBox.Show("Scenario load: " + me.Message);
                System.Windows.Forms.MessageBox.Show("Scenario load: " + me.StackTrace.ToString());
                if (me.InnerException != null)
                {
                    System.Windows.Forms.MessageBox.Show("Scenario load: inner: " + me.InnerException.Message);
                    System.Windows.Forms.MessageBox.Show("Scenario load: inner: " + me.InnerException.StackTrace.ToString());
                }
                // Leaves a usable empty 20x20 board behind before rethrowing.
                SetupEmptyBoard(20, 20);
                throw new Exception("Board failed to load on tag " + st.Line + " file " + Name);
            }

            // Post-load pass over the whole board: swamps set HasSwamps, and each raw bridge
            // copies its rotation to its far end and marks it as the far end, since that flag is
            // not set by tile parsing here.
            HasSwamps = false;
            for (int i = 0; i < Sc.HeightInTiles; i++)
            {
                for (int j = 0; j < Sc.WidthInTiles; j++)
                {
                    Tile t = Sc.Board[i][j];
                    if (t.IsWetlands) HasSwamps = true;
                    if (t.IsBridgeRaw)
                    {
                        Tile bridgeFar = t.OtherEndOfBridge;
                        bridgeFar.RotationRads = t.RotationRads;
                        bridgeFar.IsBridgeFarEndFlag = true;
                    }
                }
            }
            // Everyone starts with the map's starting credits.
            for (int i = 0; i < Gm.Players.Count; i++)
            {
                Gm.Players[i].Coins = StartCredits;
            }

            IsDamagedInEditor = false;
            // Fills the factory slots and counts from the new board before players pick positions.
            ValidateFactoriesListAndMineAndGarageCounts();
            for (int i = 0; i < Gm.Players.Count; i++)
            {
                Gm.Players[i].AssignPositionAndTeamAndColorIf(true);
            }
            // Revalidation runs after every player has been given a position, team and colour.
            Gm.RevalidateAllPlayerTargetSides();
        }

        /// <summary>
        /// Replaces every slot of Brd with a freshly parsed tile, row by row, with the same tag
        /// checks as LoadForSegment; a tile that fails to parse shows its x and y before its
        /// exception is rethrown.
        /// </summary>
        private void LoadTileGridSeries(ScenarioLoadState st, Tile[][] Brd)
        {
            for (int j = 0; j < HeightInTiles; j++)
            {
                Gm.UpdateAudioEngines();// be friendly to avoid popping sounds...
                Tile[] rowTiles = Brd[j];
                for (int k = 0; k < WidthInTiles; k++)
                {
                    if (!st.Iz("tile"))
                    {
                        throw new Exception("Count of tiles did not match board width x height (tile). Scenario=" + Name);
                    }
                    Tile t = new Tile();
                    t.LocationBoard = new Point(k, j);
                    try
                    {
                        t.Load(st);
                    }
                    catch (Exception me)
                    {
                        System.Windows.Forms.MessageBox.Show("Tile load: x=" + k + ", y=" + j + ", " + me.Message);
                        // Rethrown so Load's handler reports it and aborts the load.
                        throw me;
                    }
                    rowTiles[k] = t;
                    if (st.NotEnd())
                    {
                        throw new Exception("Count of tiles did not match board width x height (tile end). Scenario=" + Name);
                    }
                    st.Next();
                }
            }
        }

        /// <summary>
        /// Revalidates factory slots and counts, then has each player check its target side against
        /// the board.
        /// </summary>
        public void PostLoadPlayerSetup()
        {
            ValidateFactoriesListAndMineAndGarageCounts();
            for (int i = 0; i < Gm.Players.Count; i++)
            {
                Player p = Gm.Players[i];
                p.ValidatePlayerTargetSide();
            }
        }

        /// <summary>
        /// Rebuilds Mines and Garages from every tile that is an add-on garage or mine.
        /// </summary>
        public void ValidateGaragesAndMines()
        {
            Mines.Clear();
            Garages.Clear();
            // Parse the results so far and update the Garages and Mines tables
            for (int j = 0; j < HeightInTiles; j++)
            {
                for (int k = 0; k < WidthInTiles; k++)
                {
                    Tile t = Board[j][k];
                    if (t.IsAddonGarage || t.IsAddonMine)
                    {
                        AddToBuildingListByType(t);
                    }
                }
            }
        }

        /// <summary>
        /// A tile flagged as a garage goes only into Garages, even if it is also a mine.
        /// </summary>
        private void AddToBuildingListByType(Tile t)
        {
            if (t.IsAddonGarage)
            {
                Garages.Add(t);
            }
            else
            {
                Mines.Add(t);
            }
        }

        /// <summary>
        /// Owner of the tile at (x, y) when it is a road, tunnel or bridge; off-board or any other
        /// ground returns None.
        /// </summary>
        public Player.PlayerPositionType FindTravelableOwner(int x, int y)
        {
            if (IsOnBoard(x, y))
            {
                Tile t = Board[y][x];
                if (t.IsRoadway || t.IsTunnel || t.IsBridge)
                {
                    return t.Owner;
                }
            }
            return Player.PlayerPositionType.None;
        }

        /// <summary>
        /// Reads the next integer of the line as the colour, which is then not used by the
        /// overload.
        /// </summary>
        private void AddAI(ScenarioLoadState st)
        {
            AddAI((Player.PlayerColor)st.ParseInt());
        }

        /// <summary>
        /// The new AI player takes its own position, team and colour, gets tile trackers and joins
        /// Gm.Players.
        /// </summary>
        private void AddAI(Player.PlayerColor playerColor)
        {
            Player plyr = new Player();
            plyr.IsAI = true;
            plyr.AssignPositionAndTeamAndColorIf(false);
            plyr.CreateTileTrackers();
            Gm.Players.Add(plyr);
        }

        /// <summary>
        /// Header-only parse for file lists: stops at the "board" tag or after 15 lines, whichever
        /// comes first, so map lists stay fast.
        /// </summary>
        public ScenarioFileInfo LoadInfo(ScenarioLoadState st)
        {
            ScenarioFileInfo ret = new ScenarioFileInfo();
            int lineCount = 0;

            ret.Name = st.Words[1];

            while (st.NotEnd())
            {
                /////////////////////////////////////////////////////////////
                // prop setup
                if (st.Iz("singleplayer"))
                {
                    ret.SingleplayerIdx = st.ParseInt();
                    ret.Singleplayer = true;
                }
                else if (st.Iz("singleplayeronly"))
                {
                    ret.SingleplayerOnly = true;
                }
                else if (st.Iz("segment"))
                {
                    ret.Segment = true;
                }
                else if (st.Iz("uid"))
                {
                    ret.TheUid = st.ParseInt();
                }
                else if (st.Iz("gamertag"))
                {
                    ret.GamerTag = st.ParseStringToEOL();
                }
                else if (st.Iz("melterix"))
                {
                    ret.IsMelterixMap = true;
                }
                else if (st.Iz("turrets"))
                {
                    ret.IsTurretDefense = true;
                }
                else if (st.Iz("board"))
                {
                    break; // Stopping here for speed
                }
                else if (st.Iz("ai"))
                {
                    ret.AIPlayerColors.Add((Player.PlayerColor)st.ParseInt());
                }
                // Counts lines handled; the sixteenth line ends the read before the board even if
                // there is no "board" tag.
                lineCount++;
                if (lineCount > 14)
                    break;

                st.Next();
            } // while part
            return ret;
        }

        /// <summary>
        /// Writes the text format that Load and LoadInfo read: name, version, uid and optional
        /// tags, AI and exclude lines, weather, then "board W H", every tile row by row and the
        /// closing lines.
        /// </summary>
        public void Store(TextWriter w)
        {
            ScenarioLoadState.WriteString(w, " scenario", Name);
            // The version is always written as 1, whatever Version holds.
            ScenarioLoadState.WriteInt(w, "  version", 1);
            ScenarioLoadState.WriteInt(w, "  uid", (int)TheUid);
            if (GamerTag != null)
                ScenarioLoadState.WriteString(w, " gamertag", GamerTag);
            if (IsMelterixMap)
            {
                w.WriteLine("  melterix");
            }
            if (IsTurretDefenseMap)
            {
                w.WriteLine("  turrets");
            }
            if (Singleplayer)
                ScenarioLoadState.WriteInt(w, " singleplayer", SingleplayerIdx);
            if (IsSegmentMode)
                ScenarioLoadState.WriteBoolean(w, " segment", IsSegmentMode);
            if (SingleplayerOnly)
                ScenarioLoadState.WriteBoolean(w, " singleplayeronly", SingleplayerOnly);

            foreach (Player.PlayerColor i in SingleplayerAIs)
            {
                ScenarioLoadState.WriteInt(w, " ai", (int)i);
            }

            ScenarioLoadState.WriteInt(w, " weather", (int)Weather.Current);

            // Written for the format, although Load ignores "tilespace".
            ScenarioLoadState.WriteInt(w, "  tilespace", TileSpacing);
            foreach (Player.MenuItemId mi in ExcludedActions)
            {
                ScenarioLoadState.WriteInt(w, " exclude", (int)mi);
            }
            // Written as a float even though TrucksToWin is an int.
            ScenarioLoadState.WriteFloat(w, " truckswin", (float)TrucksToWin);

            // Tiles follow in the same row-by-row order Load reads them, each via Tile.Store.
            w.WriteLine("  board " + WidthInTiles + " " + HeightInTiles);
            for (int j = 0; j < HeightInTiles; j++)
            {
                Tile[] rowTiles = Board[j];
                for (int k = 0; k < WidthInTiles; k++)
                {
                    rowTiles[k].Store(w);
                }
            }
            w.WriteLine("  end board");
            w.WriteLine("end scenario");
        }

        /// <summary>
        /// Keeps each character IsValidScenarioNameCharacter allows, in order; an empty input gives
        /// an empty string.
        /// </summary>
        public static string SanitizeScenarioName(string scenarioName)
        {

            StringBuilder scenarioNameSanitized = new StringBuilder(scenarioName.Length);
            foreach (char c in scenarioName)
            {
                if (IsValidScenarioNameCharacter(c))
                {
                    scenarioNameSanitized.Append(c);
                }
            }
            return scenarioNameSanitized.ToString();
        }

        /// <summary>
        /// True only when no character would be removed by SanitizeScenarioName.
        /// </summary>
        public static bool IsValidScenarioName(string scenarioName)
        {
            foreach (char c in scenarioName)
            {
                if (!IsValidScenarioNameCharacter(c))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Four characters are rejected: '/', '\\', ':' and '~'; every other character is allowed.
        /// </summary>
        public static bool IsValidScenarioNameCharacter(char c)
        {
            if (c == '/')
                return false;
            if (c == '\\')
                return false;
            if (c == ':')
                return false;
            if (c == '~')
                return false;
            return true;
        }

        /// <summary>
        /// Changes the board size, keeping the overlap of old tiles and filling new space with
        /// grass. Factories that leave the edge lose their artifact, bridges whose far landing
        /// falls off the board become grass, then factories, focus, player board state and the
        /// border are updated.
        /// </summary>
        public void ResizeBoard(int width, int height)
        {
            if (width == WidthInTiles && height == HeightInTiles)
                return;

            // New grass tiles first fill the whole new grid so every slot is valid.
            Tile[][] NewBoard = new Tile[height][];
            for (int j = 0; j < NewBoard.Length; j++)
            {
                NewBoard[j] = new Tile[width];
                Tile[] rNew = NewBoard[j];
                for (int k = 0; k < rNew.Length; k++)
                {
                    rNew[k] = new Tile();
                    rNew[k].GroundModelId = DetourModel.GrassModel.ModelId;
                    rNew[k].RotationRads = Scenario.RandomRotation();
                    rNew[k].LocationBoard = new Point(k, j);
                }
            }
            // Copies old tiles into the overlap only, so shrinking from 20 to 12 wide keeps
            // columns 0 to 11 and growing keeps grass beyond the old width.
            for (int j = 0; j < NewBoard.Length && j < HeightInTiles; j++)
            {
                Tile[] rowOld = Board[j];
                Tile[] rNew = NewBoard[j];
                for (int k = 0; k < rNew.Length && k < WidthInTiles; k++)
                {
                    rNew[k] = rowOld[k];
                }
            }
            // Dimensions are updated only after the new grid is complete.
            Board = NewBoard;
            HeightInTiles = height;
            WidthInTiles = width;

            // Loose excess artifacts (interior factories)
            for (int j = 0; j < HeightInTiles; j++)
            {
                Tile[] rowTiles = Board[j];
                for (int k = 0; k < rowTiles.Length; k++)
                {
                    if (rowTiles[k].IsFactoryGarage)
                    {
                        // A factory garage must sit on a board edge; after resizing, an interior
                        // one keeps its ground but loses its artifact.
                        if (!IsOnAnyEdge(k, j))
                        {
                            rowTiles[k].Artifact = null;
                        }
                    }
                }
            }

            // Loose excess bridges (bridges over dry land)
            for (int j = 0; j < HeightInTiles; j++)
            {
                Tile[] rowTiles = Board[j];
                for (int k = 0; k < rowTiles.Length; k++)
                {
                    Tile t = rowTiles[k];
                    if (t.IsBridgeRaw)
                    {
                        // The far landing is two tiles away: ZERO checks x+2, ONEEIGHTY x-2,
                        // NINETY y-2 and TWOSEVENTY y+2. Shrinking a board to 10 wide puts a ZERO
                        // bridge at x 9 with its landing at 11, off the board, so it becomes
                        // grass.
                        if (t.RotationRads == Tile.ZERO && IsOffBoard(k + 2, j) ||
                            t.RotationRads == Tile.ONEEIGHTY && IsOffBoard(k - 2, j) ||
                            t.RotationRads == Tile.NINETY && IsOffBoard(k, j - 2) ||
                            t.RotationRads == Tile.TWOSEVENTY && IsOffBoard(k, j + 2))
                        {
                            t.GroundModelId = DetourModel.GrassModel.ModelId;
                        }
                    }
                }
            }

            // The factory list and counts reflect the resized board before players clamp their
            // focus.
            ValidateFactoriesListAndMineAndGarageCounts();
            for (int p = 0; p < Gm.Players.Count; p++)
            {
                Gm.Players[p].KeepFocusOnBoard();
                Gm.Players[p].ScenarioBoardSizeChanged();
            }

            // The border is rebuilt for the new size.
            Border.Instance.Generate(WidthInTiles, HeightInTiles, Gm.Content, "Effects/cautionstripes", "Effects/checker");
        }

        /** Goes through and counts defined Factories in database, returns count, assigns list of Factories */
        public void ValidateFactoriesListAndMineAndGarageCounts()
        {
            // Current Factories have priority, even if not correct (selection of "select" preferred)
            int fIdx = 0;
            Factories[0] = null;
            Factories[1] = null;
            Factories[2] = null;
            Factories[3] = null;
            Factories[4] = null;
            // First pass: factory garages with no suggested owner fill the slots in row order.
            for (int j = 0; j < HeightInTiles; j++)
            {
                for (int k = 0; k < WidthInTiles; k++)
                {
                    Tile t = Board[j][k];
                    if (t.IsFactoryGarage)
                    {
                        if (t.SuggestedOwner == Player.PlayerPositionType.None)
                        {
                            Factories[fIdx++] = t;
                        }
                    }
                }
            }
            // Now any other factories follow...
            for (int j = 0; j < HeightInTiles; j++)
            {
                for (int k = 0; k < WidthInTiles; k++)
                {
                    Tile t = Board[j][k];
                    if (t.IsFactoryGarage)
                    {
                        // Second pass: remaining factory garages follow, skipping any already
                        // listed.
                        if (Array.IndexOf(Factories, t) < 0)
                        {
                            Factories[fIdx++] = t;
                        }
                    }
                }
            }
            // When two listed factories have the same real owner, the later slot loses its owner,
            // so each owner holds at most one listed factory.
            for (int i = 0; i < Factories.Length; i++)
            {
                for (int j = i + 1; j < Factories.Length; j++)
                {
                    if (Factories[i] != null && Factories[j] != null)
                    {
                        if (Factories[i].Owner != Player.PlayerPositionType.None && Factories[j].Owner != Player.PlayerPositionType.None)
                        {
                            if (Factories[i].Owner == Factories[j].Owner)
                            {
                                Factories[j].Owner = Player.PlayerPositionType.None;
                            }
                        }
                    }
                }
            }
            // Player target sides and counts are refreshed after the slots change.
            Gm.RevalidateAllPlayerTargetSides();

            RefreshMineAndGarageCounts();
        }

        /// <summary>
        /// Lists the slot indexes 0 to 3 that hold no factory; with factories in slots 0 and 2 this
        /// returns {1, 3}.
        /// </summary>
        public int[] GetUnusedPlayerSides()
        {
            int definedFactories = GetDefinedFactoriesCount();
            int[] usedUp = new int[4 - definedFactories];
            int idx = 0;
            if (Factories[0] == null)
            {
                usedUp[idx++] = 0;
            }
            if (Factories[1] == null)
            {
                usedUp[idx++] = 1;
            }
            if (Factories[2] == null)
            {
                usedUp[idx++] = 2;
            }
            if (Factories[3] == null)
            {
                usedUp[idx++] = 3;
            }
            return usedUp;
        }

        /// <summary>
        /// First slot whose factory has the given suggested owner, or -1.
        /// </summary>
        public int GetFactoryIdxBySuggestedOwner(Player.PlayerPositionType suggestedOwner)
        {
            for (int i = 0; i < Factories.Length; i++)
            {
                if (Factories[i] != null && Factories[i].SuggestedOwner == suggestedOwner)
                {
                    return i;
                }
            }
            return -1;
        }

        /** This is an expensive operation. */
        public int GetDefinedFactoriesCount()
        {
            // Counts filled slots among all five; if none, it revalidates from the board and
            // counts again, then caps the result at 4.
            int countDefined = 0;
            if (Factories[0] != null)
                countDefined++;
            if (Factories[1] != null)
                countDefined++;
            if (Factories[2] != null)
                countDefined++;
            if (Factories[3] != null)
                countDefined++;
            if (Factories[4] != null)
                countDefined++;
            if (countDefined == 0)
            {
                ValidateFactoriesListAndMineAndGarageCounts();
                if (Factories[0] != null)
                    countDefined++;
                if (Factories[1] != null)
                    countDefined++;
                if (Factories[2] != null)
                    countDefined++;
                if (Factories[3] != null)
                    countDefined++;
                if (Factories[4] != null)
                    countDefined++;
            }
            // Five filled slots still report four.
            if (countDefined > 4)
                countDefined = 4;
            return countDefined;
        }

        /// <summary>
        /// Four minus the defined count, never below zero since that count is capped at 4.
        /// </summary>
        public int GetUndefinedFactoriesCount()
        {
            return 4 - GetDefinedFactoriesCount();
        }

        /** This is an expensive operation as it examines the filesystem to see if custom maps exist */
        public List<ScenarioFileInfo> GetScenarioFileInfos(ScenarioSource source, bool allowSingleplayer, bool excludeSinglePlayerOnlyMaps, bool excludeScrollSegments)
        {
            // Load the scenario info so we can see if it is a Scrolling Board Segment or not, and exclude from the list if it is...
            List<ScenarioFileInfo> ret = new List<ScenarioFileInfo>();
            // Get all items in the default scenario folder
            string path = SourceLocationToPath(source);
            // Creates the folder if missing, then reads the header of each ".scn" file in it.
            EnsureFilePath(path);
            string[] files = Directory.GetFiles(path, "*.scn");
            foreach (string fpath in files)
            {
                ScenarioFileInfo inf = LoadInfoFromFile(fpath, ScenarioSource.DefaultMaps);
                if (inf != null)
                {
                    // The blank new-game scenario is never listed.
                    if (inf.Name != Properties.Resources.default_new_game_name)
                    {
                        // Equivalent to allowSingleplayer || !inf.Singleplayer: single-player maps
                        // are listed only when allowed.
                        if ((!allowSingleplayer && !inf.Singleplayer) || allowSingleplayer)
                        {
                            if (!excludeScrollSegments || (excludeScrollSegments && !inf.Segment))
                            {
                                if (!excludeSinglePlayerOnlyMaps || (excludeSinglePlayerOnlyMaps && !inf.SingleplayerOnly))
                                {
                                    // Turret-defense maps are never listed here, whatever the
                                    // other flags say.
                                    if (!inf.IsTurretDefense)
                                    {
                                        ret.Add(inf);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return ret;
        }

        //----------
        public void ProcessRoadChange(Player owner, int tx, int ty)
        {
            // Sets all five IsDamaged flags, then flags the changed tile and its neighbours for
            // checks.
            DetourBase.Sc.ClearAllCheckFlags();
            DetourBase.Sc.Board[ty][tx].NeedsOwnershipAndConnectivityChecked();
            DetourBase.Sc.Board[ty][tx].FlagCheckForNeighborsNearAndFar();
            // Recomputes road connectivity over the 3x3 block around the changed tile; x steps
            // rows and y steps columns here, which covers the same nine tiles.
            for (int x = -1; x <= 1; x++)
            {
                for (int y = -1; y <= 1; y++)
                {
                    if (IsOnBoard(tx + y, ty + x))
                    {
                        DetourBase.Sc.Board[ty + x][tx + y].CalcTileRoadConnectivity();
                    }
                }
            }


            // Any road change during editing marks the map as changed since the last save.
            IsDamagedInEditor = true;
            // Gives the changed tile the lowest path cost among its four owned, passable
            // neighbours: with neighbour costs 1200 and 800 it ends at 800. The tile keeps its old
            // cost if none qualify.
            int least = 100000000;
            foreach (Point p in Scenario.AdjacentDeltas)
            {
                if (DetourBase.Sc.IsOnBoard(tx + p.X, ty + p.Y))
                {
                    Tile t = DetourBase.Sc.Board[ty + p.Y][tx + p.X];
                    if (t.IsVirtualOwnedBy(owner))
                    {
                        if (t.IsPassableRoadway())
                        {
                            if (t.PathCostToEdge[(int)owner.PlayerPosition] < least)
                            {
                                least = DetourBase.Sc.Board[ty][tx].PathCostToEdge[(int)owner.PlayerPosition] = t.PathCostToEdge[(int)owner.PlayerPosition];
                            }
                        }
                    }
                }
            }
        }

        /**  Returns true if any tile's road connectivity needed to be fixed - caller should save out file on true  */
        public bool EnsureValidRoadConnectivity()
        {
            // Runs CalcTileRoadConnectivity on every flagged tile and ORs the results, so one
            // repair makes the whole call true. An exception part-way stops the scan and returns
            // what was gathered so far.
            bool fixError = false;
            // Unlike a game run situation we have to run over the board scenario here the first time we, for instance, loads a scenario from disk...
            try
            {
                for (int i = 0; i < HeightInTiles; i++)
                {
                    Tile[] rowTiles = Board[i];
                    foreach (Tile t in rowTiles)
                    {
                        // LoadFromFile calls MarkAllForConnectivityCheck first, so after a load
                        // every tile is checked.
                        if (t.NeedsConnectivityChecked)
                        {

                            fixError |= t.CalcTileRoadConnectivity();
                        }
                    }
                }

            }
            catch
            {
            }
            return fixError;
        }

        /**  Does the same thing for ownership as EnsureValidRoadConnectivity does for roadways and bridges and tunnels */
        public bool EnsureConnectedOwnership()
        {
            bool fixError = false;
            // Unlike a game run situation we have to run over the board scenario here the first time we, for instance, loads a scenario from disk...
            try
            {
                for (int i = 0; i < HeightInTiles; i++)
                {
                    Tile[] rowTiles = Board[i];
                    foreach (Tile t in rowTiles)
                    {
                        // Ownership is never recalculated while Gm.IsEditing is set, even for
                        // flagged tiles.
                        if (t.NeedsOwnershipChecked)
                        {
                            if (!Gm.IsEditing)
                            {
                                fixError |= t.CalcTileOwnership();
                            }
                        }
                    }
                }

            }
            catch
            {
            }
            return fixError;
        }

        /** Determine all the legal places we can go by switching x or y row... */
        public void DetermineAdjacentRoads(Player owner, ref RoadConnectivitySummary rc, bool allowTxyToBeEmpty)
        {
            // A bridge passing over this tile along an axis blocks both neighbours on that axis.
            bool xBridged = IsBridgedEW(rc.tx, rc.ty);
            bool yBridged = IsBridgedNS(rc.tx, rc.ty);
            if (owner != null)
            {
                // Being in front of the owner's factory lets the factory tile itself count as a
                // road neighbour.
                rc.isInFrontOfMyFactory = Board[rc.ty][rc.tx].IsInFrontOfMyFactoryGarage(owner);
            }
            Player.BoardSideType targetSide = Player.BoardSideType.None;
            if (owner != null)
            {
                targetSide = owner.PlayerTarget;
            }
            // X-plus neighbor
            if (IsOnBoard(rc.tx + 1, rc.ty))
            {
                Tile xp = Board[rc.ty][rc.tx + 1];
                // The +x neighbour counts when it is road-connected for owner, is a factory garage
                // in front of which this tile lies, is an owned turret, or is an owned donut shop
                // turned ONEEIGHTY toward this tile.
                if (
                    (IsOwnerRoadConnected(owner, (rc.tx) + 1, rc.ty, rc.tx, rc.ty, allowTxyToBeEmpty) || (xp.IsFactoryGarage && rc.isInFrontOfMyFactory) || ((xp.IsAnyTurret) && (xp.IsVirtualOwnedBy(owner))) ||
                    (xp.IsDonutShop && xp.IsVirtualOwnedBy(owner) && (xp.RotationRads == Tile.ONEEIGHTY))) && !xBridged)
                {
                    rc.adjacentCount++;
                    rc.xpIsRoad = true;
                }
            }
            else if (targetSide == Player.BoardSideType.East && rc.amOnPlayersOppositeBoardEdge)
            {
                // Off the +x edge, an east-bound player on the edge they head for gets a virtual
                // road neighbour, so the road can run off the board.
                if (!xBridged)
                {
                    rc.adjacentCount++;
                    rc.xpIsRoad = true;
                }
            }
            // X minus neighbor
            if (IsOnBoard(rc.tx - 1, rc.ty))
            {
                Tile xm = Board[rc.ty][rc.tx - 1];
                // Same test for the -x neighbour; the donut shop there must face +x (ZERO).
                if (
                    (IsOwnerRoadConnected(owner, (rc.tx) - 1, rc.ty, rc.tx, rc.ty, allowTxyToBeEmpty) || (xm.IsFactoryGarage && rc.isInFrontOfMyFactory) || ((xm.IsAnyTurret) && (xm.IsVirtualOwnedBy(owner))) ||
                    (xm.IsDonutShop && xm.IsVirtualOwnedBy(owner) && (xm.RotationRads == Tile.ZERO))) && !xBridged)
                {
                    rc.adjacentCount++;
                    rc.xmIsRoad = true;
                }
            }
            else if (targetSide == Player.BoardSideType.West && rc.amOnPlayersOppositeBoardEdge)
            {
                // Off the -x edge, west-bound players on the edge they head for get a virtual
                // neighbour.
                if (!xBridged)
                {
                    rc.adjacentCount++;
                    rc.xmIsRoad = true;
                }
            }
            // Y plus neighbor
            if (IsOnBoard(rc.tx, rc.ty + 1))
            {
                Tile ym = Board[rc.ty + 1][rc.tx];
                // Same test for the y+1 neighbour; a donut shop there must be turned NINETY.
                if (
                    (IsOwnerRoadConnected(owner, rc.tx, (rc.ty) + 1, rc.tx, rc.ty, allowTxyToBeEmpty) || (ym.IsFactoryGarage && rc.isInFrontOfMyFactory) || ((ym.IsAnyTurret) && (ym.IsVirtualOwnedBy(owner))) ||
                    (ym.IsDonutShop && ym.IsVirtualOwnedBy(owner) && (ym.RotationRads == Tile.NINETY))) && !yBridged)
                {
                    rc.adjacentCount++;
                    rc.ypIsRoad = true;
                }
            }
            else if (targetSide == Player.BoardSideType.South && rc.amOnPlayersOppositeBoardEdge)
            {
                // Off the bottom edge, south-bound players on the edge they head for get a virtual
                // neighbour.
                if (!yBridged)
                {
                    rc.adjacentCount++;
                    rc.ypIsRoad = true;
                }
            }
            // Y minus neighbor
            if (IsOnBoard(rc.tx, rc.ty - 1))
            {
                Tile yp = Board[rc.ty - 1][rc.tx];
                // Same test for the y-1 neighbour; a donut shop there must be turned TWOSEVENTY.
                if (
                    (IsOwnerRoadConnected(owner, rc.tx, (rc.ty) - 1, rc.tx, rc.ty, allowTxyToBeEmpty) || (yp.IsFactoryGarage && rc.isInFrontOfMyFactory) || ((yp.IsAnyTurret) && (yp.IsVirtualOwnedBy(owner))) ||
                    (yp.IsDonutShop && yp.IsVirtualOwnedBy(owner) && (yp.RotationRads == Tile.TWOSEVENTY))) && !yBridged)
                {
                    rc.adjacentCount++;
                    rc.ymIsRoad = true;
                    // This is the last direction checked, so returning here ends the scan the same
                    // way falling through would.
                    return;
                }
            }
            else if (targetSide == Player.BoardSideType.North && rc.amOnPlayersOppositeBoardEdge)
            {
                if (!yBridged)
                {
                    rc.adjacentCount++;
                    rc.ymIsRoad = true;
                    return;
                }
            }
        }

        /** This is a consolidated routine that preforms all the analysis needed to figure out a tile type (i.e. dead end, curved, straight etc), block adding etc, and then re-writes the tile with the results  */
        private void PlaceAndRotateRoadModel(Player p, Tile t)
        {
            // Any artifact is cleared unless the tile is a factory.
            if (!t.IsFactory)
            {
                t.Artifact = null; // This is also a safty valve agaisnt having big trucks in the middle of houses that got built on top of.
            }
            // Works out model and rotation from the neighbours as the final, non-blueprint road.
            ModelIdAndRotation miar = CalcRoadTileIdAndRotation(p, t.LocationBoard.X, t.LocationBoard.Y, false);
            // Suspended while model, rotation and roadblock are set together, then resumed once
            // the neighbours are flagged.
            t.SuspendStateUpdates();
            t.GroundModelId = miar.ModelId;
            t.RotationRads = miar.Rotation;
            if (miar.NeedsRoadblock)
            {
                t.Artifact = new Constructions.Construction(t, DetourModel.RoadblockModel.ModelId);
                t.Artifact.RotationRads = miar.ModelId;
                t.Artifact.VertOffset = 70f;
            }
            // Neighbours are flagged for checks because their road shapes may change too.
            t.FlagCheckForNeighborsNearAndFar();
            t.ResumeStateUpdates();
        }

        /** This is the folks that are going to examine the adajcency arrangement and decide on the correct road model and rotation */
        public ModelIdAndRotation CalcRoadTileIdAndRotation(Player p, int x, int y, bool forBlueprint)
        {
            // Factory tiles show as grass and suburbia keeps its own model, both unrotated, before
            // any adjacency work.
            Tile t2 = Board[y][x];
            if (t2.IsFactory)
            {
                return new ModelIdAndRotation(DetourModel.GrassModel.ModelId, 0, false);
            }
            if (t2.IsSuburbia)
            {
                return new ModelIdAndRotation(DetourModel.SuburbiaModel.ModelId, 0, false);
            }
            // "prebuildings"

            RoadConnectivitySummary rc = new RoadConnectivitySummary();
            rc.tx = x;
            rc.ty = y;
            rc.adjacentCount = 0;
            // A player standing on the edge they head for gets a virtual neighbour off the board
            // there.
            rc.amOnPlayersOppositeBoardEdge = (p == null) ? false : IsOnBoardEdge(p.PlayerTarget, x, y);
            rc.xpIsRoad = false;
            rc.xmIsRoad = false;
            rc.ypIsRoad = false;
            rc.ymIsRoad = false;
            // With no player, nothing is treated as in front of a factory.
            rc.isInFrontOfMyFactory = (p == null) ? false : t2.IsInFrontOfMyFactoryGarage(p);
            DetermineAdjacentRoads(p, ref rc, forBlueprint);
            Player.PlayerPositionType oldpos = Player.PlayerPositionType.None;
            // Blueprints are tested a second time with the player's position set to None, so
            // neighbours that count for nobody are added too. The two counts are summed and the
            // flags ORed, and the position is restored after.
            if (forBlueprint)
            {
                oldpos = p.PlayerPosition;
                // The position change is temporary; it lasts only for the second
                // DetermineAdjacentRoads call.
                p.PlayerPosition = Player.PlayerPositionType.None;
                RoadConnectivitySummary rc2 = new RoadConnectivitySummary();
                rc2.tx = x;
                rc2.ty = y;
                rc2.adjacentCount = 0;
                rc2.amOnPlayersOppositeBoardEdge = (p == null) ? false : IsOnBoardEdge(p.PlayerTarget, x, y);
                rc2.xpIsRoad = false;
                rc2.xmIsRoad = false;
                rc2.ypIsRoad = false;
                rc2.ymIsRoad = false;
                rc2.isInFrontOfMyFactory = (p == null) ? false : t2.IsInFrontOfMyFactoryGarage(p);
                DetermineAdjacentRoads(p, ref rc2, forBlueprint);
                // Counts are summed, so a neighbour seen by both passes counts twice.
                rc.adjacentCount += rc2.adjacentCount;
                rc.xpIsRoad |= rc2.xpIsRoad;
                rc.xmIsRoad |= rc2.xmIsRoad;
                rc.ypIsRoad |= rc2.ypIsRoad;
                rc.ymIsRoad |= rc2.ymIsRoad;
                // Restores the player's real position.
                p.PlayerPosition = oldpos;
            }


            // end "prebuildings"
            float rotation = 0.0f;
            // Do the regular road situation adjacency calculation work
            if (rc.adjacentCount == 0)
            {
                // Single road model
                // Return no rotation
                return new ModelIdAndRotation(DetourModel.RoadLoneModel.ModelId, 0, false);
            }
            // One neighbour gives a dead end facing it, and the only result that asks for a
            // roadblock.
            if (rc.adjacentCount == 1)
            {
                // End of road model
                // Return a rotation from adjacency
                if (rc.xpIsRoad)
                {
                    rotation = Tile.ROT_MINUSX;
                }
                else if (rc.xmIsRoad)
                {
                    rotation = Tile.ROT_PLUSX;
                }
                else if (rc.ypIsRoad)
                {
                    rotation = Tile.ROT_MINUSY;
                }
                else if (rc.ymIsRoad)
                {
                    rotation = Tile.ROT_PLUSY;
                }
                // NeedsRoadblock is true only for dead ends.
                return new ModelIdAndRotation(DetourModel.RoadEndModel.ModelId, rotation, true);
            }
            // Two neighbours give a straight road when they are opposite and a turn when they are
            // not.
            if (rc.adjacentCount == 2)
            {
                // Straight road model
                // Return a rotation from adjacency
                if ((rc.xpIsRoad == rc.xmIsRoad) && (rc.ypIsRoad == rc.ymIsRoad))
                {
                    if (rc.xpIsRoad)
                    {
                        rotation = Tile.ROT_MINUSX;
                    }
                    else if (rc.xmIsRoad)
                    {
                        rotation = Tile.ROT_PLUSX;
                    }
                    else if (rc.ypIsRoad)
                    {
                        rotation = Tile.ROT_MINUSY;
                    }
                    else if (rc.ymIsRoad)
                    {
                        rotation = Tile.ROT_PLUSY;
                    }

                    // Every so often use the straight road variant
                    if ((x * 9 + y * 13) % 20 == 0)
                    {
                        // About one tile in twenty uses the second straight model, picked by
                        // position: (0, 0) and (3, 1) give 0 and 40, both multiples of 20.
                        return new ModelIdAndRotation(DetourModel.RoadStraightModel2.ModelId, rotation, false);
                    }
                    else
                    {
                        return new ModelIdAndRotation(DetourModel.RoadStraightModel.ModelId, rotation, false);
                    }
                }
                // Corner road model
                // Return a rotation from adjacency
                else
                {
                    // Turn rotation by which two sides connect; the last else covers -x with +y.
                    if (rc.xpIsRoad && rc.ypIsRoad)
                    {
                        rotation = Tile.ROT_MINUSY;
                    }
                    else if (rc.xpIsRoad && rc.ymIsRoad)
                    {
                        rotation = Tile.ROT_MINUSX;
                    }
                    else if (rc.xmIsRoad && rc.ymIsRoad)
                    {
                        rotation = Tile.ROT_PLUSY;
                    }
                    else
                    {
                        rotation = Tile.ROT_PLUSX;
                    }
                    return new ModelIdAndRotation(DetourModel.RoadTurnModel.ModelId, rotation, false);
                }
            }
            // Three neighbours give a T junction turned by its one missing side.
            if (rc.adjacentCount == 3)
            {
                // Open road model
                // Return a rotation from adjacency
                if (!rc.xmIsRoad)
                {
                    // The missing side decides the rotation.
                    rotation = Tile.ROT_PLUSY;
                }
                else if (!rc.xpIsRoad)
                {
                    rotation = Tile.ROT_MINUSY;
                }
                else if (!rc.ypIsRoad)
                {
                    rotation = Tile.ROT_PLUSX;
                }
                else
                {
                    rotation = Tile.ROT_MINUSX;
                }
                return new ModelIdAndRotation(DetourModel.RoadTriModel.ModelId, rotation, false);
            }
            // Four neighbours give a crossing with no rotation.
            if (rc.adjacentCount == 4)
            {
                // Crossed roads model
                return new ModelIdAndRotation(DetourModel.RoadQuadModel.ModelId, rotation, false);
            }
            // Any other count, such as one above four from a summed blueprint pass, returns null.
            return null;
        }

        /// <summary>
        /// Makes t a tunnel owned by p, turned by FindTunnelRotation, and locks its rotation so
        /// later calls return early and keep it.
        /// </summary>
        private static void PlaceAndRotateTunnelModel(Tile t, Player p, float suggestedRotation)
        {
            // A tunnel already placed keeps its direction.
            if (t.LockRotation)
                return;
            t.GroundModelId = DetourModel.TunnelModel.ModelId;
            t.Owner = p.PlayerPosition;
            float rotation = FindTunnelRotation(p, t.LocationBoard.X, t.LocationBoard.Y, suggestedRotation);

            t.RotationRads = rotation;
            // Locked until ClearTileToWater resets it.
            t.LockRotation = true;
            t.FlagCheckForNeighborsNearAndFar();
        }

        /// <summary>
        /// Picks a tunnel rotation from which sides of (x, y) can connect for p: keep the
        /// suggestion when its own axis connects, else prefer the axis of the player's target, else
        /// any axis that connects, else the suggestion. For a north-bound player with only a +y
        /// connection, NINETY is returned.
        /// </summary>
        public static float FindTunnelRotation(Player p, int x, int y, float suggestedRotation)
        {
            // 0 is +x, 90 is +y
            Tile t2 = DetourBase.Sc.Board[y][x];
            // The trailing comments name y and z, but the four calls test +x, -x, +y and -y on the
            // board.
            bool pxIsConnectable = t2.IsTunnelConnectable(p, 1, 0);//Plus x - y
            bool mxIsConnectable = t2.IsTunnelConnectable(p, -1, 0);//Minus x - y
            bool pzIsConnectable = t2.IsTunnelConnectable(p, 0, 1);//Plus z - x
            bool mzIsConnectable = t2.IsTunnelConnectable(p, 0, -1);//Minus z - x
            // ZERO and ONEEIGHTY lie on the x axis, NINETY and TWOSEVENTY on the y axis.
            if ((suggestedRotation == Tile.ZERO) || (suggestedRotation == Tile.ONEEIGHTY))
            {
                if (pxIsConnectable || mxIsConnectable)
                {
                    return suggestedRotation; // This is needed to make sure the previous direction is maintained.
                }
            }
            else if ((suggestedRotation == Tile.NINETY) || (suggestedRotation == Tile.TWOSEVENTY))
            {
                if (pzIsConnectable || mzIsConnectable)
                {
                    return suggestedRotation; // This is needed to make sure the previous direction is maintained.
                }
            }
            // East or west targets favour an x-axis tunnel; with no player this check also runs
            // first.
            if (p == null || p.PlayerTarget == Player.BoardSideType.East || p.PlayerTarget == Player.BoardSideType.West)
            {
                if (pxIsConnectable || mxIsConnectable)
                {
                    return Tile.ZERO;
                }
            }
            if (p == null || p.PlayerTarget == Player.BoardSideType.North || p.PlayerTarget == Player.BoardSideType.South)
            {
                if (pzIsConnectable || mzIsConnectable)
                {
                    return Tile.NINETY;
                }
            }
            // Fallback when the target axis has no connection: y before x.
            if (pzIsConnectable || mzIsConnectable)
            {
                return Tile.NINETY;
            }
            if (pxIsConnectable || mxIsConnectable)
            {
                return Tile.ZERO;
            }
            // Nothing connects, so the suggestion stands.
            return suggestedRotation;
        }

        /// <summary>
        /// Sets all five IsDamaged flags of the scenario singleton to true.
        /// </summary>
        public void ClearAllCheckFlags()
        {
            DetourBase.Sc.IsDamaged[0] = true;
            DetourBase.Sc.IsDamaged[1] = true;
            DetourBase.Sc.IsDamaged[2] = true;
            DetourBase.Sc.IsDamaged[3] = true;
            DetourBase.Sc.IsDamaged[4] = true;
        }

        /// <summary>
        /// Asks every player to clear all their fog.
        /// </summary>
        public void SetAllTilesToVisibleNow()
        {
            for (int i = 0; i < Gm.Players.Count; i++)
            {
                Gm.Players[i].ClearAllFog();
            }
        }

        /// <summary>
        /// Touches every tile from the edge p heads for, over the given fraction of the board, row
        /// by row for north and south and column by column for east and west; each touched tile
        /// goes through TouchForScanWave.
        /// </summary>
        public void SetAllTilesToVisibleNow(Player p, float percentAcrossBoardFromFactory)
        {
            switch (p.PlayerTarget)
            {
                case Player.BoardSideType.South:
                    // South: rows from 0 while y is not above fraction x height; on a 20-row board
                    // with 0.5, rows 0 to 10 are touched.
                    int width = (int)(percentAcrossBoardFromFactory * (float)DetourBase.Sc.HeightInTiles);
                    for (int y = 0; y < DetourBase.Sc.HeightInTiles; y++)
                    {
                        if (y > width)
                            break;
                        for (int x = 0; x < DetourBase.Sc.WidthInTiles; x++)
                        {
                            TouchForScanWave(p, x, y);
                        }
                    }
                    break;
                case Player.BoardSideType.North:
                    // North: rows from the bottom up while y is at least height minus the covered
                    // part; with 0.5 on 20 rows that is rows 19 down to 10.
                    int xboundary = DetourBase.Sc.HeightInTiles - (int)(percentAcrossBoardFromFactory * (float)DetourBase.Sc.HeightInTiles);
                    for (int y = DetourBase.Sc.HeightInTiles - 1; y >= 0; y--)
                    {
                        if (y < xboundary)
                            break;
                        for (int x = 0; x < DetourBase.Sc.WidthInTiles; x++)
                        {
                            TouchForScanWave(p, x, y);
                        }
                    }
                    break;
                case Player.BoardSideType.East:
                    // East: columns from 0 while x is not above fraction x width.
                    int height = (int)(percentAcrossBoardFromFactory * (float)DetourBase.Sc.WidthInTiles);
                    for (int x = 0; x < DetourBase.Sc.WidthInTiles; x++)
                    {
                        if (x > height)
                            break;
                        for (int y = 0; y < DetourBase.Sc.HeightInTiles; y++)
                        {
                            TouchForScanWave(p, x, y);
                        }
                    }
                    break;
                default:
                    // Any other target, west included, runs columns from the right edge inward.
                    int xboundary2 = DetourBase.Sc.WidthInTiles - (int)(percentAcrossBoardFromFactory * (float)DetourBase.Sc.WidthInTiles);
                    for (int x = DetourBase.Sc.WidthInTiles - 1; x >= 0; x--)
                    {
                        if (x < xboundary2)
                            break;
                        for (int y = 0; y < DetourBase.Sc.HeightInTiles; y++)
                        {
                            TouchForScanWave(p, x, y);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Calls p.SetFoggy on the tile unless it is near an enemy scanner tower.
        /// </summary>
        private static void TouchForScanWave(Player p, int x, int y)
        {
            Tile t = DetourBase.Sc.Board[y][x];
            if (!t.IsNearEnemyScannerTower(p))
            {
                p.SetFoggy(t);
            }
        }

        /// <summary>
        /// Removes owner from every tile that has it, so a player who left no longer owns board
        /// tiles.
        /// </summary>
        public void DissownVacantPlayer(Player.PlayerPositionType owner)
        {
            for (int j = 0; j < HeightInTiles; j++)
            {
                Tile[] rowTiles = Board[j];
                for (int k = 0; k < rowTiles.Length; k++)
                {
                    Tile t = rowTiles[k];
                    if (t.Owner == owner)
                    {
                        t.Owner = Player.PlayerPositionType.None;
                    }
                }
            }
        }

        /// <summary>
        /// Prepares the board for a new match: the right talking head goes away, factories are
        /// reverted or broken by game type, scroll state resets, each tile runs its own start hook,
        /// and stormy weather starts the rain sound.
        /// </summary>
        public void GameStarted()
        {
            TheRightActor = null;
            // Dissown unfilled factories and breaks them...
            if (Gm.IsTurretDefense)
            {
                // Turret defense turns broken factories back into working ones.
                RevertBrokenFactories();
            }
            else
            {
                // Other game types turn factories without an owning player into broken factories.
                BreakUnownedFactories();
            }
            // Scroll state restarts at offset 0 with the rate back at 100 units per second.
            TotalRowsScrolled = 0;
            ScrollOffset = 0;
            ScrollRatePerSecond = 100;
            secondsSinceLastSegment = 0;
            secondsSinceLastSpeedup = 0;
            segmentsSinceLastSpeedup = 0;
            Vehicle.HasAnnouncedChallengeWinLoose = false;
            // Every tile gets its own start hook.
            for (int r = 0; r < HeightInTiles; r++)
            {
                for (int c = 0; c < WidthInTiles; c++)
                {
                    Tile t = Board[r][c];
                    t.GameStarted();
                }
            }
            // The rain sound plays globally when the map starts in a storm.
            if (Weather.Current == Weather.WeatherType.Storm)
            {
                Gm.PlayGlobalSfx("ambient_rain");
            }
        }

        /// <summary>
        /// First factory garage in row order owned by p's position, or null.
        /// </summary>
        public Tile FindAlreadyOwnedFactory(Player p)
        {
            // This looks for the factory you already own...
            for (int r = 0; r < HeightInTiles; r++)
            {
                Tile[] rowTiles = Board[r];
                for (int c = 0; c < WidthInTiles; c++)
                {
                    Tile t = rowTiles[c];
                    if (t.IsFactoryGarage && t.Owner == p.PlayerPosition)
                    {
                        return t;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// First unowned factory garage whose suggested owner is p's position, or null.
        /// </summary>
        public Tile FindSuggestedOwnedFactoryUnowned(Player p)
        {
            for (int r = 0; r < HeightInTiles; r++)
            {
                Tile[] rowTiles = Board[r];
                for (int c = 0; c < WidthInTiles; c++)
                {
                    Tile t = rowTiles[c];
                    if (t.IsFactoryGarage && t.SuggestedOwner == p.PlayerPosition && t.Owner == Player.PlayerPositionType.None)
                    {
                        return t;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// First unowned factory garage whose suggested team matches p's virtual position, or null.
        /// </summary>
        public Tile FindSuggestedTeamFactoryUnowned(Player p)
        {
            for (int r = 0; r < HeightInTiles; r++)
            {
                Tile[] rowTiles = Board[r];
                for (int c = 0; c < WidthInTiles; c++)
                {
                    Tile t = rowTiles[c];
                    if (t.IsFactoryGarage && t.SuggestedTeam == p.VirtualPosition && t.Owner == Player.PlayerPositionType.None)
                    {
                        return t;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// First factory garage with no owner, or null.
        /// </summary>
        public Tile FindUnownedFactory()
        {
            for (int r = 0; r < HeightInTiles; r++)
            {
                Tile[] rowTiles = Board[r];
                for (int c = 0; c < WidthInTiles; c++)
                {
                    Tile t = rowTiles[c];
                    if (t.IsFactoryGarage && t.Owner == Player.PlayerPositionType.None)
                    {
                        return t;
                    }
                }
            }
            return null;
        }

        /** Only checks tile to het passage state w particular owner */
        public bool IsOwnerRoadConnected(Player owner, int fx, int fy, int tx, int ty, bool txyMayBeEmpty)
        {
            // Decides whether owner's road can pass from (fx, fy) to the neighbouring (tx, ty).
            // Both tiles must be on the board and the source virtually owned by owner. When
            // txyMayBeEmpty is true the destination may be unowned open ground, as when a new road
            // is being planned.
            if (IsOffBoard(fx, fy) || IsOffBoard(tx, ty))
            {
                return false;
            }
            Tile fromT = Board[fy][fx];
            // The source must always belong to owner, even when the destination may be empty.
            if (!fromT.IsVirtualOwnedBy(owner))
            {
                return false;
            }
            Tile toT = Board[ty][tx];
            // First see if the destination tile check is not source dependant...
            if (!txyMayBeEmpty)
            {
                // For a real move the destination must belong to owner too.
                if (!toT.IsVirtualOwnedBy(owner))
                {
                    return false;
                }
            }
            // With no owner, the destination must be passable for nobody.
            if (owner == null && !toT.IsPassableRoadwayVirtual(owner))
            {
                return false;
            }
            // Ensure long section alignment for tunnels on not only the output tile but also the input to not allow disconnected multi tile tunnels
            if (toT.IsTunnel && fromT.IsTunnel)
            {
                // Two tunnel tiles connect only when each lines up with the other, so parallel
                // tunnels side by side stay apart.
                if (!toT.AlignsTo(fromT) || !fromT.AlignsTo(toT))
                {
                    return false;
                }
            }
            // Check for aligns second time if not a phantom
            if (!txyMayBeEmpty)
            {
                // For real moves a tunnel at either end must line up with the other tile.
                if ((toT.IsTunnel && !toT.AlignsTo(fromT)) || (fromT.IsTunnel && !fromT.AlignsTo(toT)))
                {
                    return false;
                }
            }
            // A tunnel destination for a planned road is reached from any passable neighbouring
            // source.
            if (toT.IsTunnel)
            {
                if (txyMayBeEmpty)
                {
                    if (fromT.IsPassableRoadwayVirtual(owner))
                    {
                        if (toT.IsAdjacentTo(fromT))
                        {
                            return true;
                        }
                    }
                }
            }
            // Bridges are left out here, since a bridge end may span over the source; planned
            // roads may also go onto grass, trees, wetlands, mountain or farm.
            bool passable = toT.IsPassableRoadwayNotIncludingBridge() || (txyMayBeEmpty && (toT.IsGrass || toT.IsTrees || toT.IsWetlands || toT.IsMountain || toT.IsFarm));// exclude bridge since bidge from end may bridge over source - prevent adjcency troubles
            bool fromIsPassable = fromT.IsPassableRoadwayNotIncludingBridge(); // Exclude bridge from end for now since we need to test both sides and that is later...?
            // The step into or out of owner's own factory garage is allowed only through the tile
            // in front of it.
            if ((fromIsPassable && fromT.IsInFrontOfMyFactoryGarage(owner) && toT.IsFactoryGarage) || (passable && toT.IsInFrontOfMyFactoryGarage(owner) && fromT.IsFactoryGarage))
            {
                return true;
            }
            // We ignore non "endgame" connectivity in testing - we really just don't want to allow stupid stuff from showing as allowed as a move on screen... also AI shouldn't make suicidal moves..
            if (toT.IsFactoryGarage && !fromT.IsInFrontOfFactoryGarage || fromT.IsFactoryGarage && !toT.IsInFrontOfFactoryGarage)
            {
                // Otherwise a factory garage connects only to the tile in front of a factory
                // garage.
                return false;
            }
            // Avoid directing paths thru factory zones ro reduce "cheaty" path conditions: These are "disconnected" for these purposes
            if (toT.IsFactory && fromT.IsTooNearEnemyFactory(owner) || fromT.IsFactory && toT.IsTooNearEnemyFactory(owner))
            {
                // A path cannot cut through a factory from a tile too near an enemy factory, or
                // the other way round.
                return false;
            }
            // This code tries to handle weird situations wrt non conjoined directional elements on top of bridge end or tunnel surface
            if (fromT.IsTunnel || fromT.IsBridge || toT.IsTunnel || toT.IsBridge)
            {
                // The following just cleans out source vs destination direction mismatch problems between tunnels and bridges...
                if (tx != fx)
                {
                    // Along x, tunnels and bridge ends at either tile must point along x.
                    if (IsHorizontalyMissmatched(fromT) || IsHorizontalyMissmatched(toT))
                    {
                        return false;
                    }
                }
                else
                {
                    // Along y they must point along y.
                    if (IsVerticallyMissmatched(fromT) || IsVerticallyMissmatched(toT))
                    {
                        return false;
                    }
                }
                // The following tests out "over the top" conditions that may be getting through the analysis between bridges and tunnels etc.
                if (fromT.IsOver(toT) || toT.IsOver(fromT))
                {
                    return false; // stop these at the pass
                }
                // Past the bridge and tunnel checks, only a plain passable roadway source
                // connects, and then only to a passable destination.
                if (fromT.IsPassableRoadway())  // not bridge end
                {
                    return passable;
                }
                else
                {
                    return false;
                }
            }
            // A donut shop source connects only through its facing side.
            if (fromT.IsDonutShop)
            {
                // For example, a donut shop turned ROT_PLUSX connects only to the tile at x+1.
                if ((fromT.RotationRads == Tile.ROT_PLUSX && (toT.BoardX - fromT.BoardX != 1)) ||
                        (fromT.RotationRads == Tile.ROT_MINUSX && (toT.BoardX - fromT.BoardX != -1)) ||
                        (fromT.RotationRads == Tile.ROT_PLUSY && (toT.BoardY - fromT.BoardY != 1)) ||
                        (fromT.RotationRads == Tile.ROT_MINUSY && (toT.BoardY - fromT.BoardY != -1)))
                {
                    return false;
                }
            }
            // Ordinary case: a passable source connects exactly when the destination is passable.
            if (fromIsPassable)
            {
                return passable;
            }
            return false;
        }

        /**
         * Tell if the tile must be aligned to Y levels (top to bottom) to be legal in game rules..
         * Note: since we already check for fragged misalignment, and the test is for missalignment, we don't worry about
         * "non associated tunnels" here - presume they are not associated and check between bridges and tunnels only...***
         */
        private static bool IsVerticallyMissmatched(Tile f)
        {
            // A tunnel or raw bridge that does not point along y fails a vertical move.
            if (f.IsTunnel || f.IsBridgeRaw) // From is not bridge end
            {
                if (f.RotationRads != Tile.ROT_MINUSY && f.RotationRads != Tile.ROT_PLUSY)
                {
                    return true;
                }
            }
            // A far end has its own rotation, but the other end's rotation is the one checked.
            if (f.IsBridgeFarEnd)
            {
                Tile otherEnd = f.OtherEndOfBridge;
                if (otherEnd != null && otherEnd.RotationRads != Tile.ROT_MINUSY && otherEnd.RotationRads != Tile.ROT_PLUSY)
                {
                    return true;
                }
            }
            return false;
        }

        /**
         * Tell if the tile must be aligned to X levels (left to right) to be legal in game rules..
         * Note: since we already check for fragged misalignment, and the test is for missalignment, we don't worry about
         * "non associated tunnels" here - presume they are not associated and check between bridges and tunnels only...***
         */
        private static bool IsHorizontalyMissmatched(Tile f)
        {
            // A tunnel or raw bridge that does not point along x fails a horizontal move.
            if (f.IsTunnel || f.IsBridgeRaw) // From is not bridge end
            {
                if (f.RotationRads != Tile.ROT_PLUSX && f.RotationRads != Tile.ROT_MINUSX)
                {
                    return true;
                }
            }
            // For a far end the other end's rotation must point along x.
            if (f.IsBridgeFarEnd)
            {
                Tile otherEnd = f.OtherEndOfBridge;
                if (otherEnd != null && otherEnd.RotationRads != Tile.ROT_PLUSX && otherEnd.RotationRads != Tile.ROT_MINUSX)
                {
                    return true;
                }
            }
            return false;
        }

        // Now this class also publicly offers up a whole series of methods that can be used as helpers for network and AI players
        public bool IsOffBoard(int tx, int ty)
        {
            // The row is range-checked before Board[ty] is read, so any negative or oversized ty
            // is rejected without indexing.
            return ty < 0 || tx < 0 || ty >= HeightInTiles || tx >= Board[ty].Length;
        }

        public bool IsOffBoard(Point pt)
        {
            return pt.Y < 0 || pt.X < 0 || pt.Y >= HeightInTiles || pt.X >= Board[pt.Y].Length; // Unsure of width of rows yet, might not be the same when malformed coming in...
        }

        /// <summary>
        /// Exact negation of IsOffBoard, with the same row-length test for the width.
        /// </summary>
        public bool IsOnBoard(int tx, int ty)
        {
            return ty >= 0 && tx >= 0 && ty < HeightInTiles && tx < Board[ty].Length;
        }

        /// <summary>
        /// Same test as IsOnBoard(int, int), taking the point by reference.
        /// </summary>
        public bool IsOnBoard(ref Point pt) //ref isn't cc - created to speed up game (no stack alloc)
        {
            return pt.Y >= 0 && pt.X >= 0 && pt.Y < HeightInTiles && pt.X < Board[pt.Y].Length;
        }

        /// <summary>
        /// True when any of the four neighbours of pt is a roadway whose virtual owner is vpos.
        /// </summary>
        public bool IsAdjacentToRoadwayAndOwnedBy(Point pt, Player.PlayerPositionType vpos)
        {
            foreach (Point d in Scenario.AdjacentDeltas)
            {
                Point adjPt = new Point(pt.X + d.X, pt.Y + d.Y);
                if (DetourBase.Sc.IsOnBoard(ref adjPt))
                {
                    if (DetourBase.Sc.Board[adjPt.Y][adjPt.X].VirtualOwner == vpos)
                    {
                        if (DetourBase.Sc.Board[adjPt.Y][adjPt.X].IsRoadway)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Owned roadway at (boardx, boardy) with an on-board check first, so off-board points
        /// return false instead of throwing.
        /// </summary>
        public bool IsOwnerRoadwaySafe(int boardx, int boardy, Player.PlayerPositionType pos)
        {
            return (IsOnBoard(boardx, boardy) && Board[boardy][boardx].Owner == pos && Board[boardy][boardx].IsRoadway);
        }

        /// <summary>
        /// Adds null checks for the row and the tile, so a partly built board answers false instead
        /// of throwing.
        /// </summary>
        public bool IsOnBoardAndNotNull(ref Point pt)
        {
            return pt.Y >= 0 && pt.X >= 0 && pt.Y < HeightInTiles && Board[pt.Y] != null && pt.X < Board[pt.Y].Length && Board[pt.Y][pt.X] != null; //ref isn't cc - created to speed up game (no stack alloc)
        }

        /// <summary>
        /// Trucks may not move off the board, onto row 0 in segment mode, or onto a donut shop,
        /// turret or scanner tower; any other move needs a real road connection.
        /// </summary>
        public bool CanMoveTruckTo(int fx, int fy, int tx, int ty, Player p)
        {
            // In segment mode row 0 is the row InsertNewSegmentRow rebuilds on every scroll step.
            if (IsOffBoard(tx, ty) || (DetourBase.Sc.IsSegmentMode && ty == 0))  // can't move onto 1st row if scrolling
                return false;
            Tile t = DetourBase.Sc.Board[ty][tx];
            if (t.IsDonutShop || t.IsAirTurret || t.IsGroundTurret || t.IsScannerTower) // We don't currently allow this function to understand how to cope with going past a donut shop, since we don't want an exit or enter adjacency.
                return false;

            // The destination must already belong to p, since the empty-destination allowance is
            // off.
            return IsOwnerRoadConnected(p, fx, fy, tx, ty, false);
        }
        /// <summary>
        /// Every tile gives the same height of 485, whatever its position.
        /// </summary>
        public float RoadAltitude(int tx, int ty)
        {
            return 485f;
        }

        /// <summary>
        /// Follows owner's stored PathFlag arrows from (tx, ty) toward the edge, appending each
        /// step to ret. It stops at an EDGE flag, a NONE flag, a non-road tile, a y step off the
        /// board, or once ret holds more than workLimit points.
        /// </summary>
        public void FindBestPathActual(Player.PlayerPositionType owner, int tx, int ty, int workLimit, LinkedList<PathPoint> ret)
        {
            // ret is emptied first, so an early return leaves an empty path.
            ret.Clear();
            if (DetourBase.Sc.IsOffBoard(tx, ty))
            {
                return; //Never call it happened.
            }
            // p must exist for this position; it is used for the factory and ownership checks.
            Player p = Gm.FindPlayerByPosition(owner);
            ret.Clear();
            PathPoint v = null;
            Tile t = Board[ty][tx];
            // From a factory garage the walk starts at the tile in front of p's factory, which is
            // added as the first point.
            if (t.IsFactoryGarage)
            {
                t = p.FactoryInFrontTile;
                v = new PathPoint(t.LocationBoard, t.PathTime);
                ret.AddLast(v);
            }
            // No path at all: unreachable cost, not owned, or no flag.
            if (t.PathCostToEdge[(int)owner] >= Tile.NOPATH || !t.IsVirtualOwnedBy(p) || t.PathFlag[(int)owner] == Tile.PathFlagType.NONE)
            {
                return;
            }
            // ret.Count may reach workLimit + 1 before the loop stops.
            while (t.PathCostToEdge[(int)owner] < Tile.NOPATH && ret.Count <= workLimit)
            {
                Tile.PathFlagType pf = t.PathFlag[(int)owner];
                if (pf == Tile.PathFlagType.NONE)
                {
                    return; //Never call it happened.
                }
                // The EDGE tile itself is the last point of the path.
                if (pf == Tile.PathFlagType.EDGE)
                {
                    // Completed path.
                    v = new PathPoint(t.LocationBoard, t.PathTime);
                    ret.AddLast(v);
                    return;
                }
                else if (pf == Tile.PathFlagType.PX)
                {
                    t = DetourBase.Sc.Board[t.BoardY][t.BoardX + 1];
                }
                else if (pf == Tile.PathFlagType.MX)
                {
                    t = DetourBase.Sc.Board[t.BoardY][t.BoardX - 1];
                }
                else if (pf == Tile.PathFlagType.PY)
                {
                    // Only steps toward larger y are bounds-checked.
                    if (!DetourBase.Sc.IsOnBoard(t.BoardX, t.BoardY + 1))
                    {
                        break;
                    }
                    t = DetourBase.Sc.Board[t.BoardY + 1][t.BoardX];
                }
                else if (pf == Tile.PathFlagType.MY)
                {
                    t = DetourBase.Sc.Board[t.BoardY - 1][t.BoardX];
                }
                else if (pf == Tile.PathFlagType.BRIDGE_PX)
                {
                    // Bridge flags jump two tiles, across the span to the landing.
                    t = DetourBase.Sc.Board[t.BoardY][t.BoardX + 2];
                }
                else if (pf == Tile.PathFlagType.BRIDGE_MX)
                {
                    t = DetourBase.Sc.Board[t.BoardY][t.BoardX - 2];
                }
                else if (pf == Tile.PathFlagType.BRIDGE_PY)
                {
                    if (!DetourBase.Sc.IsOnBoard(t.BoardX, t.BoardY + 2))
                    {
                        break;
                    }
                    t = DetourBase.Sc.Board[t.BoardY + 2][t.BoardX];
                }
                else if (pf == Tile.PathFlagType.BRIDGE_MY)
                {
                    t = DetourBase.Sc.Board[t.BoardY - 2][t.BoardX];
                }
                else
                {
                    throw new Exception("Actual road path, invalid flag " + pf.ToString());
                }
                // Have to ignore garages... why is it used as a road segment here w/o explanation...?
                if (!t.IsRoadway && !t.IsTunnel && !t.IsBridge && !t.IsAddonGarage && !t.IsAddonMine)
                {
                    // Ends the walk on anything that is not road, tunnel, bridge, garage or mine,
                    // without adding that tile.
                    break;
                }
                v = new PathPoint(t.LocationBoard, t.PathTime);
                ret.AddLast(v);
            }
            // When the first point is no cheaper than the start, the truck is treated as already
            // there and the path is cleared.
            if (ret.Count > 0)
            {
                // So if the next point is not closer to the border than we are,
                // then we say we are already there and we return an empty path list
                Tile currentt = Board[ty][tx];
                int x = ret.First.Value.X;
                int y = ret.First.Value.Y;
                if (DetourBase.Sc.IsOnBoard(x, y))
                {
                    Tile nextt = DetourBase.Sc.Board[y][x];
                    // For example, a start cost of 800 with a first step of 1200 clears the path.
                    if (currentt.PathCostToEdge[(int)owner] <= nextt.PathCostToEdge[(int)owner])
                    {
                        ret.Clear();
                    }
                }
            }
        }

        /// <summary>
        /// Like FindBestPathActual but follows PathPredictedFlag and the predictive costs, with no
        /// road checks on the tiles it passes.
        /// </summary>
        public void FindBestPathTowardEdgePredictive(Player owner, int tx, int ty, int workLimit, LinkedList<PathPoint> ret)
        {
            ret.Clear();
            if (DetourBase.Sc.IsOffBoard(tx, ty))
            {
                return; //Never call it happened.
            }
            Tile t = Board[ty][tx];
            if (t.IsFactoryGarage)
            {
                t = owner.FactoryInFrontTile;
                ret.AddLast(new PathPoint(t.LocationBoard, t.PathTime));
            }
            // A start that is unreachable or not owned by the player's virtual position gives an
            // empty path.
            if (t.PathCostToEdgeForOwner(owner, true) >= Tile.NOPATH || t.VirtualOwner != owner.VirtualPosition)
            {
                return;
            }
            // Each step moves the point by the flag: one tile for a direction, two for a bridge.
            while (t.PathCostToEdgeForOwner(owner, true) < Tile.NOPATH && ret.Count <= workLimit)
            {
                int bx = t.BoardX;
                int by = t.BoardY;
                if (t.PathPredictedFlag[(int)(owner.PlayerPosition)] == Tile.PathFlagType.PX)
                {
                    bx++;
                }
                else if (t.PathPredictedFlag[(int)(owner.PlayerPosition)] == Tile.PathFlagType.MX)
                {
                    bx--;
                }
                else if (t.PathPredictedFlag[(int)(owner.PlayerPosition)] == Tile.PathFlagType.PY)
                {
                    by++;
                }
                else if (t.PathPredictedFlag[(int)(owner.PlayerPosition)] == Tile.PathFlagType.MY)
                {
                    by--;
                }
                else if (t.PathPredictedFlag[(int)(owner.PlayerPosition)] == Tile.PathFlagType.BRIDGE_PX)
                {
                    bx += 2;
                }
                else if (t.PathPredictedFlag[(int)(owner.PlayerPosition)] == Tile.PathFlagType.BRIDGE_MX)
                {
                    bx -= 2;
                }
                else if (t.PathPredictedFlag[(int)(owner.PlayerPosition)] == Tile.PathFlagType.BRIDGE_PY)
                {
                    by += 2;
                }
                else if (t.PathPredictedFlag[(int)(owner.PlayerPosition)] == Tile.PathFlagType.BRIDGE_MY)
                {
                    by -= 2;
                }
                else if (t.PathPredictedFlag[(int)owner.PlayerPosition] == Tile.PathFlagType.EDGE)
                {
                    // At an EDGE flag the current tile is added once more as the end and the walk
                    // stops.
                    t = DetourBase.Sc.Board[by][bx];
                    ret.AddLast(new PathPoint(t.LocationBoard, t.PathTime));
                    return;
                }
                t = DetourBase.Sc.Board[by][bx];
                ret.AddLast(new PathPoint(t.LocationBoard, t.PathTime));
            }
        }

        /** Attempts to find the path that will get me to the border of the board using the PathCostToEdge to find cheapest following tiles.
         * Stops searching if workLimit reached, or cheapest found, of if the only roadway exhausted and the cost is too positive for that tile...
         */
        public void FindBestPathTowardEdge(Player owner, int tx, int ty, int workLimit, bool roadOnly, bool predictive, LinkedList<PathPoint> ret)
        {
            ret.Clear();
            if (DetourBase.Sc.IsOffBoard(tx, ty))
            {
                return; //Never call it happened.
            }
            ret.Clear();
            Tile t = Board[ty][tx];
            if (t.IsFactoryGarage)
            {
                t = owner.FactoryInFrontTile;
                ret.AddLast(new PathPoint(t.LocationBoard, t.PathTime));
            }
            // With roadOnly the start must belong to owner's virtual position.
            if (t.PathCostToEdgeForOwner(owner, predictive) >= Tile.NOPATH || (roadOnly && t.VirtualOwner != owner.VirtualPosition))
            {
                return;
            }
            // Greedy descent: each step moves to the cheapest allowed neighbour if it is strictly
            // cheaper than the current tile, so costs fall at every step and the walk ends.
            while (t.PathCostToEdgeForOwner(owner, predictive) < Tile.NOPATH && ret.Count <= workLimit)
            {
                int x = t.BoardX;
                int y = t.BoardY;
                Point leastPt = t.LocationBoard;
                int leastCost = t.PathCostToEdgeForOwner(owner, predictive);
                // Always compare as if we were not on a bridge...? How to compare...?
                if (t.IsBridge)
                {
                    // On a bridge, the other end is a candidate too, and then the exits beyond it.
                    Tile other = t.OtherEndOfBridge;
                    if (other != null)
                    {
                        if (other.PathCostToEdgeForOwner(owner, predictive) < leastCost)
                        {
                            leastPt = other.LocationBoard;
                            leastCost = other.PathCostToEdgeForOwner(owner, predictive);
                        }
                    }
                    // Checks the tiles leading off this end of the bridge.
                    FindBridgeLeastCost(owner, ty, roadOnly, t, other, x, y, ref leastPt, ref leastCost, predictive);
                }
                // A raw bridge end is left on the side away from its span: ROT_MINUSX searches +x,
                // ROT_PLUSX searches -x, and so on.
                if (t.IsBridgeRaw)
                {
                    // The neighbour searched is the one opposite the rotation.
                    if (t.RotationRads == Tile.ROT_MINUSX)
                    {
                        FindAdjacentLeastCost(owner, t, x, y, 1, 0, roadOnly, ref leastPt, ref leastCost, predictive);
                    }
                    else if (t.RotationRads == Tile.ROT_PLUSX)
                    {
                        FindAdjacentLeastCost(owner, t, x, y, -1, 0, roadOnly, ref leastPt, ref leastCost, predictive);
                    }
                    else if (t.RotationRads == Tile.ROT_MINUSY)
                    {
                        FindAdjacentLeastCost(owner, t, x, y, 0, 1, roadOnly, ref leastPt, ref leastCost, predictive);
                    }
                    else
                    {
                        FindAdjacentLeastCost(owner, t, x, y, 0, -1, roadOnly, ref leastPt, ref leastCost, predictive);
                    }
                }
                else if (t.IsBridgeFarEnd)
                {
                    // A far end is left in the direction of its rotation.
                    if (t.RotationRads == Tile.ROT_PLUSX)
                    {
                        FindAdjacentLeastCost(owner, t, x, y, 1, 0, roadOnly, ref leastPt, ref leastCost, predictive);
                    }
                    else if (t.RotationRads == Tile.ROT_MINUSX)
                    {
                        FindAdjacentLeastCost(owner, t, x, y, -1, 0, roadOnly, ref leastPt, ref leastCost, predictive);
                    }
                    else if (t.RotationRads == Tile.ROT_PLUSY)
                    {
                        FindAdjacentLeastCost(owner, t, x, y, 0, 1, roadOnly, ref leastPt, ref leastCost, predictive);
                    }
                    else
                    {
                        FindAdjacentLeastCost(owner, t, x, y, 0, -1, roadOnly, ref leastPt, ref leastCost, predictive);
                    }
                }
                else if (t.IsTunnel && t.IsVirtualOwnedBy(owner))
                {
                    // A tunnel is left only along its own axis, in both directions.
                    if (t.RotationRads == Tile.ROT_PLUSX || t.RotationRads == Tile.ROT_MINUSX)
                    {
                        FindAdjacentLeastCost(owner, t, x, y, 1, 0, roadOnly, ref leastPt, ref leastCost, predictive);
                        FindAdjacentLeastCost(owner, t, x, y, -1, 0, roadOnly, ref leastPt, ref leastCost, predictive);
                    }
                    else
                    {
                        FindAdjacentLeastCost(owner, t, x, y, 0, 1, roadOnly, ref leastPt, ref leastCost, predictive);
                        FindAdjacentLeastCost(owner, t, x, y, 0, -1, roadOnly, ref leastPt, ref leastCost, predictive);
                    }
                }
                else
                {
                    // Ordinary tiles look in all four directions.
                    FindAdjacentLeastCost(owner, t, x, y, 1, 0, roadOnly, ref leastPt, ref leastCost, predictive);
                    FindAdjacentLeastCost(owner, t, x, y, -1, 0, roadOnly, ref leastPt, ref leastCost, predictive);
                    FindAdjacentLeastCost(owner, t, x, y, 0, 1, roadOnly, ref leastPt, ref leastCost, predictive);
                    FindAdjacentLeastCost(owner, t, x, y, 0, -1, roadOnly, ref leastPt, ref leastCost, predictive);
                }
                // Turrets, donut shops and scanner towers end the walk, as does a step that is not
                // strictly cheaper.
                if (!t.IsAirTurret && !t.IsGroundTurret && !t.IsDonutShop && !t.IsScannerTower && leastCost < t.PathCostToEdgeForOwner(owner, predictive))
                {
                    t = Board[leastPt.Y][leastPt.X];
                    ret.AddLast(new PathPoint(t.LocationBoard, t.PathTime));
                    // A cost of zero means the edge is reached.
                    if (leastCost == 0)
                    {
                        break; // full completion path, no more needed...
                    }
                }
                else
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Offers the neighbour at (x+dx, y+dy) as the new least-cost point when it is on the
        /// board, cheaper than leastCost and not passing over t. With roadOnly it must also be
        /// passable for owner and road-connected from t.
        /// </summary>
        private void FindAdjacentLeastCost(Player owner, Tile t, int x, int y, int dx, int dy, bool roadOnly, ref Point least, ref int leastCost, bool predictive)
        {
            if (IsOnBoard(x + dx, y + dy))
            {
                Tile to = Board[y + dy][x + dx];
                // Without roadOnly any on-board tile is a candidate, passable or not.
                if (!roadOnly || to.IsPassableRoadway(owner))
                {
                    // IsOver keeps a tile from choosing the bridge that spans it.
                    if (to.PathCostToEdgeForOwner(owner, predictive) < leastCost && !to.IsOver(t))
                    {
                        // With roadOnly the step also needs a real road connection, not an empty
                        // destination.
                        if (!roadOnly || IsOwnerRoadConnected(owner, x, y, x + dx, y + dy, false))
                        {
                            least = to.LocationBoard;
                            leastCost = to.PathCostToEdgeForOwner(owner, predictive);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For a bridge tile t whose other end is other, tests the neighbour on the side away from
        /// other, since that is where a truck leaves the span. For example, when other lies to the
        /// left, the x+1 tile is tested.
        /// </summary>
        private void FindBridgeLeastCost(Player owner, int ty, bool roadOnly, Tile t, Tile other, int x, int y, ref Point least, ref int leastCost, bool predictive)
        {
            // Other end to the left: leave toward +x.
            if (other.LocationBoard.X < x && IsOnBoard(x + 1, t.BoardY))
            {
                if (Board[y][x + 1].PathCostToEdgeForOwner(owner, predictive) < leastCost)
                {
                    if (!roadOnly || IsOwnerRoadConnected(owner, x, y, x + 1, y, false))
                    {
                        least = Board[y][x + 1].LocationBoard;
                        leastCost = Board[y][x + 1].PathCostToEdgeForOwner(owner, predictive);
                    }
                }
            }
            // Other end to the right: leave toward -x.
            if (other.LocationBoard.X > x && IsOnBoard(x - 1, y))
            {
                if (Board[y][x - 1].PathCostToEdgeForOwner(owner, predictive) < leastCost)
                {
                    if (!roadOnly || IsOwnerRoadConnected(owner, x, y, x - 1, y, false))
                    {
                        least = Board[y][x - 1].LocationBoard;
                        leastCost = Board[y][x - 1].PathCostToEdgeForOwner(owner, predictive);
                    }
                }
            }
            // Other end above: leave toward +y; this test reads the row from ty.
            if (other.LocationBoard.Y < ty && IsOnBoard(x, y + 1))
            {
                if (Board[y + 1][x].PathCostToEdgeForOwner(owner, predictive) < leastCost)
                {
                    if (!roadOnly || IsOwnerRoadConnected(owner, x, y, x, y + 1, false))
                    {
                        least = Board[y + 1][x].LocationBoard;
                        leastCost = Board[y + 1][x].PathCostToEdgeForOwner(owner, predictive);
                    }
                }
            }
            // Other end below: leave toward -y.
            if (other.LocationBoard.Y > y && IsOnBoard(x, y - 1))
            {
                if (Board[y - 1][x].PathCostToEdgeForOwner(owner, predictive) < leastCost)
                {
                    if (!roadOnly || IsOwnerRoadConnected(owner, x, y, x, y - 1, false))
                    {
                        least = Board[y - 1][x].LocationBoard;
                        leastCost = Board[y - 1][x].PathCostToEdgeForOwner(owner, predictive);
                    }
                }
            }
        }

        /// <summary>
        /// North is row 0, South the last row, West column 0 and East the last column.
        /// </summary>
        public bool IsOnBoardEdge(Player.BoardSideType edge, int tx, int ty)
        {
            if (edge == Player.BoardSideType.North && ty == 0)
            {
                return true;
            }
            if (edge == Player.BoardSideType.West && tx == 0)
            {
                return true;
            }
            if (edge == Player.BoardSideType.East && tx == Sc.WidthInTiles - 1)
            {
                return true;
            }
            if (edge == Player.BoardSideType.South && ty == Sc.HeightInTiles - 1)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// One tile in from the named edge, for example row 1 for North or column width - 2 for
        /// East.
        /// </summary>
        public bool IsOnBoardEdgeAlmost(Player.BoardSideType edge, int tx, int ty)
        {
            if (edge == Player.BoardSideType.North && ty == 1)
            {
                return true;
            }
            if (edge == Player.BoardSideType.West && tx == 1)
            {
                return true;
            }
            if (edge == Player.BoardSideType.East && tx == Sc.WidthInTiles - 2)
            {
                return true;
            }
            if (edge == Player.BoardSideType.South && ty == Sc.HeightInTiles - 2)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same test as the integer overload, taking a Point.
        /// </summary>
        public bool IsOnBoardEdge(Player.BoardSideType edge, Point p)
        {
            if (edge == Player.BoardSideType.North && p.Y == 0)
            {
                return true;
            }
            if (edge == Player.BoardSideType.West && p.X == 0)
            {
                return true;
            }
            if (edge == Player.BoardSideType.East && p.X == Sc.WidthInTiles - 1)
            {
                return true;
            }
            if (edge == Player.BoardSideType.South && p.Y == Sc.HeightInTiles - 1)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Width comes from row 0's length and height from the array length here.
        /// </summary>
        public bool IsOnAnyEdge(int tx, int ty)
        {
            if (tx == 0)
            {
                return true;
            }
            if (ty == 0)
            {
                return true;
            }
            if (ty == Board.Length - 1)
            {
                return true;
            }
            if (tx == Board[0].Length - 1)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Turns (x, y) into an owned straight road for the player with gamerTag, then recomputes
        /// connectivity around it.
        /// </summary>
        public void AddRoad(string gamerTag, int x, int y)
        {
            Player p = Gm.FindPlayerByGamerTag(gamerTag);
            // The player handles the ground tile before it is replaced.
            p.AboutToReplaceGroundTile(Board[y][x]);
            Board[y][x].GroundModelId = DetourModel.RoadStraightModel.ModelId;
            Board[y][x].Owner = p.PlayerPosition;
            // Connectivity and path cost are refreshed before the road is counted in the player's
            // stats.
            ProcessRoadChange(p, x, y);
            p.Stats.RoadsBuilt++;
        }

        /// <summary>
        /// Places a tunnel owned by the player on (x, y) and refreshes connectivity; a tunnel
        /// already locked keeps its direction.
        /// </summary>
        public void AddTunnel(string gamerTag, int x, int y, float suggestedRotation)
        {
            Player p = Gm.FindPlayerByGamerTag(gamerTag);
            p.AboutToReplaceGroundTile(Board[y][x]);
            PlaceAndRotateTunnelModel(Board[y][x], p, suggestedRotation);
            ProcessRoadChange(p, x, y);
        }

        /// <summary>
        /// Builds a bridge from (x, y) two tiles along rotRads: both ends are cleared to water
        /// first, then the near end gets the bridge model, owner and rotation and the far end gets
        /// the same rotation, owner and far-end flag.
        /// </summary>
        public void AddBridge(string gamerTag, int x, int y, float rotRads)
        {
            Tile t = Board[y][x];
            Player p = Gm.FindPlayerByGamerTag(gamerTag);
            Tile bridgeFar = null;
            // The rotation vector gives the one-tile step; the far end is two steps away. The
            // target must be on the board, since Board is indexed without a check.
            Point pt2 = Tile.GetRotationVector(rotRads);
            bridgeFar = Board[y + pt2.Y * 2][x + pt2.X * 2];
            // Both ends are cleared with every vehicle removed, including bridges and factories
            // already there.
            ClearTileToWater(p, x, y, TileClearVehicleLevel.All);
            ClearTileToWater(p, bridgeFar.BoardX, bridgeFar.BoardY, TileClearVehicleLevel.All);
            // The far end keeps the water ground left by ClearTileToWater and is marked only by
            // IsBridgeFarEndFlag.
            t.GroundModelId = DetourModel.BridgeModel.ModelId;
            t.Owner = p.PlayerPosition;
            t.RotationRads = rotRads;
            bridgeFar.RotationRads = rotRads;
            bridgeFar.Owner = t.Owner;
            bridgeFar.IsBridgeFarEndFlag = true;
            // Each end's neighbourhood is refreshed separately.
            ProcessRoadChange(p, x, y);
            ProcessRoadChange(p, bridgeFar.LocationBoard.X, bridgeFar.LocationBoard.Y);
            p.Stats.BridgesBuilt++;
        }

        /// <summary>
        /// Clears the tile and lays a straight road turned 0 with no owner, as turret-defense maps
        /// need.
        /// </summary>
        public void ClearTileTowerDefenseMode(int x, int y)
        {
            ClearTileToGrass(null, x, y);
            Board[y][x].GroundModelId = DetourModel.RoadStraightModel.ModelId;
            Board[y][x].RotationRads = 0;
        }

        /// <summary>
        /// Clears through ClearTileToWater, then sets grass ground.
        /// </summary>
        public void ClearTileToGrass(Player actingPlayer, int x, int y)
        {
            Tile t = Board[y][x];
            // Bridges, factories, turrets and vehicles are dealt with by the water clear.
            ClearTileToWater(actingPlayer, x, y);
            // also to grass, so adding roads along straight lines doesn't need complete symetry... this also saves pics etc...
            t = Board[y][x];
            t.GroundModelId = DetourModel.GrassModel.ModelId;
        }

        /// <summary>
        /// Clears through ClearTileToWater, then sets rubble ground and flags the neighbours for
        /// checks.
        /// </summary>
        public void ClearTileToRubble(Player actingPlayer, int x, int y)
        {
            Tile t = Board[y][x];
            ClearTileToWater(actingPlayer, x, y);
            t = Board[y][x];
            t.GroundModelId = DetourModel.RubbleModel.ModelId;
            t.FlagCheckForNeighborsNearAndFar();
        }

        /// <summary>
        /// Clears with every vehicle removed.
        /// </summary>
        public void ClearTileToWater(Player actingPlayer, int x, int y)
        {
            ClearTileToWater(actingPlayer, x, y, TileClearVehicleLevel.All);
        }

        /// <summary>
        /// Strips the tile back to bare water with no owner, artifact or rotation lock: a bridge
        /// loses its far end, a factory leaves the slot list, turrets and scanner towers update
        /// their owner's counts, and a tree cut by the local player is credited.
        /// </summary>
        public void ClearTileToWater(Player actingPlayer, int x, int y, TileClearVehicleLevel clearTheseVehicles)
        {
            if (IsOffBoard(x, y))
            {
                return;
            }
            // All IsDamaged flags are set so checks rerun after the change.
            ClearAllCheckFlags();
            Tile t = Board[y][x];
            // Clear bridges entirely
            if (t.IsBridge)
            {
                // Removing one end of a bridge also turns the other end into ownerless grass.
                Tile farEnd = t.OtherEndOfBridge;
                if (farEnd != null)
                {
                    farEnd.GroundModelId = DetourModel.GrassModel.ModelId;
                    farEnd.Artifact = null;
                    farEnd.IsBridgeFarEndFlag = false;
                    farEnd.Owner = Player.PlayerPositionType.None;
                    // Outside survival only the leader box removes vehicles; in survival they are
                    // lifted 30 units instead.
                    if (!Gm.IsSurvival)
                    {
                        if (Gm.IsLeaderBox)
                        {
                            RemoveVehiclesOnTile(farEnd.LocationBoard.X, farEnd.LocationBoard.Y, (int)(clearTheseVehicles));
                        }
                    }
                    else
                    {
                        RaiseVehiclesOnTile(farEnd.LocationBoard.X, farEnd.LocationBoard.Y);
                    }
                    farEnd.NeedsOwnershipAndConnectivityChecked();
                }
            }
            else if (t.IsFactoryGarage)
            {
                // Disconnect factory location
                for (int j = 0; j < 4; j++)
                {
                    // Only slots 0 to 3 are searched.
                    if (Factories[j] == t)
                    {
                        Factories[j] = null;
                    }
                }
            }
            else if (t.IsScannerTower)
            {
                // The scanner tower leaves its owner's list before the turret count is refreshed.
                Player p = t.OwnerPlayer;
                if (p != null)
                {
                    p.ScannerTowers.Remove(t);
                    p.RefreshTurretCount();
                }
            }
            else if (t.IsAnyTurret)
            {
                Player p = t.OwnerPlayer;
                if (p != null)
                {
                    p.RefreshTurretCount();
                }
            }
            else if (t.IsTrees)
            {
                // The tree credit goes only to the local gamer.
                if (actingPlayer != null && actingPlayer == Gm.ALocalGamer)
                {
                    actingPlayer.DestroyedATree();
                }
            }
            // Now clear the tile and set it to "cleared" state...
            t.SuspendStateUpdates();
            // Ground, artifact, lock and owner reset while state updates are suspended.
            t.GroundModelId = DetourModel.WaterModel.ModelId;
            t.Artifact = null;
            t.LockRotation = false;
            t.Owner = Player.PlayerPositionType.None;
            // Vehicles on the tile are handled the same way as for a bridge far end.
            if (!Gm.IsSurvival)
            {
                if (Gm.IsLeaderBox)
                {
                    RemoveVehiclesOnTile(t.LocationBoard.X, t.LocationBoard.Y, (int)(clearTheseVehicles));
                }
            }
            else
            {
                RaiseVehiclesOnTile(t.LocationBoard.X, t.LocationBoard.Y);
            }
            // Ownership and connectivity are flagged for recalculation.
            t.NeedsOwnershipAndConnectivityChecked();
            t.IsBridgeFarEndFlag = false;
            // Resumed only after every field is reset, then neighbours are flagged.
            t.ResumeStateUpdates();
            t.FlagCheckForNeighborsNearAndFar();
        }

        /// <summary>
        /// Flags every tile for EnsureValidRoadConnectivity.
        /// </summary>
        public void MarkAllForConnectivityCheck()
        {
            for (int r = 0; r < HeightInTiles; r++)
            {
                for (int c = 0; c < WidthInTiles; c++)
                {
                    Board[r][c].NeedsConnectivityChecked = true;
                }
            }
        }

        /// <summary>
        /// Raises single-player progress for each human player whose gamer tag won: with script
        /// index 3, completed becomes 3 and unlocked at least 4, then preferences are saved.
        /// TheScript must be set.
        /// </summary>
        public void MarkTutorialDoneForPlayer()
        {
            // We don't want to overflow the # so we set if it is larger
            int scriptidx = TheScript.ScriptIdx;
            for (int i = 0; i < Gm.Players.Count; i++)
            {
                Player p = Gm.Players[i];
                if (!p.IsAI)
                {
                    if (Gm.WinnerGamertag == p.GamerTag)
                    {
                        // Nothing is written when both values are already high enough.
                        if (p.SinglePlayerMaxCompletedNumber < scriptidx || p.SinglePlayerMaxUnlockedNumber < scriptidx + 1)
                        {
                            p.SinglePlayerMaxCompletedNumber = scriptidx;
                            if (p.SinglePlayerMaxUnlockedNumber < scriptidx + 1)
                            {
                                p.SinglePlayerMaxUnlockedNumber = scriptidx + 1;
                            }
                            p.StoreGamerPrefs();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Scans p's trucks for one in the Winner state; on a client game screen it records p's
        /// gamer tag and that truck's id as the host winner. Returns early outside play, for
        /// abandoned players, or once a winner exists.
        /// </summary>
        public void CheckForWinner(Player p)
        {
            if (!Gm.IsPlaying)
            {
                return;
            }
            if (p.isAbandoned)
            {
                return;
            }
            if (Gm.HasWinner)
            {
                return;
            }
            // Only the first winning truck matters; the method returns once one is found.
            foreach (Vehicle v in p.Vehicles)
            {
                if (v is Truck)
                {
                    Truck t = v as Truck;
                    if (t.TheState == Vehicle.VehicleState.Winner)
                    {
                        // The values are written only when the current or previous screen is the
                        // client game wrapper.
                        if (Gm.CurrentScreen is GameWrapperClient || Gm.PreviousScreen is GameWrapperClient)
                        {
                            if (p == null)
                            {
                                Gm.WinnerGamertagHost = "TimeOut";
                                Gm.WinningTruckId = -1;
                            }
                            else
                            {
                                Gm.WinnerGamertagHost = p.GamerTag;
                                Gm.WinningTruckId = t.Id;
                            }
                        }
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Turret-defense building is allowed on road or grass.
        /// </summary>
        public bool IsTurretDefenseBuildable(int x, int y)
        {
            Tile t = Board[y][x];
            return t.IsRoadway || t.IsGrass;
        }

        /// <summary>
        /// Decides whether p may build a new road at (x, y): the tile must be enterable, must not
        /// already be road or any blocked ground or building, obeys the protest wetlands rule, and
        /// must touch p's road, p's factory entrance or a donut-shop entrance.
        /// </summary>
        public bool IsRoadable(Player p, int x, int y)
        {
            Tile t = Board[y][x];
            // Not allowed, cost to enter is a "no go"
            if (t.MovementCost(((p == null) ? Player.PlayerPositionType.None : p.VirtualPosition), false) >= Tile.NOPATH)
            {
                // A movement cost at NOPATH rules the tile out first.
                return false;
            }
            // Can't enter invalid old tiles
            if (t.IsPassableRoadway() || t.IsFactory || t.IsTooNearEnemyFactory(p) || t.IsMountain || t.IsJaggedMountain ||
                t.IsBrokenFactory || t.IsRocky || t.IsCity || t.IsGroundTurret || t.IsScannerTower || t.IsAirTurret ||
                t.IsDonutShop || t.IsBridge || t.IsWater)
            {
                // Existing roads, factories, rough ground, buildings, bridges and water are never
                // roadable.
                return false;
            }
            // During a protest only the charity player may build on wetlands.
            if (t.IsWetlands && CharityTime != 0)
            {
                if (p == null || p.GamerTag != CharityGamerTag)
                    return false;
            }

            // The tile must connect to something p already has.
            return IsRoadAdjacent(p, x, y) || IsPlayersEntrance(p, x, y) || IsPlayersDonutShopEntrance(p, x, y);

        }
        
        /// <summary>
        /// True when a donut shop owned by p faces this tile from a neighbour: the one at x+1
        /// turned ONEEIGHTY, at x-1 turned ZERO, at y+1 turned NINETY or at y-1 turned TWOSEVENTY.
        /// </summary>
        bool IsPlayersDonutShopEntrance(Player p, int x, int y)
        {
            if (IsOnBoard(x + 1, y))
            {
                if (DetourBase.Sc.Board[y][x + 1].IsDonutShop && DetourBase.Sc.Board[y][x + 1].RotationRads == Tile.ONEEIGHTY && DetourBase.Sc.Board[y][x + 1].IsVirtualOwnedBy(p))
                    return true;
            }
            if (IsOnBoard(x - 1, y))
            {
                if (DetourBase.Sc.Board[y][x - 1].IsDonutShop && DetourBase.Sc.Board[y][x - 1].RotationRads == Tile.ZERO && DetourBase.Sc.Board[y][x - 1].IsVirtualOwnedBy(p))
                    return true;
            }
            if (IsOnBoard(x, y + 1))
            {
                if (DetourBase.Sc.Board[y + 1][x].IsDonutShop && DetourBase.Sc.Board[y + 1][x].RotationRads == Tile.NINETY && DetourBase.Sc.Board[y + 1][x].IsVirtualOwnedBy(p))
                    return true;
            }
            if (IsOnBoard(x, y - 1))
            {
                if (DetourBase.Sc.Board[y - 1][x].IsDonutShop && DetourBase.Sc.Board[y - 1][x].RotationRads == Tile.TWOSEVENTY && DetourBase.Sc.Board[y - 1][x].IsVirtualOwnedBy(p))
                    return true;
            }
            return false;

        }

        /// <summary>
        /// True for anything roadable, and also for tiles the player could drive or build on that
        /// are not owned by others or blocked, even when not adjacent to their roads.
        /// </summary>
        public bool IsRoadOrRoadable(Player p, int x, int y)
        {
            if (IsRoadable(p, x, y))
            {
                return true;
            }
            Tile t = Board[y][x];
            // Tiles owned by another side, near an enemy factory, or holding blocked ground or
            // buildings are refused.
            if (t.IsOwnedByOther(((p == null) ? Player.PlayerPositionType.None : p.VirtualPosition)) || t.IsTooNearEnemyFactory(p) || t.IsJaggedMountain || t.IsBrokenFactory || t.IsCity || t.IsDonutShop || t.IsScannerTower || t.IsGroundTurret || t.IsAirTurret || t.IsWater)
            {
                return false;
            }
            if (t.IsWetlands && CharityTime != 0)
            {
                if (p == null || p.GamerTag != CharityGamerTag)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// True when a raw bridge beside (x, y) spans over it.
        /// </summary>
        public bool IsBridged(int x, int y)
        {
            return !(BridgeOverThis(x, y) == null);
        }

        /// <summary>
        /// Returns the raw bridge tile whose span covers (x, y): one at x+1 turned ONEEIGHTY, at
        /// x-1 turned ZERO, at y+1 turned NINETY or at y-1 turned TWOSEVENTY.
        /// </summary>
        public Tile BridgeOverThis(int x, int y)
        {
            if (IsOnBoard(x + 1, y))
            {
                if (Board[y][x + 1].IsBridgeRaw && Board[y][x + 1].RotationRads == Tile.ONEEIGHTY)
                    return Board[y][x + 1];
            }
            if (IsOnBoard(x - 1, y))
            {
                if (Board[y][x - 1].IsBridgeRaw && Board[y][x - 1].RotationRads == Tile.ZERO)
                    return Board[y][x - 1];
            }
            if (IsOnBoard(x, y + 1))
            {
                if (Board[y + 1][x].IsBridgeRaw && Board[y + 1][x].RotationRads == Tile.NINETY)
                    return Board[y + 1][x];
            }
            if (IsOnBoard(x, y - 1))
            {
                if (Board[y - 1][x].IsBridgeRaw && Board[y - 1][x].RotationRads == Tile.TWOSEVENTY)
                    return Board[y - 1][x];
            }
            return null;
        }
        /// <summary>
        /// Only the two horizontal cases of BridgeOverThis.
        /// </summary>
        public bool IsBridgedEW(int x, int y) // xmIsRoad xpIsRoad - horizontal bridge
        {
            if (IsOnBoard(x + 1, y))
            {
                if (Board[y][x + 1].IsBridgeRaw && Board[y][x + 1].RotationRads == Tile.ONEEIGHTY)
                    return true;
            }
            if (IsOnBoard(x - 1, y))
            {
                if (Board[y][x - 1].IsBridgeRaw && Board[y][x - 1].RotationRads == Tile.ZERO)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Only the two vertical cases of BridgeOverThis.
        /// </summary>
        public bool IsBridgedNS(int x, int y) // ymIsRoad ypIsRoad - vertical bridge..
        {
            if (IsOnBoard(x, y + 1))
            {
                if (Board[y + 1][x].IsBridgeRaw && Board[y + 1][x].RotationRads == Tile.NINETY)
                    return true;
            }
            if (IsOnBoard(x, y - 1))
            {
                if (Board[y - 1][x].IsBridgeRaw && Board[y - 1][x].RotationRads == Tile.TWOSEVENTY)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Decides whether p may bridge from (x, y) along rotRads: the near tile is a landing spot,
        /// the middle tile is on the board, not already bridged and bridgeable, the end tiles obey
        /// the board-edge rules, and the far tile two steps away is a landing spot. AI players stop
        /// there; humans also need an owned road leading to either end.
        /// </summary>
        public bool IsBridgeable(Player p, int x, int y, float rotRads)
        {
            if (IsOffBoard(x, y))
            {
                return false;
            }
            Tile near = Board[y][x];
            // The near end must be a valid landing.
            if (!IsBridgeLandingSpot(near, p))
            {
                return false;
            }
            Tile far = null;
            // One-tile step along the bridge's direction.
            int xdir = Tile.GetRotationVector(rotRads).X;
            int ydir = Tile.GetRotationVector(rotRads).Y;
            Player.BoardSideType farSide = PlayerDestinationProcessor.GetRotationFarSide(rotRads);
            Player.BoardSideType nearSide = PlayerDestinationProcessor.GetRotationNearSide(rotRads);
            // The span tile must be on the board, free of another bridge and not marked
            // unbridgeable.
            if (IsOffBoard(x + xdir, y + ydir) || IsBridged(x + xdir, y + ydir) || ((y + ydir < Board.Length) && (x + xdir < Board[y + ydir].Length) && Board[y + ydir][x + xdir].IsUnBridgable))
            {
                return false;
            }
            // The far end must be on the board; the tile past it and the tile before the near end
            // may lie off the board only toward the side p heads for.
            if (IsInvalidBridgeOffEndTile(p, x, y, xdir, ydir, farSide, nearSide))
            {
                return false;
            }
            // The far landing is two steps from the near one.
            far = Board[y + ydir * 2][x + xdir * 2];
            if (!IsBridgeLandingSpot(far, p))
            {
                return false;
            }

            // AI players may use bridges without a connected road at either end
            if (p.IsAI)
            {
                return true;
            }
            // A road from the tile before the near end counts as access, with an empty destination
            // allowed.
            if (IsOwnerRoadConnected(p, (near.LocationBoard.X - xdir), (near.LocationBoard.Y - ydir), near.LocationBoard.X, near.LocationBoard.Y, true))
            {
                return true;
            }
            // A road from the tile past the far end also counts.
            if (IsOwnerRoadConnected(p, (far.LocationBoard.X + xdir), (far.LocationBoard.Y + ydir), far.LocationBoard.X, far.LocationBoard.Y, true))
            {
                return true;
            }
            return false;
        }

        private static bool IsInvalidBridgeOffEndTile(Player p, int x, int y, int xdir, int ydir, Player.BoardSideType farSide, Player.BoardSideType nearSide)
        {
            // A far end off the board is always invalid.
            if (DetourBase.Sc.IsOffBoard(x + xdir * 2, y + ydir * 2))
            {
                return true;
            }
            // Beyond the far end off the board: allowed only when p heads that way.
            if (DetourBase.Sc.IsOffBoard(x + xdir * 3, y + ydir * 3) && p.PlayerTarget != farSide)
            {
                return true; // a bridge can go from a border tile to the second tile, but not off the edge to the edge to avoid edge tunnels
            }
            // Behind the near end off the board: allowed only when p heads to the near side.
            return (DetourBase.Sc.IsOffBoard(x - xdir, y - ydir) && p.PlayerTarget != nearSide);
        }

        /// <summary>
        /// A tile is a landing when it is none of the listed blocked kinds and, for a player, is
        /// cool for their position, is not another side's road, and is not protest wetlands for a
        /// non-charity player.
        /// </summary>
        public bool IsBridgeLandingSpot(Tile t, Player p)
        {
            if (t.IsTooNearEnemyFactory(p) || t.IsTunnel || t.IsMountain || t.IsJaggedMountain || t.IsBrokenFactory || t.IsRocky ||
                t.IsCity || t.IsAddonMine || t.IsAddonGarage || t.IsDonutShop || t.IsScannerTower || t.IsGroundTurret ||
                t.IsAirTurret || t.IsBridge || t.IsWater || ((p != null) && !t.IsCool(p.PlayerPosition)))
            {
                return false;
            }
            if (p != null)
            {
                // Roads are landings only for the player whose virtual position owns them.
                if (t.IsRoadway && t.VirtualOwner != p.VirtualPosition)
                {
                    return false;
                }
                // During a protest only the charity player may land on wetlands.
                if (t.IsWetlands && CharityTime != 0)
                {
                    if (p.GamerTag != CharityGamerTag)
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// True only for the tile one step forward from p's factory, in p's target direction.
        /// </summary>
        public bool IsPlayersEntrance(Player p, int x, int y)
        {
            bool isEntrance = false;
            if (p == null) // AI Player
            {
                return false;
            }
            // Find factory...
            Tile t = p.FactoryTile;
            if (t == null)
            {
                return false;
            }
            // The forward step comes from the player's target processor.
            int dirx = p.PlayerTargetProcessor.ForewardX();
            int diry = p.PlayerTargetProcessor.ForewardY();
            int fx = t.BoardX;
            int fy = t.BoardY;
            // For example, with the factory at (7, 19) and forward (0, -1), only (7, 18) is the
            // entrance.
            if (x == fx + dirx && y == fy + diry)
            {
                isEntrance = true;
            }
            return isEntrance;
        }

        /// <summary>
        /// True when any of the four neighbours is p's road connecting into (x, y), with an empty
        /// destination allowed.
        /// </summary>
        private bool IsRoadAdjacent(Player p, int x, int y)
        {
            bool isAdjacent = false;
            // 4 way
            if (IsOwnerRoadConnected(p, x + 1, y, x, y, true))
            {
                isAdjacent = true;
            }
            else if (IsOwnerRoadConnected(p, x - 1, y, x, y, true))
            {
                isAdjacent = true;
            }
            else if (IsOwnerRoadConnected(p, x, y + 1, x, y, true))
            {
                isAdjacent = true;
            }
            else if (IsOwnerRoadConnected(p, x, y - 1, x, y, true))
            {
                isAdjacent = true;
            }
            return isAdjacent;
        }

        /// <summary>
        /// A tunnel may be dug only through an unowned mountain tile next to p's road.
        /// </summary>
        public bool IsTunnelable(Player p, int x, int y)
        {
            Tile t = Board[y][x];
            if (t.IsOwned)
            {
                return false;
            }
            if (!t.IsMountain)
            {
                return false;
            }
            return IsRoadAdjacent(p, x, y);
        }

        /// <summary>
        /// Marks vehicles on (x, y) below the altitude clip for removal and broadcasts each
        /// destruction, skipping those flagged DontRemoveOnTileChange and, in segment mode, trucks.
        /// </summary>
        internal void RemoveVehiclesOnTile(int x, int y, float altitudeClip)
        {
            for (int i = 0; i < Gm.Players.Count; i++)
            {
                Player p = Gm.Players[i];
                for (int j = 0; j < p.Vehicles.Count; j++)
                {
                    Vehicle v = p.Vehicles[j];
                    if (!v.DontRemoveOnTileChange)
                    {
                        // The clip is compared with LocationBoard.Y; TileClearVehicleLevel
                        // supplies the values.
                        if (v.BoardX == x && v.BoardY == y && v.LocationBoard.Y < altitudeClip)
                        {
                            // Scrolling games keep their trucks when tiles change under them.
                            if (!DetourBase.Sc.IsSegmentMode || !(v is Truck))
                            {
                                v.NeedsRemoval = true;
                                // Each removal is announced to the session with the vehicle id and
                                // owner tag.
                                Communicator.Communicators[(int)VehicleDestroyed.Id].Broadcast(p, v.Id, v.Owner.GamerTag, true);
                            }
                        }
                    }
                }
            }
        }

        /** Keeps the argument on legal board locations */
        public int KeepOnBoardX(int x)
        {
            // Clamps into [0, WidthInTiles - 1]: -3 gives 0, and 20 on a 16-wide board gives 15.
            if (x < 0)
            {
                return 0;
            }
            if (x >= WidthInTiles)
            {
                return WidthInTiles - 1;
            }
            return x;
        }

        /** Keeps the argument on legal board locations */
        public int KeepOnBoardY(int y)
        {
            // Clamps into [0, HeightInTiles - 1].
            if (y < 0)
            {
                return 0;
            }
            if (y >= HeightInTiles)
            {
                return HeightInTiles - 1;
            }
            return y;
        }

        /// <summary>
        /// Clamps both coordinates with KeepOnBoardX and KeepOnBoardY.
        /// </summary>
        public Point KeepOnBoard(Point pt)
        {
            return (new Point(KeepOnBoardX(pt.X), KeepOnBoardY(pt.Y)));
        }

        /// <summary>
        /// Lifts every vehicle on (x, y) by 30 world units; waypoint vehicles also jog their
        /// interpolations up 30.
        /// </summary>
        internal void RaiseVehiclesOnTile(int x, int y)
        {
            for (int i = 0; i < Gm.Players.Count; i++)
            {
                Player p = Gm.Players[i];
                for (int j = 0; j < p.Vehicles.Count; j++)
                {
                    Vehicle v = p.Vehicles[j];
                    if (v.BoardX == x && v.BoardY == y)
                    {
                        // Only the Y coordinate changes.
                        v.LocationWorld = v.LocationWorld + new Vector3(0, 30, 0);
                        if (v is WaypointVehicle)
                        {
                            (v as WaypointVehicle).Interps.JogUp(30);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes vehicles on (x, y) as a hit by hitter, skipping those flagged to stay and, in
        /// segment mode, trucks. Each truck destroyed updates both players' stats.
        /// </summary>
        internal void RemoveVehiclesOnTile(int x, int y, Player hitter)
        {
            for (int i = 0; i < Gm.Players.Count; i++)
            {
                Player p = Gm.Players[i];
                for (int j = 0; j < p.Vehicles.Count; j++)
                {
                    Vehicle v = p.Vehicles[j];
                    if (!v.DontRemoveOnTileChange)
                    {
                        if (v.BoardX == x && v.BoardY == y)
                        {
                            if (!DetourBase.Sc.IsSegmentMode || !(v is Truck))
                            {
                                v.NeedsRemoval = true;
                                // Truck kills count for hitter and against the owner.
                                if (v is Truck)
                                {
                                    hitter.Stats.TrucksDestroyed++;
                                    v.Owner.Stats.TrucksLost++;

                                    // The owner's lifetime loss counter is kept and saved only
                                    // with achievements on, no AI players and a multiplayer game.
                                    if (Achievements.AchievementMgr.Enabled && DetourBase.AMgr.IsNoAIPlayers && DetourBase.AMgr.IsMultiplayer)
                                    {
                                        v.Owner.TotalTrucksLostForever++;
                                        v.Owner.StoreGamerPrefs();
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clears every player's vehicles, with no broadcast or per-vehicle removal.
        /// </summary>
        public void RemoveAllVehicles()
        {
            for (int i = 0; i < Gm.Players.Count; i++)
            {
                Gm.Players[i].Vehicles.Clear();
            }
        }

        /// <summary>
        /// Starts a 15-second wetlands protest for gamerTag: any protest still running is stopped,
        /// the player's colour is taken, and every local human sees a protester on each wetlands
        /// tile they know of, with a random model and a random quarter turn.
        /// </summary>
        public void CharityOn(string gamerTag)
        {
            CharityOff(); // Stop the previous charity system if it was going
            CharityGamerTag = gamerTag;
            // Fixed at 15 seconds.
            CharityTime = 15;
            Player p = Gm.FindPlayerByGamerTag(gamerTag);
            if (p != null)
            {
                CharityColor = p.PositionColorColor;
            }
            else
            {
                CharityColor = Color.White;
            }
            for (int i = 0; i < Gm.Players.Count; i++)
            {
                Player pt = Gm.Players[i];
                // Protesters are made only for local human players, from each one's own tile
                // trackers.
                if (!pt.IsAI && pt.IsLocal)
                {
                    for (int r = 0; r < HeightInTiles; r++)
                    {
                        for (int c = 0; c < WidthInTiles; c++)
                        {
                            // Uses what the player knows of the tile, not the tile's current
                            // ground.
                            if (pt.TileTrackers[r][c].ModelId() == DetourModel.WetlandsModel.ModelId)
                            {
                                // Create a protester
                                PalmEngine.Rendering.Model m = null;
                                // One of four protester models, each with a quarter chance.
                                double dbl = Detour.Rand.NextDouble();
                                if (dbl < 0.25)
                                {
                                    m = DetourModel.ProtestorsModel1;
                                }
                                else if (dbl < 0.5)
                                {
                                    m = DetourModel.ProtestorsModel2;
                                }
                                else if (dbl < 0.75)
                                {
                                    m = DetourModel.ProtestorsModel3;
                                }
                                else
                                {
                                    m = DetourModel.ProtestorsModel4;
                                }
                                float rot = 0.0f;
                                dbl = Detour.Rand.NextDouble();
                                if (dbl < 0.25)
                                {
                                    rot = Tile.ZERO;
                                }
                                else if (dbl < 0.5)
                                {
                                    rot = Tile.NINETY;
                                }
                                else if (dbl < 0.75)
                                {
                                    rot = Tile.ONEEIGHTY;
                                }
                                else
                                {
                                    rot = Tile.TWOSEVENTY;
                                }
                                // Placed at height 450 on the tile.
                                Matrix prot = Tile.CreateWorldMatrix(c, r, rot, 450f, true);
                                global::Detour.Graphics.DetourModel mc = global::Detour.Graphics.DetourModel.GetInstance(pt.scene, m,
                                        ref prot);
                                mc.ClientBaseMatrix = mc.World; // Up down eneds to oscilate, so keep a base to write on
                                mc.ClientData = pt;
                                // The model keeps the player as ClientData so CharityUpdate can
                                // read that player's trackers.
                                CharityModels.Add(mc);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Disposes every protester and empties the list; safe to call with none.
        /// </summary>
        public void CharityOff()
        {
            foreach (global::Detour.Graphics.DetourModel dm in CharityModels)
            {
                dm.Dispose();
            }
            CharityModels.Clear();
        }

        /// <summary>
        /// Bobs each protester with a sine wave of 30 units amplitude, phase shifted by 1.723 per
        /// index, and removes one once its player no longer sees wetlands on its tile.
        /// </summary>
        public void CharityUpdate()
        {
            for (int i = 0; i < CharityModels.Count; i++)
            {
                // Rebuilt from the stored base matrix each frame, so the offset never builds up.
                CharityModels[i].World = CharityModels[i].ClientBaseMatrix * Matrix.CreateTranslation(0, (float)Math.Sin(i * 1.723f + Detour.Gt.TotalGameTime.TotalSeconds * 2.1f) * 30f, 0);
                // Now see if the protest can be released at this point...
                Tile nt = CharityModels[i].NearestTile;
                Player p = CharityModels[i].ClientData as Player;
                if (nt != null)
                {
                    // Stepping i back after RemoveAt keeps the next model from being skipped.
                    if (p.TileTrackers[nt.BoardY][nt.BoardX].ModelId() != DetourModel.WetlandsModel.ModelId)
                    {
                        CharityModels[i].Dispose();
                        CharityModels.RemoveAt(i);
                        i--;
                    }
                }
            }
        }

        /// <summary>
        /// Places an air turret (base plus air turret artifact) for the player and refreshes that
        /// player's turret count.
        /// </summary>
        internal void AddAirTurret(string gamerTag, int x, int y)
        {
            Sc.IsDamagedInEditor = true;
            Player p = Gm.FindPlayerByGamerTag(gamerTag);
            AddGenericBuildingTile(gamerTag, x, y, DetourModel.TurretBaseModel.ModelId, DetourModel.TurretAirModel.ModelId);
            if (p != null)
            {
                p.RefreshTurretCount();
            }
        }

        /// <summary>
        /// Places a ground turret the same way as an air turret.
        /// </summary>
        internal void AddGroundTurret(string gamerTag, int x, int y)
        {
            Sc.IsDamagedInEditor = true;
            Player p = Gm.FindPlayerByGamerTag(gamerTag);
            AddGenericBuildingTile(gamerTag, x, y, DetourModel.TurretBaseModel.ModelId, DetourModel.TurretGroundModel.ModelId);
            if (p != null)
            {
                p.RefreshTurretCount();
            }
        }

        /// <summary>
        /// Clears the tile to water, then places an ownerless-artifact donut shop and counts it in
        /// the player's stats.
        /// </summary>
        internal void AddDonutShop(string gamerTag, int x, int y)
        {
            Player p = Gm.FindPlayerByGamerTag(gamerTag);
            Sc.IsDamagedInEditor = true;
            // Clearing first runs the bridge, factory and vehicle clean-up on that tile.
            Sc.ClearTileToWater(p, x, y);
            // -1 means no artifact.
            AddGenericBuildingTile(gamerTag, x, y, DetourModel.DonutShopModel.ModelId, -1);
            if (p != null)
            {
                p.Stats.DonutShops++;
            }
        }

        /// <summary>
        /// Adds the tile to the player's scanner towers before the model is placed, then places a
        /// base with the scanner tower artifact.
        /// </summary>
        internal void AddScannerTower(string gamerTag, int x, int y)
        {
            Sc.IsDamagedInEditor = true;
            Player p = Gm.FindPlayerByGamerTag(gamerTag);
            if (p != null)
            {
                p.ScannerTowers.Add(Sc.Board[y][x]);
                p.RefreshTurretCount();
            }
            AddGenericBuildingTile(gamerTag, x, y, DetourModel.TurretBaseModel.ModelId, DetourModel.ScannerTowerModel.ModelId);
        }

        /// <summary>
        /// Sets the tile's model and optional artifact, resets EMP cooldown, assigns the owner
        /// (none while editing) and turns it toward the first owned road neighbour in the order +x,
        /// -x, +y, -y, then refreshes connectivity.
        /// </summary>
        private void AddGenericBuildingTile(string gamerTag, int x, int y, int modelId, int artifactId)
        {
            Sc.IsDamagedInEditor = true;
            Player p = Gm.FindPlayerByGamerTag(gamerTag);
            Tile t = Board[y][x];
            t.GroundModelId = modelId;
            t.EmpCooldown = 0;
            // Only positive ids make an artifact, placed 159 units up; otherwise any artifact is
            // removed.
            if (artifactId > 0)
            {
                t.Artifact = new global::Detour.Constructions.Construction(t, artifactId);
                t.Artifact.VertOffset = 159f;
            }
            else
            {
                t.Artifact = null;
            }
            // Buildings placed in the editor have no owner.
            t.Owner = (Gm.IsEditing) ? Player.PlayerPositionType.None : p.PlayerPosition;

            // With no owned road next to it, the rotation is left as it was.
            if (IsOwnerRoadwaySafe(t.BoardX + 1, t.BoardY, t.Owner))
            {
                t.RotationRads = Tile.ROT_PLUSX;
            }
            else if (IsOwnerRoadwaySafe(t.BoardX - 1, t.BoardY, t.Owner))
            {
                t.RotationRads = Tile.ROT_MINUSX;
            }
            else if (IsOwnerRoadwaySafe(t.BoardX, t.BoardY + 1, t.Owner))
            {
                t.RotationRads = Tile.ROT_PLUSY;
            }
            else if (IsOwnerRoadwaySafe(t.BoardX, t.BoardY - 1, t.Owner))
            {
                t.RotationRads = Tile.ROT_MINUSY;
            }
            // The building's neighbours get connectivity rechecked like a road change.
            ProcessRoadChange(p, t.BoardX, t.BoardY);
        }

        /// <summary>
        /// True when any of p's trucks is within radius tiles on both axes, a square: radius 2
        /// covers a 5x5 block.
        /// </summary>
        public bool TruckNearby(int x, int y, int radius, Player p)
        {
            for (int j = 0; j < p.Vehicles.Count; j++)
            {
                Vehicle v = p.Vehicles[j];
                if (v is Truck)
                {
                    // Board coordinates are compared with the truck's board position, so radius is
                    // measured in tiles here.
                    int xDelta = Math.Abs(x - v.BoardX);
                    int yDelta = Math.Abs(y - v.BoardY);
                    // Distance is checked per axis, not diagonally.
                    if (xDelta <= radius && yDelta <= radius)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Lists every player's trucks in the same square as TruckNearby.
        /// </summary>
        public List<Truck> NearbyTrucks(int x, int y, int radius)
        {
            List<Truck> result = new List<Truck>();
            for (int i = 0; i < Gm.Players.Count; i++)
            {
                Player p = Gm.Players[i];
                for (int j = 0; j < p.Vehicles.Count; j++)
                {
                    Vehicle v = p.Vehicles[j];
                    if (v is Truck)
                    {
                        int xDelta = Math.Abs(x - v.BoardX);
                        int yDelta = Math.Abs(y - v.BoardY);
                        if (xDelta <= radius && yDelta <= radius)
                        {
                            result.Add((Truck)v);
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// True when p's focus point is more than distInTiles, in straight-line distance, from each
        /// enemy factory; deltas of 3 and 4 give 5, so distance 5 fails. A player with no factory
        /// always passes.
        /// </summary>
        public bool IsDistanceFromEnemyFactories(Player p, int distInTiles)
        {
            if (p.FactoryTile == null)
            {
                return true;
            }
            for (int i = 0; i < Gm.Players.Count; i++)
            {
                Player pt = Gm.Players[i];
                if (pt.FactoryTile != null)
                {
                    if (pt.OtherTeam(p))
                    {
                        // Measured from the player's focus, not from their own factory.
                        int deltaX = p.FocusCoords.X - pt.FactoryTile.LocationBoard.X;
                        int deltaY = p.FocusCoords.Y - pt.FactoryTile.LocationBoard.Y;

                        // Equal to the distance counts as too near.
                        if (Math.Sqrt((double)(deltaX * deltaX + deltaY * deltaY)) <= distInTiles)
                        {
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// The player's factory, else the first owned road on row height - 4, which in scrolling
        /// setups lies inside the road laid up from the bottom.
        /// </summary>
        public Tile FindVehicleLaunchPoint(Player p)
        {
            if (p.FactoryTile != null)
                return p.FactoryTile;
            for (int i = 0; i < DetourBase.Sc.WidthInTiles; i++)
            {
                // Only that one row is searched.
                Tile t = DetourBase.Sc.Board[DetourBase.Sc.HeightInTiles - 4][i];
                if (t.IsRoadway && t.Owner == p.PlayerPosition)
                {
                    return t;
                }
            }
            return null;
        }

        //
        //----------- SFX interface sfxsource
        public Vector3 SfxSourcePosition(global::Detour.Sfx.SfxItem s)
        {
            // The scenario plays sounds at the origin.
            return Vector3.Zero;
        }
        /// <summary>
        /// Non-positional, so the position above is not used for placement.
        /// </summary>
        public bool SfxSourceIsPositional()
        {
            return false;
        }
        /// <summary>
        /// Nothing is held per sound, so nothing is released.
        /// </summary>
        public void SfxSourceDisposing(global::Detour.Sfx.SfxItem s)
        {
        }

        /// <summary>
        /// Turns every broken factory back into a working factory model.
        /// </summary>
        internal void RevertBrokenFactories()
        {
            for (int r = 0; r < Sc.HeightInTiles; r++)
            {
                for (int c = 0; c < Sc.WidthInTiles; c++)
                {
                    Tile t = Sc.Board[r][c];
                    if (t.IsFactoryBrokenGarage)
                    {
                        t.GroundModelId = DetourModel.FactoryModel.ModelId;
                    }
                }
            }
        }

        /// <summary>
        /// Turns each factory garage that no player owns into a broken factory.
        /// </summary>
        internal void BreakUnownedFactories()
        {
            for (int r = 0; r < Sc.HeightInTiles; r++)
            {
                for (int c = 0; c < Sc.WidthInTiles; c++)
                {
                    Tile t = Sc.Board[r][c];
                    if (t.IsFactoryGarage && t.OwnerPlayer == null)
                    {
                        t.GroundModelId = DetourModel.FactoryBrokenModel.ModelId;
                    }
                }
            }
        }

        /// <summary>
        /// True when any air turret belongs virtually to a side other than p's position.
        /// </summary>
        internal bool EnemyHasAirTurret(Player p)
        {
            for (int r = 0; r < Sc.HeightInTiles; r++)
            {
                for (int c = 0; c < Sc.WidthInTiles; c++)
                {
                    Tile t = Sc.Board[r][c];
                    if (t.IsAirTurret && t.IsOwnedByVirtualOther(p.PlayerPosition))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// True when any ground turret belongs virtually to a side other than p's position.
        /// </summary>
        internal bool HasEnemyGroundTurret(Player p)
        {
            for (int r = 0; r < Sc.HeightInTiles; r++)
            {
                for (int c = 0; c < Sc.WidthInTiles; c++)
                {
                    Tile t = Sc.Board[r][c];
                    if (t.IsGroundTurret && t.IsOwnedByVirtualOther(p.PlayerPosition))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /** Returns true if there is a clear path from one tile to a second tile... Turret target use */
        internal bool HasSight(Tile tile, Point pt)
        {
            // Off-board targets are never seen.
            if (IsOffBoard(pt))
            {
                return false;
            }
            // Neighbouring tiles, diagonals included, always see each other.
            if ((Math.Abs(tile.BoardX - pt.X) <= 1) && (Math.Abs(tile.BoardY - pt.Y) <= 1))
            {
                return true;
            }
            // Only the integer midpoint is checked: from (2, 2) to (6, 3) that is (4, 2), and a
            // jagged mountain there blocks sight.
            int xAvg = (tile.BoardX + pt.X) / 2;
            int yAvg = (tile.BoardY + pt.Y) / 2;
            if (IsOffBoard(xAvg, yAvg))
            {
                return false;
            }
            Tile tAvg = Board[yAvg][xAvg];
            if (tAvg.IsJaggedMountain)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Display name of the current game type; both survival types read "Survival" and unknown
        /// types read "(unknown)".
        /// </summary>
        internal string GameTypeString()
        {
            if (DetourBase.Gm.GameType == Detour.GameTypeType.Conglomerate)
            {
                return "Conglomerate";
            }
            if (DetourBase.Gm.GameType == Detour.GameTypeType.FreeForAll)
            {
                return "Free For All";
            }
            if (DetourBase.Gm.GameType == Detour.GameTypeType.Merge)
            {
                return "Merger";
            }
            if (DetourBase.Gm.GameType == Detour.GameTypeType.SurvivalCompete)
            {
                return "Survival";
            }
            if (DetourBase.Gm.GameType == Detour.GameTypeType.SurvivalEndless)
            {
                return "Survival";
            }

            if (DetourBase.Gm.GameType == Detour.GameTypeType.TurretDefense)
            {
                return "Turret Defense";
            }
            return "(unknown)";
        }
        /// <summary>
        /// Working record for one tile's road shape: filled by CalcRoadTileIdAndRotation and
        /// DetermineAdjacentRoads and then turned into a model and rotation.
        /// </summary>
        public class RoadConnectivitySummary
        {
            /// <summary>
            /// Board column and row of the tile being shaped.
            /// </summary>
            public int tx;
            public int ty;
            /// <summary>
            /// How many of the four sides connect; 0 to 4 per pass.
            /// </summary>
            public int adjacentCount;
            /// <summary>
            /// True when the tile lies on the edge the player heads for, which lets the off-board
            /// side count.
            /// </summary>
            public bool amOnPlayersOppositeBoardEdge;
            /// <summary>
            /// xp, xm, yp and ym mark the +x, -x, +y and -y sides that connect.
            /// </summary>
            public bool xpIsRoad;
            public bool xmIsRoad;
            public bool ypIsRoad;
            public bool ymIsRoad;
            /// <summary>
            /// True when the tile is right in front of the player's factory, which lets the factory
            /// tile count as a neighbour.
            /// </summary>
            public bool isInFrontOfMyFactory;
        }

        /// <summary>
        /// Counts air turrets owned virtually by sides other than p's position.
        /// </summary>
        internal int EnemyAirTurretCount(Player p)
        {
            int count = 0;
            for (int r = 0; r < HeightInTiles; r++)
            {
                for (int c = 0; c < WidthInTiles; c++)
                {
                    Tile t = Board[r][c];
                    if (t.IsAirTurret && t.IsOwnedByVirtualOther(p.PlayerPosition))
                    {
                        count++;
                    }
                }
            }
            return count;
        }

        /// <summary>
        /// Result of CalcRoadTileIdAndRotation: ground model id, rotation in radians, and whether a
        /// roadblock is wanted.
        /// </summary>
        public class ModelIdAndRotation
        {
            public int ModelId;
            public float Rotation;
            /// <summary>
            /// Set only for dead-end roads; PlaceAndRotateRoadModel then adds a roadblock artifact.
            /// </summary>
            public bool NeedsRoadblock;

            public ModelIdAndRotation(int modelId, float rot, bool needsRoadBlock)
            {
                ModelId = modelId;
                Rotation = rot;
                NeedsRoadblock = needsRoadBlock;
            }
        }
    }
}
