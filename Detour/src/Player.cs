/*
 * Holds a player's per-game state (view and camera, menu lists and buttons, odometers, lifetime
 * counters, AI settings and the shared textures) and manages the player's key binding map. The
 * defaults are built in two steps: SetupDefaultKeyBindingMap empties the map and adds the fixed
 * codes, then SetupDefaultHotKeyBindingMap removes the hot key codes and adds the set for the
 * current game mode. KeyBindingMapToMemento writes every binding as a ten-character record, and
 * KeyBindingsFromMemento reads those records back, grouping them by code and falling back to the
 * full defaults when parsing throws. Every addition goes through KeyBindingMapAdd, which throws on
 * a code that is already present.
 */
using System;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using PalmEngine.Rendering;
using Microsoft.Xna.Framework.GamerServices;
using System.Collections.Generic;
using global::Detour.NetFacade;
using System.Windows.Forms;
using System.Text;
using System.Linq;
using Detour.Screens;
using Microsoft.Xna.Framework.Audio;
using global::Detour.Sfx;
using global::Detour.ScreenComponents;
using global::Detour.AIRules;
using Detour.Screens.Blueprints;
using PalmEngine;
using global::Detour.GamePlay;
using Keys = Microsoft.Xna.Framework.Input.Keys;

namespace Detour
{
    public partial class Player : DetourBase, LoadStoreI, SfxListener
    {
        private const float PowerCurveFactor = 1.0f;
        public double LastPingTime = 0;

        public bool IsGamerPrefsLoaded = false;
        /// <summary>
        /// RefreshTurretCount sets this when a local player's turret count reaches MAX_TURRETS and
        /// clears it when the count drops below, so the limit announcement is made once each time
        /// the limit is reached.
        /// </summary>
        public bool TurretLimitAnnounced = false;

        public PalmEngine.Rendering.Renderer renderer;
        public PalmEngine.Rendering.Scene scene;
        private PlanarTextureTracker GoArrowTracker;

        private float aspectRatio;

        /// <summary>
        /// UpdateCameraPosition writes this camera's View and Position from ViewPoint and
        /// LookAtPoint, so both points must be current before it runs.
        /// </summary>
        public PalmEngine.Rendering.Camera camera;
        public PlayerTileTracker[][] TileTrackers;

        public bool IgnoreMouse = false;

        private ScreenComponent ViewArea;

        /// <summary>
        /// IconUnderMouse hit-tests the children of its visible children as the item icons, and
        /// UpdateViewInput steps its selection with the mouse wheel: a negative delta selects the
        /// next item, a positive one the previous.
        /// </summary>
        public VerticalIconButtonListComponent VerticalCategoryIcons;
        private HorizontalIconButtonListComponent TerrainButtonList;
        private HorizontalIconButtonListComponent RoadsButtonList;
        private HorizontalIconButtonListComponent VehicleButtonList;
        private HorizontalIconButtonListComponent WeaponsButtonListButtonList;
        private HorizontalIconButtonListComponent UpgradeTurretButtonList;
        private HorizontalIconButtonListComponent FactoryButtonList;
        private HorizontalIconButtonListComponent EconomyButtonList;

        /// <summary>
        /// UpdateFocusedFlatTireTruck chooses this each local in-game frame. While it is non-null,
        /// ShouldersFree is false, so the minimap and go-to-announcement keys are ignored.
        /// </summary>
        public Truck FocusedFlatTireTruck = null;
        public float LastNailTwinkleTimer = 0;

        public int TotalTrucksLostForever = 0;
        public int TotalDonationsForever = 0;

        public int TotalTrucksPulledoverForever = 0;
        public int TotalForestDestroyedForever = 0;
        public int GamesWonInARow = 0;
        public int TwoVTwoConglomerateGamesWonInARow = 0;
        public int TwoVTwoMergerGamesWonInARow = 0;
        public float TotalPlaytimeHours = 0;

        public int TotalBombsLazeredForever = 0;
        public int CountOfTrucksThatDroveByDonutShopsWhileFullyUpgraded = 0;
        public int TotalTruckFlatTireWinsThisGame = 0;

        public bool isAbandoned = false;
        private float TimeSinceLastMenuPress;

        #region AI STUFF

