#region Using Statements

using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Detour.NetFacade;
using Detour.Screens.Blueprints;
using static Detour.Graphics.DetourModel;
using Detour.Graphics;

#endregion

namespace Detour
{
    /// <summary>
    /// any player or NPC.
    /// </summary>
    public partial class Player : DetourBase, LoadStoreI, global::Detour.Sfx.SfxListener
    {
        #region Menu Stuff

        public static bool NoGamePad = true; //true is default, flipflops on gamepad activity

        public static Dictionary<string, string> GamerTagToGamerFileName = new Dictionary<string, string>();
        public static string GamerPrefsDirectory = "UserPrefs";

        /// <summary>
        /// These are the codes ClearHotKeyBindings removes before the hot keys are rebuilt.
        /// The initial capacity of 50 is only a size hint and does not limit how many codes the
        /// list can hold.
        /// </summary>
        public static List<KeyBinding.BindingCode> AllHotKeyCodes = new List<KeyBinding.BindingCode>(50);
        public static Dictionary<MenuItemId, float> CooldownTable = new Dictionary<MenuItemId, float>();
        public static float KeyboardThumbstickEquiv = 1.0f; //amount of 'thumbstick' to use for keyboard-style (true) or mouse-style (false) speed control.

        public static int PATH_CHECKS_PER_FRAME = 160;
        public static Color[] PlayerPositionColorValues = new Color[] { Color.Red, Color.Blue, Color.Green, Color.Yellow, Color.White, Color.Red, Color.Blue, Color.Green };
        /// <summary>
        /// Order must follow the PlayerColor enum, with the same indexes as PlayerColorNames and
        /// PlayerColorTeamNames.
        /// </summary>
        public static Color[] PlayerColorValues = new Color[] { new Color(255,0,0), new Color(40,99,255), new Color(0,223,30), new Color(255,255,0), new Color(128,0,128), new Color(255,111,252), new Color(255,165,0), new Color(0,255,255), Color.White};
        //should match index from PlayerColor
        public static string[] PlayerColorNames = new string[] { "Red", "Blue", "Green", "Yellow", "Purple", "Pink", "Orange", "Cyan", "None" };
        public static string[] PlayerColorTeamNames = new string[] {
            "Red Light Inc.",
            "Superhighway Patrol",
            "Treehackers Construction Co.",
            "HardHead Workers Union",
            "Off-Ramp Overlords",
            "Women Working",
            "Detourists",
            "W.A.L.K.",
            "None" }; //should match index from PlayerColor
        public static string[] PlayerColorTeamDescriptions = new string[] { 
            "Red Light Inc.", 
            "Superhighway Patrol",
            "Treehackers Construction Co.",
            "HardHead Workers Union",
            "Off-Ramp Overlords",
            "Women Working",
            "Detourists",
            "W.A.L.K.",
            "None" }; //should match index from PlayerColor
        /// <summary>
        /// These are shown by index for team choices. Their order must match whatever list is used
        /// to index them.
        /// </summary>
        public static string[] TeamDescriptions = new string[] { "Red Team", "Blue Team", "Green Team", "None" };
        public static string[] ThemeDescriptions = new string[] {
        "Default",
        "Evil",
        "Medieval",
        "HotRod",
        "Camo",
        "Brick",
        "Toxic",
        "Carnival",
        "DETOUR",
        "Holy",
        "Hippy",
        "Girly",
        "Aquarium",
        "Skeleton"
        };