        public bool isLeftGame = false;
        /// <summary>
        /// Read through isLostChallenge. While it is true, UpdateInGame returns after view input,
        /// before the tool preview, bulldozing or the main action.
        /// </summary>
        bool _isLostChallenge = false;
        /// <summary>
        /// Setting this flag to true also drops the current blueprint. Setting it back to false
        /// does not restore the blueprint.
        /// </summary>
        public bool isLostChallenge
        {
            get { return _isLostChallenge; }
            set { _isLostChallenge = value; if (value) { TheBlueprint = null; } }
        }

        AIDifficultyFlags _aISkillLevel = AIDifficultyFlags.NoAI;
        /// <summary>
        /// The setter also sets TimeBetweenAIMovesSeconds from AIDifficultyTimes, so a new level
        /// and its move interval take effect together.
        /// </summary>
        public AIDifficultyFlags AISkillLevel
        {
            get { return _aISkillLevel; }
            // The enum value indexes AIDifficultyTimes directly. A flag value outside 0 to 2, or
            // a combination of flags, throws IndexOutOfRangeException.
            set 
            { 
                _aISkillLevel = value; 
                TimeBetweenAIMovesSeconds = AIDifficultyTimes[(int)value]; 
            }
        }

        bool _isAI = false;
        /// <summary>
        /// ActOnMenuItem skips the button cooldown check for an AI player, so an AI action is
        /// refused only for an excluded item or by the action's own checks.
        /// </summary>
        public bool IsAI
        {
            get { return _isAI; }
            set { _isAI = value; }
        }

        public bool AIReroutRoadFlag = false;
        public DestroyTurretRule TheDestroyTurretRule = null;

        public AIRule.GamePhase GamePhase = AIRule.GamePhase.EARLY;
        public AIRule AICoinTargetRule = null;
        public float SecondsSinceTilePathAvoidanceFlip = 0f;
        #endregion

        #region Keyboard Stuff
        Point LeftArrowTitle = new Point();
        Point CenterArrowTitle = new Point();
        Point RightArrowTitle = new Point();
        #endregion
        #region Blueprint & Ratings stuff

        public int SinglePlayerMaxCompletedNumber = 0;
        string lastScenarioName = null; 

        public bool IsEditorOwner = false;  // This tells if this player owns the current editor
        
        public bool AIOnCommandOnly = false;


        public string LastScenarioName
        {
            get { return lastScenarioName; }
            // The name "turrets" is stored as "Crossroads"; every other value is kept as given,
            // including null.
            set 
            {
                if (value == "turrets")
                {
                    lastScenarioName = "Crossroads";
                    return;
                }
                lastScenarioName = value; 
            }
        }

        public MenuItemId OverrideMenuItemLockDisplay = MenuItemId.None;
        #endregion
        #region RUMBLE & Handicaps

        #region Rumble Ojbects
        public float RumbleLeft = 0;
        public float RumbleRight = 0;

        public float RumbleCountdownTimer = 0;
        public float RumbleCountdownTimerOrig = 1f;
        public bool RumbleDecay = false;
        public float ButtonLockoutTimer = 0;
        #endregion

        #endregion
        #region SCOREBOARD STUFF

        /// <summary>
        /// While set, UpdateInGame stops after view input, the same as when there is a winner, so
        /// no tool preview, bulldoze or main action runs under the scoreboard.
        /// </summary>
        public bool ScoreBoardFlag;
        public Player SelectedPlayerScoreLine;

        public int SelectedPlayerIdx = 0;

        public bool ShowWinLosePopup = false;
        public float WinLosePopupTimer = 0;
        public bool ShowPostGameStats = false;
        public OdometerDiplay[] Odos;
        public OdometerDiplay ScenarioTimerOdo = new OdometerDiplay(OdometerDiplay.AllDigits4);


        public OdometerDiplay TurretDefenseRoundOdo = new OdometerDiplay(OdometerDiplay.AllDigits2);
        public OdometerDiplay TurretDefenseWaveOdo = new OdometerDiplay(OdometerDiplay.AllDigits3);
        public OdometerDiplay TurretDefenseEnemiesOdo = new OdometerDiplay(OdometerDiplay.AllDigits3);
        OdometerDiplay _turretDefenseTimerOdo = new OdometerDiplay(OdometerDiplay.AllDigits4);
        public OdometerDiplay TurretDefenseTimerOdo
        {
            get { return _turretDefenseTimerOdo; }
            set { _turretDefenseTimerOdo = value; }
        }
        public OdometerDiplay ItemCostOdo = new OdometerDiplay(OdometerDiplay.AllDigits4);
        public OdometerDiplay MyCoinsOdo = new OdometerDiplay(OdometerDiplay.AllDigits6);

        /// <summary>
        /// A local player's in-game turn lowers this by DeltaT each frame. ShouldersFree stays
        /// false until it is zero or below, and it may end slightly negative.
        /// </summary>
        public float LeftRightShoulderSuspendTimer = 0;


        #endregion

        public int IncrementalBoardUpdateX = 0;
        public int IncrementalBoardUpdateY = 0;

        #region GameMenuItems
        private InGameIconButtonComponent UpgradeTruckButton;
        private InGameIconButtonComponent LaunchTruckButton;
        private InGameIconButtonComponent UpgradeTurretArmorButton;
        private InGameIconButtonComponent UpgradeTurretRangeButton;
        private InGameIconButtonComponent UpgradeTurretRateOfFireButton;
        private InGameIconButtonComponent UpgradeTurretDamageButton;


        #endregion

        public bool IsPlayerControllerIndexValid = false;

        #region WinLoseIcons
        /// <summary>
        /// These textures are static, so one set serves every Player instance.
        /// </summary>
        static Texture2D YouLose1;
        static Texture2D YouLose2;
        static Texture2D YouLose3;
        static Texture2D YouLose4;
        static Texture2D YouLose5;

        static Texture2D YouWin1;
        static Texture2D YouWin2;
        static Texture2D YouWin3;
        static Texture2D YouWin4;
        static Texture2D YouWin5;

        static Texture2D ShieldBarIn;
        static Texture2D ShieldBarOut;
        static Texture2D TruckFlatTireIcon;

        static Texture2D TruckPO1Icon;
        static Texture2D TruckPO2Icon;
        static Texture2D TruckEmpIcon;
        #endregion

        #region Brake constants
        static Texture2D brakeIcon1;
        static Texture2D brakeIcon2;
        static Texture2D brakeIcon3;
        float BrakeSustainSeconds = 0f;

        #endregion

        GamePadState CurrentPadState;
        GamePadState LastPadState;
        public bool ForceIdleUntillAllButtonsReleased = false;
        public bool ForceIdleUntillAllMouseReleased = false;
        #region Truck Button's Things
        public static Texture2D FactorySel;
        
        
        #endregion
        #region Placing things
        public bool TruckBreaksFlag = false;
        public float TruckBreaksDelayCountdown = 0;
        #endregion
        static Texture2D ItemBox;

        static Texture2D UpgradeTurretArmorTexture;
        static Texture2D UpgradeTurretRateOfFireTexture;
        static Texture2D UpgradeTurretRangeTexture;
        static Texture2D UpgradeTurretDamageTexture;

        /// <summary>
        /// IconUnderMouse uses it to convert mouse pixels into the virtual coordinates that
        /// component rectangles are measured in; without the conversion the hit test would miss at
        /// any other resolution.
        /// </summary>
        public ScreenDrawContext DrawContext;
        public bool IsTeamRep = false; //true if this player is primary in a group
        public int PlayerLobbyIndex = 0; // this is the index in the lobby (members list)

        public float ViewDistanceBeforeQuickView = 0;
        /// <summary>
        /// UpdateViewInput moves it along the player's right and forward vectors by MapScrollSpeed
        /// times DeltaT. With MapScrollSpeed 40 and DeltaT 0.05, a held pan key moves it 2 units
        /// per frame, or 4 with the faster-scrolling key. GotoLatestAnnouncement jumps it to the
        /// announcement's place.
        /// </summary>
        public Vector3 LookAtPoint;
        /// <summary>
        /// UpdateCameraPosition uses this as the camera's position.
        /// </summary>
        public Vector3 ViewPoint;