        /// <summary>
        /// Fills the cooldown value for each action once per process. An id that is not listed here
        /// has no entry in CooldownTable.
        /// </summary>
        static Player()
        {
            CooldownTable[MenuItemId.Bribe] = 20f;
            CooldownTable[MenuItemId.DonateToCharity] = 40f;
            CooldownTable[MenuItemId.BuildDonutShop] = 25f;
            CooldownTable[MenuItemId.BuildGroundTurret] = 30f;
            CooldownTable[MenuItemId.BuildAirTurret] = 30f;
            CooldownTable[MenuItemId.BuildScannerTower] = 30f;
            CooldownTable[MenuItemId.LaunchTruck] = 12f;
            CooldownTable[MenuItemId.FasterSpeed] = 4f;
            CooldownTable[MenuItemId.FasterSpeed2] = 4f;
            CooldownTable[MenuItemId.FasterSpeed3] = 4f;
            CooldownTable[MenuItemId.ShieldTruck] = 30f;
            CooldownTable[MenuItemId.SmallBomb] = 12f;
            CooldownTable[MenuItemId.LargeBomb] = 16f;
            CooldownTable[MenuItemId.EmpBomb] = 19f;
            CooldownTable[MenuItemId.Scan] = 24f;
            CooldownTable[MenuItemId.StreetSweeper] = 15f;
            CooldownTable[MenuItemId.Nails] = 26f;
            CooldownTable[MenuItemId.BuildRoad] = 0.2f;
            CooldownTable[MenuItemId.BuildBridge] = 1f;
            CooldownTable[MenuItemId.BuildTunnel] = 0.5f;
            CooldownTable[MenuItemId.Bulldoze] = 0.5f;
            CooldownTable[MenuItemId.UpgradeTurrets] = 0.5f;
            CooldownTable[MenuItemId.PlaceGoldmine] = 0.5f;
            CooldownTable[MenuItemId.PlaceJaggedMountain] = 0.5f;
            CooldownTable[MenuItemId.PlaceHill] = 0.5f;
            CooldownTable[MenuItemId.PlaceCity] = 0.5f;
            CooldownTable[MenuItemId.PlaceWetlands] = 0.5f;
        }
        #endregion

        #region Win Lose Stuff

        static Texture2D WinLoseTexture = null;
        
        #endregion

        #region Tile Blueprint Helpers

        /// <summary>
        /// These are the actions whose placement preview uses a single tile model. Any other
        /// MenuItemId is not a key here, so look it up with TryGetValue or ContainsKey.
        /// </summary>
        private static Dictionary<MenuItemId, string> MenuItemIdToSimpleTileBlueprintModelId = new Dictionary<MenuItemId,string>();

        /// <summary>
        /// Dictionary.Add throws on a key that already exists, and the catch swallows it. A second
        /// call therefore stops at the first entry and leaves the map as it was. The "-" or empty
        /// prefix becomes part of the stored string exactly as written.
        /// </summary>
        public static void SetupBlueprintDefinitions() {
            try {
                MenuItemIdToSimpleTileBlueprintModelId.Add(MenuItemId.EditorCity, "-" + CityModel.ModelId);
                MenuItemIdToSimpleTileBlueprintModelId.Add(MenuItemId.EditorMine, "" + MineModel.ModelId);
                MenuItemIdToSimpleTileBlueprintModelId.Add(MenuItemId.EditorGarage, "" + GarageModel.ModelId);
                MenuItemIdToSimpleTileBlueprintModelId.Add(MenuItemId.BuildDonutShop, "" + DonutShopModel.ModelId);
                MenuItemIdToSimpleTileBlueprintModelId.Add(MenuItemId.EditorGrass, "-" + GrassModel.ModelId);
                MenuItemIdToSimpleTileBlueprintModelId.Add(MenuItemId.EditorMountain, "-" + MountainModel.ModelId);
                MenuItemIdToSimpleTileBlueprintModelId.Add(MenuItemId.EditorJaggedMountains, "-" + JaggedMountainModel.ModelId);
                MenuItemIdToSimpleTileBlueprintModelId.Add(MenuItemId.EditorWetlands, "-" + WetlandsModel.ModelId);
                MenuItemIdToSimpleTileBlueprintModelId.Add(MenuItemId.EditorTrees, "-" + TreesModel.ModelId);
                MenuItemIdToSimpleTileBlueprintModelId.Add(MenuItemId.EditorRough, "-" + RockyModel.ModelId);
                MenuItemIdToSimpleTileBlueprintModelId.Add(MenuItemId.EditorRubble, "-" + RubbleModel.ModelId);
                MenuItemIdToSimpleTileBlueprintModelId.Add(MenuItemId.EditorFarm, "-" + FarmModel.ModelId);
                MenuItemIdToSimpleTileBlueprintModelId.Add(MenuItemId.EditorSuburbia, "-" + SuburbiaModel.ModelId);
            } catch { }
        }

        #endregion