        /// <summary>
        /// While true, UpdateViewInput handles only the minimap key and the wheel and returns
        /// before panning or zooming, so the keys do not fight the automatic move.
        /// </summary>
        public bool AutoMoveToViewPoint = false;
        public Vector3 AutoMoveViewPointTarget;
        public Vector3 AutoMoveViewPointRatePerSecond;
        public float AutoMoveViewDistanceTarget;
        public float AutoMoveViewDistanceRate;
        public float AutoMoveTimeToGo;

        /// <summary>
        /// ActOnMenuItem sets this once the exclusion and cooldown checks pass and before the
        /// action runs, so it records the item even when the action then fails for lack of coins.
        /// </summary>
        public MenuItemId LastClickedOnAction = MenuItemId.None;

        public Matrix View;
        public Matrix Projection;

        public Vector3 MaxLookat = new Vector3(100, 0, 100);
        public Vector3 MinLookat = new Vector3(-100, 0, -100);

        public float FastMoveTimer = 0;

        private float TimeSinceLastAIMove = 0f;
       
        public bool IsProfileValid = false;
        
        public Texture2D GamerIcon = null;

        /// <summary>
        /// The actions compare Coins against the costs it computes before telling the host; a
        /// player short of coins only sees the error flash.
        /// </summary>
        public TileBuildCost BuildCostCalc;


        public float ScriptRotation = 0.0f;

        #region General hints structure
        public float ForceTimer = 0f;
        #endregion

        /// <summary>
        /// MainActionPressed hit-tests the menu icons only when this is true. Otherwise a press
        /// always acts with the selected item at the cone.
        /// </summary>
        public bool LastActionWasMouse = false;

        private LightingShader lightingShader;

        public static Texture2D DirectionArrowTexture;
        public static Texture2D DirectionArrowGlow;
        public static Texture2D TeamMarkerTexture;
        public static Texture2D TeamMarkerGlow;
        public static Texture2D PortraitBackground;

        public static Texture2D SymmteryTwoFlipped;
        public static Texture2D SymmteryTwoMirrored;
        public static Texture2D SymmteryFourMirrored;
        public static Texture2D SymmteryFourTriangle;
        public static Texture2D LeftBumperButtonTexture;
        public static Texture2D RightBumperButtonTexture;

        public bool IsBoxLeader = false;


        #region GENERIC PURPOSE STUFF
        public float ErrorTimer = 0;
        #endregion

        /// <summary>
        /// UpdateViewInput toggles it with the minimap key, but only while ShouldersFree is true.
        /// </summary>
        public bool ShowMinimap = false;    // the minimap context menu
        public float flickerValue = 0f;

        public bool IsFriend = false;

        public float FactoryDoorPosition;
        public float FactoryDoorTimer;

        public bool FactoryIsTargeted = false;
        public Vector3 FactoryTargetWorld;
        public int FactoryMissileUid;

        private string IsFoggyTrap;
        private int _fogOfWarCounter;

        #region Key bindings

        /// <summary>
        /// Dictionary.Add throws ArgumentException when the code is already present. A duplicate
        /// code in a default table, or adding a set that already exists, fails here rather than
        /// replacing the old set.
        /// </summary>
        public void KeyBindingMapAdd(Dictionary<KeyBinding.BindingCode, KeyBindingSet> m, KeyBindingSet k)
        {
            m.Add(k.Code, k);
        }