        #region Properties

        public PlayerThemeType Theme
        {
            get
            {
                return _theme;
            }
            set
            {
                // The field is written only when the theme actually changes.
                if (value != _theme)
                {
                    _theme = value;
                }
            }
        }

        public PlayerColor PositionColor
        {
            get
            {
                return _positionColor;
            }
            set
            {
                _positionColor = value;
                // In a free-for-all game the free-for-all colour follows every assignment. In
                // other game types it keeps its last free-for-all value, starting at Red.
                if (Gm.GameType == Detour.GameTypeType.FreeForAll) {
                    this.PositionColorFreeForAll = value;
                }
            }
        }

        public PlayerColor PositionColorFreeForAll = PlayerColor.Red;

        public Color PositionColorColor
        {
            get
            {
                // PositionColor is used directly as an index. PlayerColorValues has nine entries,
                // with the ninth (White) standing for None, so the enum values must stay within 0
                // to 8.
                return Player.PlayerColorValues[(int)this.PositionColor];
            }
        }

        public bool IsPrimaryColor
        {
            get
            {
                // Red, Blue and Green are the only colours counted as primary. Every other colour,
                // including None, returns false.
                return this.PositionColor == Player.PlayerColor.Red || this.PositionColor == Player.PlayerColor.Blue || this.PositionColor == Player.PlayerColor.Green;
            }
        }

        private Tile _factoryTile;
        public Tile FactoryTile
        {
            get
            {
                return _factoryTile;
            }
            set
            {
                // Ownership moves with the factory. The old tile is released to None before the
                // new tile is stamped with this player's position, so at most one tile is owned
                // through this property. Assigning the same tile again does nothing, and assigning
                // null only releases the old tile.
                if (value != _factoryTile)
                {
                    if (_factoryTile != null)
                    {
                        _factoryTile.Owner = PlayerPositionType.None;
                    }
                    _factoryTile = value;
                    if (value != null)
                    {
                        _factoryTile.Owner = this.PlayerPosition;
                    }

                }
            }
        }
        /// <summary>
        /// Replaces the tile without touching Owner on either the old or the new tile. Ownership
        /// stays exactly as it already was on both.
        /// </summary>
        public Tile FactoryTileRawSet {
            set {
                _factoryTile = value;
            }
        }

        /// <summary>
        /// door anim for replacing the factory. The factory door timing values are given in seconds.
        /// </summary>
        public static float FACTORY_DOOR_UP_TIME = 0.3f;
        public static float FACTORY_DOOR_DOWN_TIME = 0.6f;
        public static float FACTORY_DOOR_HOLD_TIME = 2.5f;
        public static float FACTORY_DOOR_MOVE_DIST = 50f;
        /// <summary>
        /// total time for cannon anim for replacing the factory
        /// </summary>
        public static float FACTORY_DOOR_TOTAL_TIME{
            get{
                // Sum of the three door phases. With the defaults this is 0.3 + 0.6 + 2.5 = 3.4.
                return Player.FACTORY_DOOR_UP_TIME + Player.FACTORY_DOOR_DOWN_TIME + Player.FACTORY_DOOR_HOLD_TIME;
            }
        }
        public static float FactoryCannonUpAngle = 0.5f;
        public static float FactoryCannonSlewRadsPerSec = 12f; // radians per second
        public bool _isPartyLeader = false;
        /// <summary>
        /// can be used to make the host player  more important.. for gamerlist vote sorting.
        /// </summary>
        public bool IsPartyLeader
        {
            get { return _isPartyLeader; }
            set { _isPartyLeader = value; }
        }

        public string GamerTag
        {
            get {
                return _gamerTag;
            }
        }


        public string GamerTagSanitized
        {
            get
            {
                return  _gamerTagSanitized;
            }
        }

        public string _gamerTag
        {
            get
            {
                return __gamerTag;
            }
            set
            {
                __gamerTag = value;
                // The sanitized copy is refreshed on every set, so GamerTagSanitized, VirtualName
                // and ToString always reflect the latest raw tag.
                _gamerTagSanitized = Detour.SanitizeGamerTag(value);
            }
        }

        public override string ToString()
        {
            // Uses the sanitized tag rather than the raw gamer tag.
            return base.ToString() + ": " + _gamerTagSanitized;
        }
        private PlayerIndex _playerControllerIndex;
        public PlayerIndex PlayerControllerIndex
        {
            get
            {
                return _playerControllerIndex;
            }
            set
            {
                _playerControllerIndex = value;
                // Changing the controller index recomputes the gamer tag, keeping the tag
                // consistent with the active controller.
                this.CalcGamerTag(false);
            }
        }

        private IGamer _theGamer;
        public IGamer TheGamer
        {
            get
            {
                return _theGamer;
            }
            set
            {
                _theGamer = value;
                // Changing the gamer recomputes the tag in the same way as a change of controller
                // index.
                this.CalcGamerTag(false);
            }
        }

        private BoardSideType _PlayerTarget;
        /// <summary>
        /// My main position
        /// </summary>
        public PlayerPositionType PlayerPosition
        {
            get
            {
                return _PlayerPosition;
            }
            set
            {
                if (_PlayerPosition != value)
                {
                    _PlayerPosition = value;
                }
            }
        }

        /// <summary>
        /// when single player - same  as player position
        /// when player 1v1 - same as player position
        /// when networked team play (2v2) same as team my team.
        /// if designing a game - player is virtual position for playing the game - use player position for saving game.
        /// </summary>
        public PlayerPositionType VirtualPosition {
            get {

                /// single player or 1v1
                ///now in the song editor we call the player team 1 - also in esp on the sync so need the bool - gm.IsNotTutorialTeamGame
                if (DetourBase.Gm.GameType == Detour.GameTypeType.FreeForAll && DetourBase.Gm.IsNotTutorialTeamGame)
                {
                    return this._PlayerPosition;
                }
                // networked team game - or...
                else
                {
                    // In 2v2 or 3v3 games every member of a team returns the same value here. That
                    // shared value is what lets SameTeam and OtherTeam treat teammates as one
                    // side.
                    return this._PlayerTeam;
                }
            }
        }

        public string VirtualName {
            get {
                if (DetourBase.Gm.IsTeam)
                {
                    // Team positions are 5, 6 and 7 for red, blue and green, so subtracting 5
                    // gives a 0-based team index. For example, a VirtualPosition of 6 gives 1,
                    // which is "Blue Team"; any other value falls through to "Unknown Team?".
                    if ((int)this.VirtualPosition - 5 == 0)
                    {
                        return "Red Team";
                    }
                    else if ((int)VirtualPosition - 5 == 1)
                    {
                        return "Blue Team";
                    }
                    else if ((int)VirtualPosition - 5 == 2)
                    {
                        return "Green Team";
                    }
                    else
                    {
                        return "Unknown Team?";
                    }
                }
                else
                {
                    return this.GamerTagSanitized;
                }
            }
        }

        /// <summary>
        ///  is virtual position the same  as another.
        ///  works for 1st and 3rd person players as well as 2v2 or 3v3 teams.
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool SameTeam(Player other){
            
                // in single player or 1v1 mode..the _PlayerTeam will be 5 = red, 6 = blue, 7 = green (it mirrors the playerposition in this case)
                // in 2v2, 3v3 teams 2 _PlayerTeam will be same for all members of the team  (its different from the PlayerPosition, which is your player added to the team).
                return this.VirtualPosition == other.VirtualPosition;
        }

        /// <summary>
        ///  works for 1st and 3rd person players as well as 2v2 or 3v3 teams
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool OtherTeam(Player other) {
            // in single player or 1v1 mode..the _PlayerTeam will be 5 = red, 6 = blue, 7 = green (it mirrors the playerposition in this case)
            // in 2v2, 3v3 teams.. _PlayerTeam will be same for all members of the team (its different from the PlayerPosition, which is your player).
            return !(this.VirtualPosition == other.VirtualPosition);
        }

        // just used as a global team then the playerposition - now virturalPosition is being used for most checks for non- single player games when dealing with teams.
        //Player virtal position now returns playerTeam when in 2v2, playerposition when not
        public PlayerPositionType PlayerTeam {
            get
            {
                return this._PlayerTeam;
            }
            set
            {
                _PlayerTeam = value;
            }
        }
        