        /// <summary>
        /// Setting up the defaults replaces the whole map. Many codes share a key or button, such
        /// as Escape, Q, R and the shoulder buttons, so which action a press triggers depends on
        /// the screen that reads it, not on this table. Each code may appear only once, because
        /// KeyBindingMapAdd throws on a repeat.
        /// </summary>
        public void SetupDefaultKeyBindingMap(Dictionary<KeyBinding.BindingCode, KeyBindingSet> m)
        {
            // The map is emptied first, so any binding the player changed is lost and a code
            // absent from this table is gone afterwards.
            m.Clear();
            // MainAction and MenuAction share pad button A. The in-game and editor turns set
            // EventAlreadyTaken when MainAction is pressed, which keeps one press from doing both.
            KeyBindingMapAdd(m, new KeyBindingSet(this, KeyBinding.BindingCode.MainAction, Keys.LeftControl, Keys.RightAlt, true, Buttons.A));
            KeyBindingMapAdd(m, new KeyBindingSet(this, KeyBinding.BindingCode.MenuAction, Keys.Enter, true, Buttons.A));
            KeyBindingMapAdd(m, new KeyBindingSet(this, KeyBinding.BindingCode.MetaMenuPrev, Buttons.DPadLeft, Buttons.LeftThumbstickLeft));
            KeyBindingMapAdd(m, new KeyBindingSet(this, KeyBinding.BindingCode.MetaMenuNext, Buttons.DPadRight, Buttons.LeftThumbstickRight));
            KeyBindingMapAdd(m, new KeyBindingSet(this, KeyBinding.BindingCode.MenuPrev, Buttons.DPadUp, Buttons.LeftThumbstickUp));
            KeyBindingMapAdd(m, new KeyBindingSet(this, KeyBinding.BindingCode.MenuNext, Buttons.DPadDown, Buttons.LeftThumbstickDown));
            KeyBindingMapAdd(m, new KeyBindingSet(this, KeyBinding.BindingCode.ChooseColor, Buttons.LeftShoulder));
            KeyBindingMapAdd(m, new KeyBindingSet(this, KeyBinding.BindingCode.ChooseTheme, Buttons.RightShoulder));
            KeyBindingMapAdd(m, new KeyBindingSet(this, KeyBinding.BindingCode.Start, Keys.Q, Buttons.Start));
            KeyBindingMapAdd(m, new KeyBindingSet(this, KeyBinding.BindingCode.Ready, Keys.F, Buttons.X));
            KeyBindingMapAdd(m, new KeyBindingSet(this, KeyBinding.BindingCode.Escape, Keys.Escape, Buttons.B));
            KeyBindingMapAdd(m, new KeyBindingSet(this, KeyBinding.BindingCode.Reset, Keys.Escape, Buttons.Y));
            KeyBindingMapAdd(m, new KeyBindingSet(this, KeyBinding.BindingCode.Pause, Keys.Escape, Buttons.Start));
            KeyBindingMapAdd(m, new KeyBindingSet(this, KeyBinding.BindingCode.SaveGameMenu, Keys.Escape, Buttons.Start));
            KeyBindingMapAdd(m, new KeyBindingSet(this, KeyBinding.BindingCode.MapOptions, Keys.R, Buttons.Back));
            KeyBindingMapAdd(m, new KeyBindingSet(this, KeyBinding.BindingCode.RotateTile, Keys.Q, Buttons.X));
            KeyBindingMapAdd(m, new KeyBindingSet(this, KeyBinding.BindingCode.RestartGame, Keys.Q, Buttons.X));
            KeyBindingMapAdd(m, new KeyBindingSet(this, KeyBinding.BindingCode.Scoreboard, Keys.R, Buttons.Back));
            KeyBindingMapAdd(m, new KeyBindingSet(this, KeyBinding.BindingCode.PostGameStats, Keys.R, Buttons.Back));
            KeyBindingMapAdd(m, new KeyBindingSet(this, KeyBinding.BindingCode.Brakes, Keys.E, Buttons.RightTrigger));
            KeyBindingMapAdd(m, new KeyBindingSet(this, KeyBinding.BindingCode.ItemMenuUp, Keys.Up, Buttons.DPadUp));
            KeyBindingMapAdd(m, new KeyBindingSet(this, KeyBinding.BindingCode.ItemMenuDown, Keys.Down, Buttons.DPadDown));
            KeyBindingMapAdd(m, new KeyBindingSet(this, KeyBinding.BindingCode.ItemMenuLeft, Keys.Left, Buttons.DPadLeft));
            KeyBindingMapAdd(m, new KeyBindingSet(this, KeyBinding.BindingCode.ItemMenuRight, Keys.Right, Buttons.DPadRight));
            KeyBindingMapAdd(m, new KeyBindingSet(this, KeyBinding.BindingCode.FasterScrolling, Keys.LeftShift, Buttons.LeftTrigger));
            // Bulldoze gets only pad button B here, which Escape also uses. In the in-game and
            // editor turns it is checked before the main action, so a frame with both pressed
            // bulldozes.
            KeyBindingMapAdd(m, new KeyBindingSet(this, KeyBinding.BindingCode.Bulldoze, Buttons.B, true, false));
            // The two chat codes have keys but no pad button; PopChatIf reads them.
            KeyBindingMapAdd(m, new KeyBindingSet(this, KeyBinding.BindingCode.GlobalChat, Keys.T));
            KeyBindingMapAdd(m, new KeyBindingSet(this, KeyBinding.BindingCode.TeamChat, Keys.Y));
            KeyBindingMapAdd(m, new KeyBindingSet(this, KeyBinding.BindingCode.ZoomIn, Keys.OemPlus, Buttons.RightThumbstickUp));
            KeyBindingMapAdd(m, new KeyBindingSet(this, KeyBinding.BindingCode.ZoomOut, Keys.OemMinus, Buttons.RightThumbstickDown));
            // The pan codes share the left thumbstick directions with the menu navigation codes
            // above. UpdateViewInput reads them as held, so a held key or stick pans on every
            // frame.
            KeyBindingMapAdd(m, new KeyBindingSet(this, KeyBinding.BindingCode.PanUp, Keys.W, Buttons.LeftThumbstickUp));
            KeyBindingMapAdd(m, new KeyBindingSet(this, KeyBinding.BindingCode.PanDown, Keys.S, Buttons.LeftThumbstickDown));
            KeyBindingMapAdd(m, new KeyBindingSet(this, KeyBinding.BindingCode.PanLeft, Keys.A, Buttons.LeftThumbstickLeft));
            KeyBindingMapAdd(m, new KeyBindingSet(this, KeyBinding.BindingCode.PanRight, Keys.D, Buttons.LeftThumbstickRight));
            KeyBindingMapAdd(m, new KeyBindingSet(this, KeyBinding.BindingCode.EnterText, Keys.Enter));
            // On the pad the shoulders carry GotoAnnouncement, ViewMinimap, both tyre pumps and
            // other codes. The left pump is on the right shoulder and the right pump on the left,
            // and the in-game turn lets the first two act only while ShouldersFree is true.
            KeyBindingMapAdd(m, new KeyBindingSet(this, KeyBinding.BindingCode.GotoAnnouncement, Keys.Space, Buttons.LeftShoulder));
            KeyBindingMapAdd(m, new KeyBindingSet(this, KeyBinding.BindingCode.ViewMinimap, Keys.Tab, Buttons.RightShoulder));
            KeyBindingMapAdd(m, new KeyBindingSet(this, KeyBinding.BindingCode.LeftTirePump, Keys.Z, Buttons.RightShoulder));
            KeyBindingMapAdd(m, new KeyBindingSet(this, KeyBinding.BindingCode.RightTirePump, Keys.X, Buttons.LeftShoulder));
            KeyBindingMapAdd(m, new KeyBindingSet(this, KeyBinding.BindingCode.TileSettings, Keys.Space, Buttons.LeftShoulder));
            // UpdateInEditor steps the level with SymmetryLevel % 5 + 1. From 4 this gives 5,
            // which drops back to 1 on a 20 by 16 board; from 5 it gives 1.
            KeyBindingMapAdd(m, new KeyBindingSet(this, KeyBinding.BindingCode.SymmetryModes, Keys.LeftAlt, Buttons.LeftStick));
            KeyBindingMapAdd(m, new KeyBindingSet(this, KeyBinding.BindingCode.ItemInfo, Keys.F, Buttons.Y));
            KeyBindingMapAdd(m, new KeyBindingSet(this, KeyBinding.BindingCode.DeleteMapFile, Keys.Delete, Buttons.X));
            KeyBindingMapAdd(m, new KeyBindingSet(this, KeyBinding.BindingCode.PostGameStatsLeft, Keys.A, Buttons.LeftShoulder));
            KeyBindingMapAdd(m, new KeyBindingSet(this, KeyBinding.BindingCode.PostGameStatsRight, Keys.D, Buttons.RightShoulder));
            // The hot keys are added last, after Clear, so on this path the clear step finds
            // nothing to remove.
            SetupDefaultHotKeyBindingMap(m);
        }