        public string PlayerTeamName {
            get {
                // Any team other than TeamOne or TeamTwo, including None, gets the third team
                // title.
                if (PlayerTeam == PlayerPositionType.TeamOne)
                {
                    return global::Detour.Properties.Resources.team1_title;
                }
                else if (PlayerTeam == PlayerPositionType.TeamTwo)
                {
                    return global::Detour.Properties.Resources.team2_title;
                }
                else
                {
                    return global::Detour.Properties.Resources.team3_title;
                }
            }
        }

        public BoardSideType PlayerTarget
        {
            get
            {
                return _PlayerTarget;
            }
            set
            {
                _PlayerTarget = value;
                // Only the four compass sides map to a processor. Any other BoardSideType stores
                // the side but leaves PlayerTargetProcessor as it was.
                if (_PlayerTarget == BoardSideType.North)
                {
                    this.PlayerTargetProcessor = PlayerDestinationProcessor.NORTH;
                }
                else if (_PlayerTarget == BoardSideType.South)
                {
                    this.PlayerTargetProcessor = PlayerDestinationProcessor.SOUTH;
                }
                else if (_PlayerTarget == BoardSideType.East)
                {
                    this.PlayerTargetProcessor = PlayerDestinationProcessor.EAST;
                }
                else if (_PlayerTarget == BoardSideType.West)
                {
                    this.PlayerTargetProcessor = PlayerDestinationProcessor.WEST;
                }
            }
        }

        /// <summary>
        /// Camera distance range for this player, with QuickViewDistance lying beyond
        /// MaxViewDistance. The tilt limits are converted to radians once, when the class loads.
        /// </summary>
        public static float MinViewDistance = 1150f;
        public static float MaxViewDistance = 2800f;
        public static float QuickViewDistance = 4200f;
        public static float ViewTiltAngleMax = MathHelper.ToRadians(60.0F);
        public static float ViewTiltAngleMin = MathHelper.ToRadians(30.0F);
        private float _viewDistance;
        public float ViewDistance
        {
            get
            {
                return _viewDistance;
            }
            set
            {
                if (_viewDistance != value)
                {
                    _viewDistance = value;
                }
            }
        }





        /// <summary>
        /// view... where it looks
        /// </summary>
        public Vector3 ConePoint;
        public Point ConePointBoard
        {
            get
            {
                Vector3 cp = this.ConePoint;
                // The scroll offset is removed from Z before converting, so the board point tracks
                // the scrolled view rather than raw world space. The stored ConePoint is left
                // unchanged because this works on a copy of the Vector3.
                cp.Z -= Sc.ScrollOffset;
                return DetourBase.WorldToBoard(ref cp);
            }
        }

        #endregion

        #region Async Blueprint Calculations

        Blueprint _theBlueprint;
        public Blueprint TheBlueprint
        {
            get
            {
                return _theBlueprint;
            }
            set
            {
                // The previous blueprint is disposed when it is replaced, including when it is
                // replaced by null. Assigning the instance already held neither disposes nor
                // replaces it, so a live blueprint is never disposed while still assigned.
                if (_theBlueprint != value)
                {
                    if (_theBlueprint != null)
                    {
                        _theBlueprint.Dispose();
                    }
                    _theBlueprint = value;
                }
            }
        }

        #endregion




        /// <summary>
        /// coin related items
        /// </summary>
        ///
        private float _coins;
        public float Coins
        {
            get
            {
                return _coins;
            }
            set
            {
                // What goes out in play after the countdown is spent (the post-game Coins spent).
                if (value < _coins && Gm.IsPlaying && !Gm.IsInStartupCountdown)
                    Stats.CreditsUsed += _coins - value;
                _coins = value;
            }
        }
        /// <summary>
        /// Shared by all players, because the value is static.
        /// </summary>
        public static float CoinsPerSecond = 0.8f;
        #region Con Vars
        public static int MAX_TURRETS = 3;   // how many turrets pooled out by player, for each player separately
        /// <summary>
        /// Three entries, so whatever indexes this must stay within 0 to 2.
        /// </summary>
        public static float[] AIDifficultyTimes = new float[] { 2.0f, 0.9f, 0.3f };
        #endregion
    }
}