        /// <summary>
        /// This rebuilds only the hot key codes and leaves every other binding in the map
        /// untouched. The turret defense mode and the normal mode get different sets of codes on
        /// the number row and the F keys.
        /// </summary>
        public void SetupDefaultHotKeyBindingMap(Dictionary<KeyBinding.BindingCode, KeyBindingSet> m)
        {
            // Any exception, including a duplicate code, ends the rebuild silently. Codes added
            // before the throw stay in the map and the rest are missing.
            try
            {
                // Clearing first avoids the duplicate-key throw from Dictionary.Add when this runs
                // again on a map that already holds hot keys.
                ClearHotKeyBindings(m);
                // The mode is read when this runs, so the number row keeps the previous mode's
                // codes until the hot keys are rebuilt.
                if (DetourBase.Gm.IsTurretDefense)
                {
                    // Turret defense uses only the ten number-row keys and leaves the F keys
                    // unbound.
                    KeyBindingMapAdd(m, new KeyBindingSet(this, KeyBinding.BindingCode.UpgradeTurretArmor, Keys.D1));
                    KeyBindingMapAdd(m, new KeyBindingSet(this, KeyBinding.BindingCode.UpgradeTurretDamage, Keys.D2));
                    KeyBindingMapAdd(m, new KeyBindingSet(this, KeyBinding.BindingCode.UpgradeTurretRange, Keys.D3));
                    KeyBindingMapAdd(m, new KeyBindingSet(this, KeyBinding.BindingCode.UpgradeTurretRateOfFire, Keys.D4));
                    KeyBindingMapAdd(m, new KeyBindingSet(this, KeyBinding.BindingCode.PlaceWetlands, Keys.D5));
                    KeyBindingMapAdd(m, new KeyBindingSet(this, KeyBinding.BindingCode.PlaceRough, Keys.D6));
                    KeyBindingMapAdd(m, new KeyBindingSet(this, KeyBinding.BindingCode.BuildGroundTurret, Keys.D7));
                    KeyBindingMapAdd(m, new KeyBindingSet(this, KeyBinding.BindingCode.BuildAirTurret, Keys.D8));
                    KeyBindingMapAdd(m, new KeyBindingSet(this, KeyBinding.BindingCode.BuildScannerTower, Keys.D9));
                    KeyBindingMapAdd(m, new KeyBindingSet(this, KeyBinding.BindingCode.PlaceGoldmine, Keys.D0));
                }
                else
                {
                    // Normal play binds eighteen codes, D1 to D0 and then F1 to F8. The turret
                    // upgrade codes get no hot key in this mode, and in turret defense the road,
                    // truck and bomb codes get none.
                    KeyBindingMapAdd(m, new KeyBindingSet(this, KeyBinding.BindingCode.BuildRoad, Keys.D1));
                    KeyBindingMapAdd(m, new KeyBindingSet(this, KeyBinding.BindingCode.BuildBridge, Keys.D2));
                    KeyBindingMapAdd(m, new KeyBindingSet(this, KeyBinding.BindingCode.BuildTunnel, Keys.D3));
                    KeyBindingMapAdd(m, new KeyBindingSet(this, KeyBinding.BindingCode.LaunchTruck, Keys.D4));
                    KeyBindingMapAdd(m, new KeyBindingSet(this, KeyBinding.BindingCode.FasterSpeed, Keys.D5));
                    KeyBindingMapAdd(m, new KeyBindingSet(this, KeyBinding.BindingCode.StreetSweeper, Keys.D6));
                    KeyBindingMapAdd(m, new KeyBindingSet(this, KeyBinding.BindingCode.BuildDonutShop, Keys.D7));
                    KeyBindingMapAdd(m, new KeyBindingSet(this, KeyBinding.BindingCode.ShieldTruck, Keys.D8));
                    KeyBindingMapAdd(m, new KeyBindingSet(this, KeyBinding.BindingCode.SmallBomb, Keys.D9));
                    KeyBindingMapAdd(m, new KeyBindingSet(this, KeyBinding.BindingCode.LargeBomb, Keys.D0));
                    KeyBindingMapAdd(m, new KeyBindingSet(this, KeyBinding.BindingCode.EmpBomb, Keys.F1));
                    KeyBindingMapAdd(m, new KeyBindingSet(this, KeyBinding.BindingCode.Scan, Keys.F2));
                    KeyBindingMapAdd(m, new KeyBindingSet(this, KeyBinding.BindingCode.Nails, Keys.F3));
                    KeyBindingMapAdd(m, new KeyBindingSet(this, KeyBinding.BindingCode.Bribe, Keys.F4));
                    KeyBindingMapAdd(m, new KeyBindingSet(this, KeyBinding.BindingCode.DonateToCharity, Keys.F5));
                    // The same turret and tower codes sit on F6 to F8 here but on D7 to D9 in
                    // turret defense.
                    KeyBindingMapAdd(m, new KeyBindingSet(this, KeyBinding.BindingCode.BuildGroundTurret, Keys.F6));
                    KeyBindingMapAdd(m, new KeyBindingSet(this, KeyBinding.BindingCode.BuildAirTurret, Keys.F7));
                    KeyBindingMapAdd(m, new KeyBindingSet(this, KeyBinding.BindingCode.BuildScannerTower, Keys.F8));
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// This removes exactly the codes listed in AllHotKeyCodes. A missing code is skipped, so
        /// it is harmless on an empty map.
        /// </summary>
        private static void ClearHotKeyBindings(Dictionary<KeyBinding.BindingCode, KeyBindingSet> m)
        {
            // Every code the method above adds must be in AllHotKeyCodes. A code missing from the
            // list is not removed, and the next rebuild throws on it, leaving the remaining hot
            // keys unbound.
            foreach (KeyBinding.BindingCode code in AllHotKeyCodes)
            {
                if (m.ContainsKey(code))
                {
                    m.Remove(code);
                }
            }
        }

        /// <summary>
        /// Rebuilds KeyBindingMap from a string written by KeyBindingMapToMemento. A successful
        /// parse adds no default hot keys, so those codes come only from the string. An empty
        /// string throws nothing and leaves the map empty rather than restoring the defaults.
        /// </summary>
        public void KeyBindingsFromMemento(string s)
        {
            // The map is emptied before parsing, so no binding from before the load survives, even
            // if the parse fails partway.
            KeyBindingMap.Clear();
            try
            {
                // Each stored binding takes exactly ten characters, so the memento is read in
                // ten-character slices. A string of 25 characters reads slices at 0 and 10, then
                // Substring(20, 10) throws and control goes to the catch. A null string throws on
                // its Length and is handled the same way.
                for (int pos = 0; pos < s.Length; pos += 10)
                {
                    // A new binding is made for each record, so records never share a binding
                    // object.
                    KeyBinding binding = new KeyBinding(this);
                    // Any exception thrown while reading the slice also ends the load in the catch
                    // below.
                    binding.FromMemento(s.Substring(pos, 10));
                    KeyBindingSet bindingSet;
                    // Several ten-character records may share one code. They are merged into a
                    // single set, so one action can keep more than one key or button.
                    if (KeyBindingMap.ContainsKey(binding.Code))
                    {
                        bindingSet = KeyBindingMap[binding.Code];
                    }
                    else
                    {
                        bindingSet = new KeyBindingSet(this, binding.Code);
                        // The ContainsKey check above guarantees the code is new here, so this add
                        // cannot throw on a duplicate.
                        KeyBindingMapAdd(KeyBindingMap, bindingSet);
                    }
                    bindingSet.Add(binding);
                }
            }
            catch
            {
                // On a parse failure whatever was loaded before the throw is discarded and the
                // full default map is restored, including the hot keys.
                SetupDefaultKeyBindingMap(KeyBindingMap);
            }
        }

        /// <summary>
        /// This writes every binding of every code in dictionary order. The result is meant to be
        /// read back by KeyBindingsFromMemento, which requires every record ToMemento writes to be
        /// exactly ten characters long.
        /// </summary>
        public string KeyBindingMapToMemento()
        {
            StringBuilder sb = new StringBuilder();
            foreach (KeyBinding.BindingCode code in KeyBindingMap.Keys)
            {
                // Each binding of a set becomes its own record carrying its code, which is how the
                // reader groups them back into one set. A code with two bindings writes 20
                // characters.
                foreach (KeyBinding binding in KeyBindingMap[code])
                {
                    binding.ToMemento(sb);
                }
            }
            // An empty map gives an empty string, which KeyBindingsFromMemento reads back as an
            // empty map rather than as the defaults.
            return sb.ToString();
        }

        #endregion
    }

}
