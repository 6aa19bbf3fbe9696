/*
 * Runs the whole game as one XNA Game subclass whose single instance is published through the
 * static Gm, so other code reaches the players, screens, scenario, input snapshots, audio and
 * network session through it. The constructor loads or writes the config, and Initialize, which
 * runs LoadContent through base.Initialize, builds graphics, fonts, sounds and models before
 * entering the splash screen. Each Update samples input in UpdateBegin, repairs the board, runs
 * players, network traffic and screens, dispatches one GUI event, then copies current input into
 * last input in UpdateEnd. Draw layers screens, announcements and overlays inside sprite batches
 * opened and closed through BeginDrawDefault and EndDrawDefault.
 */
#region Using Statements
using System.Text;

using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Microsoft.Win32;
using PalmEngine.Rendering;
using PalmEngine.Particles;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.GamerServices;
using Detour.Screens;
using Detour.ScreenComponents;
using Detour.Graphics;
using Detour.AIRules;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Diagnostics;
using Detour.NetFacade;
#endregion

namespace Detour
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class Detour : Microsoft.Xna.Framework.Game
    {
        /// <summary>
        /// The running game instance, assigned first thing in the constructor. Static helpers such
        /// as Sc, IsFriend, SanitizeGamerTag and the box-local settings loaders read it, so none of
        /// them may be used before a Detour has been constructed.
        /// </summary>
        public static Detour Gm;
        /// <summary>
        /// Alias of the instance's ScreenDrawer, set in the constructor so static code such as
        /// DrawStringInCurrentBatchWithBlackBar can draw textures without going through Gm.
        /// </summary>
        public static ScreenDrawAdaptor Sd;
        #region timers
        /// <summary>
        /// Real-time second at which Update next sends a Ping to the host; each time it fires it is
        /// moved 5 seconds past the current real time, so pings keep a steady cadence independent
        /// of freezes.
        /// </summary>
        double NextPingTime;
        #endregion timers
        #region flags
        public static Color DetourOrange = new Color(238, 105, 24);
        public static bool ShowFPS = false;
        /// <summary>
        /// Frames counted since FPSTimer last rolled over; UpdateFPS copies it into FPSLastCount
        /// about once per second for the ShowFPS overlay.
        /// </summary>
        public static int FPSCounter = 0;
        public static int FPSLastCount = 0;
        public static float FPSTimer = 0f;
        /// <summary>
        /// Incremented by every BeginDrawDefault, so BatchLastCount shows how many sprite batches
        /// were begun during the last FPS window of roughly one second.
        /// </summary>
        public static int BatchCounter = 0;
        public static int BatchLastCount = 0;
        /// <summary>
        /// IsActive as recorded at the end of the previous Update; JustWentActive compares the
        /// current IsActive against it to detect the window regaining focus.
        /// </summary>
        public static bool WasActiveLastFrame = false;
        public static float FlashMultiplier = 5f;
        /// <summary>
        /// Seconds of unfrozen play since GameStarted reset it; Update adds DeltaT to it only while
        /// IsPlaying is true.
        /// </summary>
        public static float TotalSecondsSinceGameStart = 0f;
        /// <summary>
        /// Set at the end of LoadContent; until then Update only updates the current screen and
        /// audio. It is volatile, so a read from another thread sees the write without caching.
        /// </summary>
        public static volatile bool finishedLoading = false;
        public bool MenuMusicIsInGameMusic = false;
        public bool IsLoopback = false;
        int XBase;
        int YBase;
        #endregion flags

        #region major elements
        public static Random Rand = new Random();
        /// <summary>
        /// Last message set by LogMessage; Draw clears it once ErrorMessageTTL, which Update counts
        /// down with DeltaT, has reached zero.
        /// </summary>
        public static string ErrorMessage = null;
        public float ErrorMessageTTL;
        /// <summary>
        /// Multisample type values, stored as ints, that the adapter reported as supported during
        /// the first device preparation; filled by Graphics_PreparingDeviceSettings.
        /// </summary>
        public static List<int> AntiAliasingList = new List<int>();
        public static bool IsPC = true;
        public static bool IsXBox = false;
        public static bool UseKeyboard = true;
        public static bool UseMouse = true;
        public static bool UseController = false;
        public static bool FullScreenFlag = false;
        public static bool ForcePlayerOne = false;
        public static bool DrawingScene = false;
        public static bool DrawGrass = true;
        public static bool NoMusic = false;
        public static bool NoSfx = false;
        public static bool EightyPercentFlag = false;
        public static bool ShowComponentOutlines = false;
        public static bool DoLogging = true;
        public static bool MelterixStaffMode = false;
        public static bool PhotoMode = false;
        public static bool AllSinglePlayer = false;
        public static bool AutoPlayFlag = false;
        public static bool AntiAliasingFlag = false;
        /// <summary>
        /// Latest GameTime passed to Update; its TotalRealTime drives the ping schedule and the
        /// disconnect timeouts, and GameStarted copies it into GameStartTime.
        /// </summary>
        public static GameTime Gt = new GameTime();
        public static GameTime GameStartTime;
        /// <summary>
        /// Seconds elapsed in the last unfrozen frame. It is not updated while FreezeFlag is set,
        /// so code that still reads it during a freeze, such as Shader.Update, sees the last
        /// unfrozen frame's value rather than zero.
        /// </summary>
        public static float DeltaT;
        public static float TurretRadiusRotation = 0f;
        public bool FreezeFlag = false;
        public static bool TestPolice = false;
        /// <summary>
        /// Holds -1 until the first game; GameStarted resets it to 0.
        /// </summary>
        public int WinningTruckId = -1;
        public bool IsLobbyHost;
        public bool ViewLockFlag = false;
        /// <summary>
        /// Seconds remaining after a win before the post-game sub-state; UpdateWonTimer counts it
        /// down and acts only while it is positive.
        /// </summary>
        public float WonTimer = 0f;
        public float TimeSinceLastWinTransmit = 0f;
        public int WinTransmitCount = 0;
        string _winnerGamertag = null;
        public string WinnerGamertag { get { return _winnerGamertag; } set { _winnerGamertag = value; } }
        public string WinnerGamertagHost;
        public List<AnnouncementItem> Announcements = new List<AnnouncementItem>();
        public List<AnnouncementItem> DriftingText = new List<AnnouncementItem>();
        /// <summary>
        /// Minimum seconds between repeats of an announcement, keyed by resource id; Announce
        /// consults it, and the constructor registers too_close_to_factory with 5 seconds.
        /// </summary>
        public Dictionary<string, float> AnnouncementRepeatTimeLimits = new Dictionary<string, float>();
        /// <summary>
        /// Remaining cooldown for each resource id currently blocked from repeating; Update counts
        /// entries down with FreezeDeltaT and removes them once they reach zero, which re-enables
        /// that announcement.
        /// </summary>
        public Dictionary<string, float> AnnouncementRepeatTimeLimitTimer = new Dictionary<string, float>();
        public NetFacade.IGuide TheGuide;

        #region Screenshot
        public bool ScreenshotFlag = false;
        public bool ScreenshotConeFlag = false;
        #endregion

        #region Credits
        public bool FreezeCredits;
        #endregion

        #region Logos
        public bool HidePlayerFocus;
        #endregion
        
        /// <summary>
        /// Reset at the start of each drifting-text pass in DrawAnnouncements, so only the first
        /// drifting item drawn gets a background bar.
        /// </summary>
        public bool DriftingTextFirstItemDrew = false;

        /// <summary>
        /// Guards Graphics_PreparingDeviceSettings so the anti-aliasing capabilities are queried
        /// only for the first device preparation, not on every reset.
        /// </summary>
        bool deviceHitOnce = false;
        #endregion major elements

        #region StoragePath
        /// <summary>
        /// Root for box-local settings files; it resolves under My Games, whereas the constructor
        /// reads config.ini from a SavedGames folder under the same Personal directory.
        /// </summary>
        public string StoragePath { get { return SteamStorageDir; } }
        public static Scenario Sc { get { return Detour.Gm.TheScenario; } }
        /// <summary>
        /// Evaluated once when the instance is created: the user's Personal folder, then My Games,
        /// then DETOUR.
        /// </summary>
        public string SteamStorageDir = System.IO.Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.Personal), "My Games", "DETOUR");
        #endregion StoragePath

        /// <summary>
        /// Reads the client game wrapper's sub-state, so the wrapper singleton must exist before
        /// this is queried.
        /// </summary>
        public static bool IsPostGame
        {
            get { return Screens.GameWrapperClient.Singelton.SubState == Screens.GameWrapper.GamesSubStateType.PostGame; }
        }

        #region Freeze
        /// <summary>
        /// Elapsed seconds of the last frame, refreshed even while frozen; announcement cooldowns
        /// and fades use it so they keep aging during a freeze.
        /// </summary>
        public static float FreezeDeltaT;
        /// <summary>
        /// While frozen, Update stops refreshing DeltaT, the FPS counter and timers, and skips
        /// player, screen, network-event and input updates plus base.Update; the session update,
        /// board repair, Sc.Update, shaders and particles still run every frame.
        /// </summary>
        public void Freeze()
        {
            FreezeFlag = true;
        }
        public void Thaw()
        {
            FreezeFlag = false;
        }
        #endregion Freeze
        #region WonTimeer
        /// <summary>
        /// Counts WonTimer down by DeltaT only while it is positive. On the frame it reaches zero
        /// it is clamped to zero, the client wrapper switches to PostGame, and each local human has
        /// held buttons cleared and a one-second button lockout set. Example: 0.02 with DeltaT
        /// 0.016 leaves 0.004, and the next frame goes below zero and triggers the switch.
        /// </summary>
        public void UpdateWonTimer()
        {
            if (WonTimer > 0f)
            {
                WonTimer -= Detour.DeltaT;
                if (WonTimer <= 0f)
                {
                    WonTimer = 0f;
                    Screens.GameWrapperClient.Singelton.SubState = Screens.GameWrapper.GamesSubStateType.PostGame;
                    for (int i = 0; i < Detour.Gm.Players.Count; i++)
                    {
                        Player p = Detour.Gm.Players[i];
                        if (p.IsLocal && !p.IsAI)
                        {
                            p.ClearButtonHolds();
                            p.ButtonLockoutTimer = 1f;
                        }
                    }
                }
            }
        }
        #endregion WonTimer

        #region Graphics
        public bool SuperSimpleGraphics { get{ return _superSimpleGraphics;}
            set { _superSimpleGraphics = value;}
        }
        bool _superSimpleGraphics = false;
        /// <summary>
        /// Viewport saved by PushViewport just before it installs a new one; restoring it is up to
        /// the caller.
        /// </summary>
        public Viewport LastViewport;
        /// <summary>
        /// Position-plus-colour vertex layout set on the device by FillRect, DrawRect,
        /// DrawRoundRect and DrawLine before they draw.
        /// </summary>
        private VertexDeclaration positionColorVertexDeclaration;
        /// <summary>
        /// BasicEffect with vertex colours on and its matrices left at their defaults here, which
        /// is why the helpers below supply vertices already mapped to clip space through
        /// ScreenToVertexX and ScreenToVertexY.
        /// </summary>
        public BasicEffect defaultEffect;
        #endregion Graphics

        #region Fonts
        public static Texture2D TurretRadius;
        public static Texture2D TurretRadiusBack;
        public static Texture2D LargeBombRadius;
        public static Texture2D LargeBombBlast;
        public static Texture2D ButtonBarMiddle;
        public static Texture2D PostGameLobbyBackground;
        public static Texture2D MouseCursor;

        /// <summary>
        /// SmallFont and Font12 through Font24Bold are loaded in LoadContent, each with '?' as its
        /// default character.
        /// </summary>
        public SpriteFont SmallFont;
        public SpriteFont Font18;
        public SpriteFont Font12;
        public SpriteFont Font15;
        public SpriteFont Font22;
        public SpriteFont Font22Bold;
        public SpriteFont Font24;
        public SpriteFont Font24Bold;
        #endregion Fonts

        #region Screens
        /// <summary>
        /// Screen that receives Update, Draw and GUI events every frame; screens change through
        /// ScreenBase.SwitchTo rather than by assigning this directly.
        /// </summary>
        public ScreenBase CurrentScreen;
        /// <summary>
        /// A screen that may still be fading out; Update keeps updating it until its state is
        /// Hidden, and Draw clears it when it equals CurrentScreen.
        /// </summary>
        public ScreenBase PreviousScreen;
        #endregion Screens

        #region GameTypeParam
        public enum SkillLevel { Beginner, Intermediate, Advanced };
        public SkillLevel GameSkillLevel = SkillLevel.Beginner;

        public enum SessionProperty { SkillLevel, ScoreToWin, Map, GameType };

        public enum GameTypeType { FreeForAll, Conglomerate, Merge, SurvivalCompete, SurvivalEndless, TurretDefense };
        /// <summary>
        /// Assigning the same type does nothing. Otherwise a survival board is torn down while
        /// _gameType still holds the old survival value, the new type is stored, every player's
        /// position, team and colour is reassigned with no AI suggestions, and the board and border
        /// are rebuilt: scrolling board with deathzone border for survival, tower-defense board for
        /// turret defense, plain border otherwise. Writing the public field _gameType directly
        /// bypasses all of this.
        /// </summary>
        public GameTypeType _gameType = GameTypeType.FreeForAll; public GameTypeType GameType { get { return _gameType; } set {
                if (_gameType != value)
                {
                    if (_gameType == GameTypeType.SurvivalCompete || _gameType == GameTypeType.SurvivalEndless)
                    {
                        Sc.UnSetupForScrollingBoard();
                    }
                    _gameType = value;
                    this.AssureAllPlayerTeamsPositionsColors(new List<Player>());
                    // IsSurvival now reads the new type, because _gameType was assigned just
                    // above.
                    if (IsSurvival)
                    {
                        Sc.SetupForScrollingBoard();
                        Border.Instance.Generate(Sc.WidthInTiles, Sc.HeightInTiles, this.Content, "Effects/deathzone", "Effects/arrows");
                    }
                    else if (IsTurretDefense)
                    {
                        Sc.SetupForTowerDefenseBoard();
                        Border.Instance.Generate(Sc.WidthInTiles, Sc.HeightInTiles, this.Content, "Effects/cautionstripes", "Effects/cautionstripes");
                    }
                    else
                    {
                        Border.Instance.Generate(Sc.WidthInTiles, Sc.HeightInTiles, this.Content, "Effects/cautionstripes", "Effects/checker");
                    }
                }
            } }
        public bool IsSurvival { get { return GameType == GameTypeType.SurvivalCompete || GameType == GameTypeType.SurvivalEndless; } }
        /// <summary>
        /// Any loaded scenario script makes the game count as a tutorial; IsPlaying also treats a
        /// loaded script as a running game.
        /// </summary>
        public bool IsTutorial { get { return Sc.TheScript != null; } }
        public bool IsTutorialTeamGame { get { return false; } }
        public bool IsNotTutorialTeamGame { get { return (true); } }
        public bool IsTurretDefense { get { return GameType == GameTypeType.TurretDefense; } }
        public bool IsTeam { get { return GameType == GameTypeType.Conglomerate || GameType == GameTypeType.Merge; } }
        public bool IsConglomerate { get { return GameType == GameTypeType.Conglomerate; } }
        public bool IsMerge { get { return GameType == GameTypeType.Merge; } }
        public bool IsMerger { get { return GameType == GameTypeType.Merge; } }
        public bool IsFreeForAll { get { return GameType == GameTypeType.FreeForAll; } }
        /// <summary>
        /// True only with at least two humans still in the game and no AI at all. HumanCount skips
        /// players who left, but AICount counts every AI, so two humans and one AI give false.
        /// </summary>
        public bool IsMultiplayer { get { return (HumanCount > 1 && AICount == 0); } }

        public int AICount { get { int count = 0; for (int i = 0; i < Players.Count; i++) { if (Players[i].IsAI) { count++; } } return count; } }
        public int HumanCount { get { int count = 0; for (int i = 0; i < Players.Count; i++) { if (!Players[i].IsAI && !Players[i].isLeftGame) { count++; } } return count; } }
        /// <summary>
        /// Counts distinct VirtualPosition values among players who have not left; for example
        /// virtual positions One, One and Two give 2.
        /// </summary>
        public int TeamCount
        {
            get
            {
                int count = 0;
                List<Player.PlayerPositionType> teams = new List<Player.PlayerPositionType>();
                for (int i = 0; i < Players.Count; i++)
                {
                    Player p = Gm.Players[i];
                    if (!teams.Contains(p.VirtualPosition) && !Players[i].isLeftGame)
                    {
                        count++;
                        teams.Add(p.VirtualPosition);
                    }
                }
                teams.Clear();
                return count;
            }
        }
        public int ActivePlayersCount { get { int count = 0; for (int i = 0; i < Players.Count; i++) { if (!Players[i].isLeftGame) { count++; } } return count; } }
        #endregion GameTypeParam
        #region PlayerAIStructure
        /// <summary>
        /// First reassigns every existing player's position, team and colour with the false flag,
        /// then appends suggested AI players while fewer than four are listed. A suggestion is
        /// skipped when its colour or gamertag is already taken; when only its position is taken it
        /// moves to the first free seat from One to Four, and if all four are taken the method
        /// returns and drops the remaining suggestions. Accepted players get tile trackers before
        /// being added.
        /// </summary>
        public void AssureAllPlayerTeamsPositionsColors(List<Player> suggestedAIplayers)
        {
            foreach (Player p in Players)
            {
                p.AssignPositionAndTeamAndColorIf(false);
            }
            foreach (Player p in suggestedAIplayers)
            {
                // Four players is the cap; session_SteamGamerJoined applies the same limit.
                if (Gm.Players.Count >= 4)
                {
                    break;
                }
                if (FindPlayerByColor(p.PositionColor) != null)
                {
                    continue;
                }
                if (FindPlayerByGamerTag(p.GamerTag) != null)
                {
                    continue;
                }
                Player p2 = FindPlayerByPosition(p.PlayerPosition);
                if (p2 != null)
                {
                    if (FindPlayerByPosition(Player.PlayerPositionType.One) == null)
                    {
                        p.PlayerPosition = Player.PlayerPositionType.One;
                    }
                    else if (FindPlayerByPosition(Player.PlayerPositionType.Two) == null)
                    {
                        p.PlayerPosition = Player.PlayerPositionType.Two;
                    }
                    else if (FindPlayerByPosition(Player.PlayerPositionType.Three) == null)
                    {
                        p.PlayerPosition = Player.PlayerPositionType.Three;
                    }
                    else if (FindPlayerByPosition(Player.PlayerPositionType.Four) == null)
                    {
                        p.PlayerPosition = Player.PlayerPositionType.Four;
                    }
                    else
                    {
                        return;
                    }
                }
                p.CreateTileTrackers();
                Gm.Players.Add(p);
            }
        }
        #endregion PlayerAIStructure

        #region GameType
        public string GetGameTypeString()
        {
            return GetGameTypeString(this.GameType);
        }
        public string GetGameTypeString(GameTypeType t)
        {
            if (t == GameTypeType.FreeForAll)
            {
                return global::Detour.Properties.Resources.game_type_freeforall;
            }
            else if (t == GameTypeType.Conglomerate)
            {
                return global::Detour.Properties.Resources.game_type_team;
            }
            else if (t == GameTypeType.SurvivalCompete)
            {
                return global::Detour.Properties.Resources.game_type_survival_compete;
            }
            else if (t == GameTypeType.SurvivalEndless)
            {
                return global::Detour.Properties.Resources.game_type_survival_endless;
            }
            else if (t == GameTypeType.TurretDefense)
            {
                return global::Detour.Properties.Resources.game_type_turret_defense;
            }
            // Merge has no branch of its own and, like any other unlisted value, falls through to
            // the shared string.
            return global::Detour.Properties.Resources.game_type_shared;
        }
        /// <summary>
        /// Loads the six icons lazily on first use, then maps the type the same way as
        /// GetGameTypeString, with Merge and any unlisted value returning MergerTexture.
        /// </summary>
        public Texture2D GetGameTypeTexture(GameTypeType t)
        {
            EnsureGameTypeTextures();
            if (t == GameTypeType.FreeForAll)
            {
                return FreeForAllTexture;
            }
            else if (t == GameTypeType.Conglomerate)
            {
                return ConglomerateTexture;
            }
            else if (t == GameTypeType.SurvivalCompete)
            {
                return SurvivalCompeteTexture;
            }
            else if (t == GameTypeType.SurvivalEndless)
            {
                return SurvivalEndlessTexture;
            }
            else if (t == GameTypeType.TurretDefense)
            {
                return TurretDefenseTexture;
            }
            return MergerTexture;
        }

        /// <summary>
        /// Only FreeForAllTexture is tested, so all six textures are treated as loaded once that
        /// one is non-null; they are always assigned together below.
        /// </summary>
        private void EnsureGameTypeTextures()
        {
            if (this.FreeForAllTexture == null)
            {
                FreeForAllTexture = Detour.Gm.Content.Load<Texture2D>("GUI\\gametype_ffa");
                ConglomerateTexture = Detour.Gm.Content.Load<Texture2D>("GUI\\gametype_team");
                SurvivalCompeteTexture = Detour.Gm.Content.Load<Texture2D>("GUI\\gametype_survival_compete");
                SurvivalEndlessTexture = Detour.Gm.Content.Load<Texture2D>("GUI\\gametype_survival_endless");
                TurretDefenseTexture = Detour.Gm.Content.Load<Texture2D>("GUI\\gametype_defense");
                MergerTexture = Detour.Gm.Content.Load<Texture2D>("GUI\\gametype_merge");
            }
        }

        public Texture2D FreeForAllTexture;
        public Texture2D ConglomerateTexture;
        public Texture2D SurvivalCompeteTexture;
        public Texture2D SurvivalEndlessTexture;
        public Texture2D TurretDefenseTexture;
        public Texture2D MergerTexture;
        public Texture2D GetGameTypeTexture()
        {
            return GetGameTypeTexture(this.GameType);
        }
        #endregion

        public static Texture2D DetourLogoSmall;

        #region ContolSupport
        /// <summary>
        /// When set, DispatchEvents sends no GUI events at all.
        /// </summary>
        public bool IsNoDispatch;
        /// <summary>
        /// Set by code that has already consumed this frame's input; DispatchEvents then skips
        /// exactly one dispatch and clears it.
        /// </summary>
        public bool EventAlreadyTaken;
        /// <summary>
        /// Update copies this into ScreenSwitchedLastFrame and clears it at the top of each frame,
        /// so ScreenSwitchedLastFrame tells whether a switch happened during the previous frame; it
        /// starts true so the first frame counts as following a switch.
        /// </summary>
        public bool ScreenSwitchedThisFrame = false;
        public bool ScreenSwitchedLastFrame = true;
        /// <summary>
        /// Current is sampled in UpdateBegin and copied into Last in UpdateEnd; every just-pressed
        /// test compares the two, so those tests give meaningful answers only between those two
        /// calls.
        /// </summary>
        public KeyboardState CurrentKeyboardState, LastKeyboardState;
        public MouseState CurrentMouseState, LastMouseState;
        /// <summary>
        /// Whether the pointer position differs from the previous snapshot; cleared when the window
        /// regains focus so that frame sends no move event.
        /// </summary>
        public bool MouseMoved;
        /// <summary>
        /// Per-controller state after the D-pad filtering in UpdateBegin, indexed by the
        /// PlayerIndex value for four pads; PadStateLast holds the filtered state of the previous
        /// frame.
        /// </summary>
        public GamePadState[] PadState = new GamePadState[4];
        public GamePadState[] PadStateLast = new GamePadState[4];
        static public GamePadState BlankGamePadState = new GamePadState();
        /// <summary>
        /// Non-empty while a sprite batch opened by BeginDrawDefault is still open, holding the
        /// name its opener passed; empty means no batch is open.
        /// </summary>
        public string SpriteBatchOwner = string.Empty;
        /// <summary>
        /// Stops UpdateBegin from sampling pads, keyboard and mouse, so the previous snapshots stay
        /// in place and no new presses appear.
        /// </summary>
        public bool DisableInputs;
        #endregion ContolSupport


        #region UIOptions
        /// <summary>
        /// Volumes in the range 0 to 1; SetSfxVolume passes 100 minus the effects percentage on to
        /// SfxItem.
        /// </summary>
        public float MusicVol = 0.1f;
        public float SfxVol = 0.1f;
        public bool ShowTooltips = true;
        /// <summary>
        /// Initialised when the instance is created, before the constructor body reads the config,
        /// so it takes the value FullScreenFlag had at that moment and does not follow later
        /// changes to FullScreenFlag.
        /// </summary>
        public bool IsFullScreen = FullScreenFlag;
        public bool ShowHints = true;
        public bool ShowPortraits = true;
        /// <summary>
        /// Stored and loaded under the key height in the box-local settings file.
        /// </summary>
        public float DefaultHeight = 8f;
        public bool ShowParticles = true;
        public bool DrawComplex = true;
        #endregion UIOptions

        #region BUGGING
        public bool ShowGeneralHintsTracker = false;
        public int ShowHintsIdx = 0;
        #endregion BUGGING
        #region Services
        public GraphicsDeviceManager Graphics;
        public SpriteBatch TheSpriteBatch;
        public AudioEngine TheAudioEngine;
        public AudioCategory TheMusicCategory;
        public AudioCategory TheSfxCategory;
        public WaveBank TheWaveBank;
        public SoundBank TheSoundBank;
        /// <summary>
        /// CurrentMusicCue is the cue now playing; NextMusicCue is started by UpdateAudioEngines
        /// once the current cue has stopped.
        /// </summary>
        public Cue CurrentMusicCue;
        public Cue NextMusicCue;
        /// <summary>
        /// Three separate sound engines, each given its own engine, wave bank and sound bank in
        /// EnsureSounds.
        /// </summary>
        public SoundMaker SfxActions = new SoundMaker();
        public SoundMaker SfxAmbient = new SoundMaker();
        public SoundMaker SfxGui = new SoundMaker();
        /// <summary>
        /// Separate text renderers for different screen areas, each built with its own constructor
        /// argument and shared by every caller of that area.
        /// </summary>
        public StringDraw TheStringDrawer = new StringDraw();
        public StringDraw TheStringDrawerEasel = new StringDraw(290);
        public StringDraw TheStringDrawerTalking = new StringDraw(590);
        public StringDraw TheStringDrawerHowToPlay = new StringDraw(851);
        public StringDraw TheStringDrawerSPSceneDesc = new StringDraw(288);
        public StringDraw TheStringDrawerFactorySelect = new StringDraw(392);
        public StringDraw TheStringDrawerTooManyPlayersLobby = new StringDraw(334);
        public StringDraw TheStringDrawerStopSign = new StringDraw(354);

        #region TheNetworkSession: IGamer and NetSessionFacade

        /// <summary>
        /// Current session facade; null when there is no session. IsNetworkSessionActive
        /// additionally requires it to report IsAlive.
        /// </summary>
        private INetSessionFacade _theNetworkSession;
        public INetSessionFacade TheNetworkSession
        {
            get { return _theNetworkSession; }
            set { _theNetworkSession = value; }
        }

        #endregion TheNetworkSession: IGamer and NetSessionFacade

        /// <summary>
        /// True from StartInitAvailableNetworkSessions until FindSessionsCallback runs.
        /// </summary>
        public bool AvailableSessionInProgress = false;
        public AvailableNetworkSessionCollection AvailableSessions;
        /// <summary>
        /// Index into AvailableSessions used by JoinAvailableNetworkSession; -1 means nothing has
        /// been chosen.
        /// </summary>
        public int SelectedSessionIndex = -1;
        private NetworkSessionProperties sessionProperties = new NetworkSessionProperties();
        public StorageDevice TheStorageDevice;
        public PacketReader ThePacketReader = new PacketReader();
        public PacketWriter ThePacketWriter = new PacketWriter();
        #endregion Services

        /// <summary>
        /// Counts players whose isAbandoned flag is clear, independent of isLeftGame.
        /// </summary>
        public int UnAbandonedPlayersCount
        {
            get
            {
                int r = 0;
                foreach (Player p in this.Players)
                {
                    if (!p.isAbandoned)
                    {
                        r++;
                    }
                }
                return r;
            }
        }
        /// <summary>
        /// Returns the first party leader in list order and otherwise falls back to ALocalGamer,
        /// which ends the process when no local human exists.
        /// </summary>
        public Player LeadPlayer
        {
            get
            {
                for (int i = 0; i < Players.Count; i++)
                {
                    if (Players[i].IsPartyLeader)
                    {
                        return Players[i];
                    }
                }
                return ALocalGamer;
            }
        }
        /// <summary>
        /// Local players still in the game, AI included; LocalRealPlayersCount excludes AI, and
        /// LocalSignedInPlayersCount additionally requires a non-guest gamer.
        /// </summary>
        public int LocalPlayersCount
        {
            get
            {
                int r = 0;
                for (int i = 0; i < Players.Count; i++)
                {
                    Player p = Players[i];
                    if (p.isLeftGame) { continue; }
                    if (p.IsLocal)
                    {
                        r++;
                    }
                }
                return r;
            }
        }
        public int LocalRealPlayersCount
        {
            get
            {
                int r = 0;
                for (int i = 0; i < Players.Count; i++)
                {
                    Player p = Players[i];
                    if (p.isLeftGame) { continue; }
                    if (p.IsLocal && !p.IsAI)
                    {
                        r++;
                    }
                }
                return r;
            }
        }
        public int LocalSignedInPlayersCount
        {
            get
            {
                int r = 0;
                for (int i = 0; i < Players.Count; i++)
                {
                    Player p = Players[i];
                    if (p.isLeftGame) { continue; }
                    if (p.IsLocal && p.TheGamer != null && !p.TheGamer.IsGuest && !p.IsAI)
                    {
                        r++;
                    }
                }
                return r;
            }
        }
        /// <summary>
        /// Location passed by the three-argument Announce; its negative X tells the full overload
        /// that the item has no board position.
        /// </summary>
        Vector3 NegativeOnes = new Vector3(-1f, -1f, -1f);

        #region Scripting

        #endregion scripting
        #region AudioCueAndCategory

        #endregion AudioCueAndCategory
        #region music commands

        #endregion music commands
        #region sfx commands

        #endregion sfx commands



        #region List

        /// <summary>
        /// Every player, local, remote and AI, in join order. List order decides the box leader,
        /// the LeadPlayer and ALocalGamer choices and which player each first-match lookup returns.
        /// </summary>
        public List<Player> Players = new List<Player>();
        public TowerDefenseAI TowerAI = new TowerDefenseAI();
        #endregion List

        public Scenario TheScenario;
        public ConfigData ConfigInfo;

        public ScreenDrawAdaptor ScreenDrawer = new ScreenDrawAdaptor();
        public ScreenDrawContext DrawContext;

        public bool EightPercentBorder;
        public bool ScreenshotMode;

        bool _isInEditor = false;

        #region IResourceManager
        #endregion IResourceManager

        /// <summary>
        /// Publishes the instance through Gm and Sd before anything else, creates the Steam hook
        /// and guide, and configures the graphics device manager with a variable time step,
        /// vertical sync and a hook that queries anti-aliasing support. It then reads config.ini
        /// from the SavedGames storage folder, or writes a default one, and in either case copies
        /// resolution, full-screen and UI flags from it.
        /// </summary>
        public Detour()
        {
            NetFacade.SteamLinkHook.SH = new NetFacade.SteamLinkHook();
            TheGuide = new NetFacade.SteamGuide();
            Gm = this;
            Sd = ScreenDrawer;
            TheScenario = new Scenario();
            
            Renderer.GrClearColor = new Microsoft.Xna.Framework.Graphics.Color((byte)190, (byte)200, (byte)255);
            // With a variable step each Update receives the real elapsed time, which Update turns
            // into DeltaT every frame.
            IsFixedTimeStep = false;
            Graphics = new GraphicsDeviceManager(this);
            Graphics.SynchronizeWithVerticalRetrace = true;
            Graphics.PreparingDeviceSettings += new EventHandler<PreparingDeviceSettingsEventArgs>(Graphics_PreparingDeviceSettings);
            // The folder is built with a forward slash under the Personal folder; ConfigData gets
            // the folder and file name separately.
            string PrefDir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + "/SavedGames/DETOURStorage";
            ConfigInfo = new ConfigData(PrefDir, "config.ini");
            // Both branches copy the same settings; they differ only in reading the existing file
            // or writing the defaults first.
            if (File.Exists(PrefDir+"/config.ini"))
            {
                ConfigInfo.ReadFile();
                this.Graphics.PreferredBackBufferWidth = ConfigInfo.ScreenWidth;
                this.Graphics.PreferredBackBufferHeight = ConfigInfo.ScreenHeight;
                FullScreenFlag = ConfigInfo.IsFullScreen;
                ShowTooltips = ConfigInfo.ShowToolTips;
                ShowHints = ConfigInfo.ShowHints;
                ShowPortraits = ConfigInfo.ShowPortraits;
            }
            else
            {
                ConfigInfo.WriteDefaultFile();
                this.Graphics.PreferredBackBufferWidth = ConfigInfo.ScreenWidth;
                this.Graphics.PreferredBackBufferHeight = ConfigInfo.ScreenHeight;
                FullScreenFlag = ConfigInfo.IsFullScreen;
                ShowTooltips = ConfigInfo.ShowToolTips;
                ShowHints = ConfigInfo.ShowHints;
                ShowPortraits = ConfigInfo.ShowPortraits;
            }
            Graphics.IsFullScreen = FullScreenFlag;
            Graphics.PreferMultiSampling = AntiAliasingFlag;
            Content.RootDirectory = "Content";
            // Only this resource id has a repeat limit registered here; every other id can be
            // announced any number of times.
            AnnouncementRepeatTimeLimits["too_close_to_factory"] = 5.0f;

        }

        /// <summary>
        /// Writes the size to both the renderer and the preferred back buffer and applies it, then
        /// updates multisampling and resets the device with its own presentation parameters, so the
        /// multisample type just written is used. OnScreenResize runs last because it rebuilds the
        /// draw context from the viewport, which only has the new size after ApplyChanges and
        /// Reset.
        /// </summary>
        public void SetScreenResolution(int w, int h, int anitAliasingIdx, MultiSampleType mst)
        {
            Renderer.WindowWidth = Detour.Gm.Graphics.PreferredBackBufferWidth = w;
            Renderer.WindowHeight = Detour.Gm.Graphics.PreferredBackBufferHeight = h;
            Renderer.CommitGraphicsChanges = true;
            Detour.Gm.Graphics.ApplyChanges();
            CommitAntiAliasingChanges(anitAliasingIdx, mst);
            this.GraphicsDevice.Reset(Gm.GraphicsDevice.PresentationParameters);
            OnScreenResize();
        }

        /// <summary>
        /// Index 0 means anti-aliasing off and any other index means on. In both cases the given
        /// multisample type is written into the presentation parameters, which only take effect at
        /// the next device reset.
        /// </summary>
        private void CommitAntiAliasingChanges(int AntiAliasingIndex, MultiSampleType mst)
        {
            if (AntiAliasingIndex == 0)
            {
                this.Graphics.PreferMultiSampling = false;
                this.GraphicsDevice.RenderState.MultiSampleAntiAlias = false;
                this.GraphicsDevice.PresentationParameters.MultiSampleType = mst;
            }
            else
            {
                this.Graphics.PreferMultiSampling = true;
                this.GraphicsDevice.RenderState.MultiSampleAntiAlias = true;
                this.GraphicsDevice.PresentationParameters.MultiSampleType = mst;
            }
        }

        /// <summary>
        /// Runs on every device preparation but queries capabilities only once, using the adapter's
        /// current display format.
        /// </summary>
        void Graphics_PreparingDeviceSettings(object sender, PreparingDeviceSettingsEventArgs e)
        {
            if (deviceHitOnce == false)
            {
                deviceHitOnce = true;
                GraphicsAdapter adapter = e.GraphicsDeviceInformation.Adapter;
                SurfaceFormat format = adapter.CurrentDisplayMode.Format;
                AntiAliasingList = GetAntiAliasingCaps(adapter, format);
            }
        }

        /// <summary>
        /// Tests every MultiSampleType enum value against the hardware device for that format and
        /// the IsFullScreen field, and returns the supported ones as ints in enum order.
        /// </summary>
        private List<int> GetAntiAliasingCaps(GraphicsAdapter adapter, SurfaceFormat format)
        {
            List<int> outlist = new List<int>();
            foreach (MultiSampleType mst in Enum.GetValues(typeof(MultiSampleType)))
            {

                if (adapter.CheckDeviceMultiSampleType(DeviceType.Hardware, format, IsFullScreen, mst))
                {
                    outlist.Add((int)mst);
                }
            }
            return outlist;
        }

        /// <summary>
        /// Sets up destination processing, input flags, the 60 Hz target, the draw context and the
        /// flat-colour effect, then calls base.Initialize, which in XNA runs LoadContent; so
        /// content and the splash screen exist before communicators and achievements are created.
        /// With AutoPlayFlag the splash screen chosen in LoadContent is replaced by the main menu,
        /// and finally the local Steam user is registered with the hook.
        /// </summary>
        protected override void Initialize()
        {
            PlayerDestinationProcessor.Init();
            UseMouse = true;
            UseKeyboard = true;
            // XNA paces Update to this target only when IsFixedTimeStep is true, and the
            // constructor turned that off.
            this.TargetElapsedTime = TimeSpan.FromSeconds(1.0 / 60.0);
            SetupDrawContext();
            // Set up the VertexDeclaration for the type of vertex we're using.
            positionColorVertexDeclaration = new VertexDeclaration(GraphicsDevice, VertexPositionColor.VertexElements);
            defaultEffect = new BasicEffect(GraphicsDevice, null);
            defaultEffect.VertexColorEnabled = true;

            ConfigInfo.SetInitialAAType();

            base.Initialize();
            Communicators.Communicator.SetupAllCommunicators();
            Achievements.AchievementMgr.AMgrGlobal = new Achievements.AchievementMgr();
            if (AutoPlayFlag)
            {
                CurrentScreen = MainMenu.Singelton;
                CurrentScreen.OnEnter();
            }
            NetFacade.SteamLinkHook.SH.UserArrived(NetFacade.SteamLinkHook.SteamLink_User_GetLocalUserSteamID());
        }

        /// <summary>
        /// Covers the current viewport in pixels at scale 1, then replaces the scale with the value
        /// GameWrapper computes from that rectangle; ScreenRect already reads the PixelRect created
        /// on the line before.
        /// </summary>
        private void SetupDrawContext()
        {
            DrawContext = new ScreenDrawContext(new Rectangle(0, 0, GraphicsDevice.Viewport.Width, GraphicsDevice.Viewport.Height), 1.0f);
            DrawContext.Scale = GameWrapper.ComputeScale(ScreenRect);
        }

        /// <summary>
        /// Called after a resolution change: rebuilds the draw context, lets each local human
        /// recompute its own layout, marks every screen for a menu rebuild and resets the menu
        /// background camera.
        /// </summary>
        public void OnScreenResize()
        {
            SetupDrawContext();
            for (int i = 0; i < Players.Count; i++)
            {
                Player p = Players[i];
                if (!p.IsAI && p.IsLocal)
                {
                    p.OnScreenResize();
                }
            }
            Screens.ScreenBase.AllScreensNeedReMenu();
            Screens.MenuBackground.Singleton.SetupCamera();
        }

        /// <summary>
        /// Loads fonts and shared textures first, then sounds, models, blueprints, scripts,
        /// weather, background and per-class resources, builds the border and loads the default
        /// lobby map. Only after all of that is loading marked finished and the splash screen
        /// entered, which lets Update switch from its loading path to the full frame.
        /// </summary>
        protected override void LoadContent()
        {
            TheSpriteBatch = new SpriteBatch(this.GraphicsDevice);
            SmallFont = Content.Load<SpriteFont>(global::Detour.Properties.Resources.font_small_internal_errors);
            // With a default character set, an XNA SpriteFont draws '?' for glyphs it lacks
            // instead of throwing; SanitizeGamerTag additionally checks names against Font18's
            // character set.
            SmallFont.DefaultCharacter = '?';
            Font12 = Content.Load<SpriteFont>("MenuFont12");
            Font12.DefaultCharacter = '?';
            Font15 = Content.Load<SpriteFont>("MenuFont15");
            Font15.DefaultCharacter = '?';
            Font18 = Content.Load<SpriteFont>("MenuFont18");
            Font18.DefaultCharacter = '?';
            Font22 = Content.Load<SpriteFont>("MenuFont22");
            Font22.DefaultCharacter = '?';
            Font22Bold = Content.Load<SpriteFont>("MenuFont22Bold");
            Font22Bold.DefaultCharacter = '?';
            Font24 = Content.Load<SpriteFont>("MenuFont24");
            Font24.DefaultCharacter = '?';
            Font24Bold= Content.Load<SpriteFont>("MenuFont24Bold");
            Font24Bold.DefaultCharacter = '?';

            TurretRadius = Content.Load<Texture2D>("Models\\Textures\\turretradius");
            TurretRadiusBack = Content.Load<Texture2D>("Models\\Textures\\turretradius_under");
            LargeBombRadius = Content.Load<Texture2D>("GUI\\bomb_reticle");
            LargeBombBlast = Content.Load<Texture2D>("Effects\\mushroomcloud_blast");
            ButtonBarMiddle = Content.Load<Texture2D>("GUI\\buttonbar_middle");
            PostGameLobbyBackground = Content.Load<Texture2D>("GUI\\postgamelobby");
            DetourLogoSmall = Content.Load<Texture2D>("GUI\\detlogo_small");
            MouseCursor = Content.Load<Texture2D>("GUI\\detour_cursor");

            // Any failure while creating audio is swallowed so the game still starts without
            // sound; EnqueueMusic checks for a missing sound bank and PlayMusic catches its own
            // errors.
            try
            {
                EnsureSounds();
            }
            catch (Exception)
            {

            }
            DetourModel.LoadModels(null, Gm.Content);
            Player.SetupBlueprintDefinitions();
            Tutorial.Script.SetupAllScripts();
            Weather.Initialize(this.GraphicsDevice, this.Content);
            // These objects are kept only in locals; elsewhere in this class they are reached
            // through MenuBackground.Singleton, ScanWave.Instance and Border.Instance.
            MenuBackground mb = new MenuBackground(this.GraphicsDevice, this.Content);
            ScanWave sw = new ScanWave(this.Content, this.GraphicsDevice);
            Tile.LoadResources();
            Player.LoadResources();
            Scenario.LoadResources();
            // Seats one default player before any sign-in, giving it a position, team and colour.
            if (ForcePlayerOne)
            {
                Player p = new Player();
                p.AssignPositionAndTeamAndColorIf(true);
                Players.Add(p);
            }

            Border bdr = new Border(this.GraphicsDevice, this.Content, "Effects/cautionstripes", "Effects/checker");
            // Loads the default lobby map into TheScenario from the default map set before the
            // splash screen starts.
            Sc.LoadFromFile(global::Detour.Properties.Resources.default_lobby_map, Scenario.ScenarioSource.DefaultMaps, false, false);
            finishedLoading = true;
            CurrentScreen = Screens.Splash.Singelton;
            CurrentScreen.OnEnter();
        }

        /// <summary>
        /// Returns at once when the music engine exists, so repeated calls do nothing. Builds a
        /// music engine whose wave bank is opened with an offset and packet size, which in XACT
        /// makes it a streaming bank, then three effect engines with their own wave and sound
        /// banks; each engine is updated once and the stored volumes are applied.
        /// </summary>
        public void EnsureSounds()
        {
            if (this.TheAudioEngine != null)
            {
                return;
            }
            this.TheAudioEngine = new AudioEngine("Content\\music_w.xgs");
            this.TheWaveBank = new WaveBank(this.TheAudioEngine, "Content\\music_w_wb.xwb", 0, 4);
            this.TheSoundBank = new SoundBank(this.TheAudioEngine, "Content\\music_w_sb.xsb");
            // A missing Music category is tolerated; TheMusicCategory then keeps its default value
            // and SetMusicVolume skips applying volume.
            try
            {
                this.TheMusicCategory = TheAudioEngine.GetCategory("Music");
                SetMusicVolume(MusicVol);
            }
            catch
            {

            }
            this.TheAudioEngine.Update();

            SfxAmbient.TheAudioEngine = new AudioEngine("Content\\sfx_ambient_w.xgs");
            SfxAmbient.TheWaveBank = new WaveBank(SfxAmbient.TheAudioEngine, "Content\\sfx_ambient_w_wb.xwb");
            SfxAmbient.TheSoundBank = new SoundBank(SfxAmbient.TheAudioEngine, "Content\\sfx_ambient_w_sb.xsb");

            SfxActions.TheAudioEngine = new AudioEngine("Content\\sfx_actions_w.xgs");
            SfxActions.TheWaveBank = new WaveBank(SfxActions.TheAudioEngine, "Content\\sfx_actions_w_wb.xwb");
            SfxActions.TheSoundBank = new SoundBank(SfxActions.TheAudioEngine, "Content\\sfx_actions_w_sb.xsb");

            SfxGui.TheAudioEngine = new AudioEngine("Content\\sfx_gui_w.xgs");
            SfxGui.TheWaveBank = new WaveBank(SfxGui.TheAudioEngine, "Content\\sfx_gui_w_wb.xwb");
            SfxGui.TheSoundBank = new SoundBank(SfxGui.TheAudioEngine, "Content\\sfx_gui_w_sb.xsb");

            SfxActions.TheAudioEngine.Update();
            SfxAmbient.TheAudioEngine.Update();
            SfxGui.TheAudioEngine.Update();
            SetSfxVolume(SfxVol);
        }

        public Rectangle ScreenRect { get { return DrawContext.PixelRect; } }
        /// <summary>
        /// Shift x inward by 186 when the 80-percent guide mode is on: Adjust80PercentLeft(100)
        /// gives 286 and Adjust80PercentRight(1700) gives 1514; with the flag off both return x
        /// unchanged.
        /// </summary>
        public int Adjust80PercentLeft(int x) { if (EightyPercentFlag) { return x + 186; } return x; }
        public int Adjust80PercentRight(int x) { if (EightyPercentFlag) { return x - 186; } return x; }

        /// <summary>
        /// Expects a SteamGamer. Reads its persona name through the Steam hook, ignores the sign-in
        /// when a player with that name already exists, and otherwise creates a player linked both
        /// ways through Tag and TheGamer, derives its display tag, copies the controller index and
        /// assigns position, team and colour before adding it. No four-player limit is applied on
        /// this path.
        /// </summary>
        public void GamerSignedinCallback(IGamer g)
        {
            SteamGamer sg = g as SteamGamer;
            IntPtr ptr = SteamLinkHook.SteamLink_Friends_GetFriendPersonaName(sg.SteamID);
            String gamertag = StringFromIntPtr(ptr);
            if (FindPlayerByGamerTag(gamertag) != null)
            {
                return;
            }
            sg.SetGamertag(gamertag);
            Player newP = new Player();
            g.Tag = newP;
            newP.TheGamer = g;
            newP.TheGamer.Tag = newP;
            newP.CalcGamerTag(false);
            newP.PlayerControllerIndex = g.PlayerIndex;
            newP.AssignPositionAndTeamAndColorIf(true);
            this.Players.Add(newP);
        }

        /// <summary>
        /// The player is found through the gamer's Tag, which the sign-in and join paths set to the
        /// Player.
        /// </summary>
        public void GamerSignedoutCallback(IGamer g)
        {
            Player p = g.Tag as Player;
            RemovePlayer(p);
        }

        /// <summary>
        /// Reads a zero-terminated UTF-8 string from native memory one byte at a time into a
        /// 1024-byte buffer and decodes the bytes before the terminator. Any read or decode error
        /// returns a fixed placeholder message instead of throwing.
        /// </summary>
        public static string StringFromIntPtr(IntPtr p)
        {
            try
            {
                byte[] ab = new byte[1024];
                int i = 0;
                ab[i] = Marshal.ReadByte(p, i);
                while (ab[i] != 0 && i < 1024)
                {
                    i++;
                    ab[i] = Marshal.ReadByte(p, i);
                }
                return System.Text.Encoding.UTF8.GetString(ab, 0, i);
            }
            catch
            {
                return "Bad character string from Steam";
            }
        }
        /// <summary>
        /// Makes a name fit the text renderer: braces and '#' become '?', any character Font18
        /// cannot draw becomes '?', and square brackets become [O] and [C], so a name cannot open a
        /// bracketed control sequence like those StringRemoveColorChars handles. Example: a[b]#
        /// becomes a[O]b[C]?. Null stays null.
        /// </summary>
        public static string SanitizeGamerTag(string s)
        {
            if (s == null)
            {
                return null;
            }
            s = s.Replace('{', '?');
            s = s.Replace('}', '?');
            s = s.Replace('#', '?');
            StringBuilder sb = new StringBuilder(s.Length);
            for (int i = 0; i < s.Length; i++)
            {
                if (!Gm.Font18.Characters.Contains(s[i]))
                {
                    sb.Append('?');
                }
                else
                {
                    if (s[i] == '[') { sb.Append("[O]"); }
                    else if (s[i] == ']') { sb.Append("[C]"); }
                    else
                    {
                        sb.Append(s[i]);
                    }
                }
            }
            return sb.ToString();
        }

        #region Boot
        /// <summary>
        /// Clears position, colour, team and factory tile for every player so a later
        /// AssignPositionAndTeamAndColorIf can hand them out from scratch.
        /// </summary>
        public void ResetTeamsColorsPositionsForAllPlayers()
        {
            foreach (Player p in Players)
            {
                p.PositionColor = Player.PlayerColor.None;
                p.PlayerPosition = Player.PlayerPositionType.None;
                p.PlayerTeam = Player.PlayerPositionType.None;
                p.FactoryTile = null;
            }
        }

        #endregion

        #region Clients
        #endregion


        /// <summary>
        /// Stores the loopback flag, creates a fresh Local-type Steam session with this class's
        /// handlers attached, and starts a Steam game server unless this is a loopback game.
        /// </summary>
        public void SetupGameServer(bool isLoopback, bool isHost)
        {
            this.IsLoopback = isLoopback;
            TheNetworkSession = new SteamNetworkSession(NetworkSessionType.Local);
            AttachNetworkSessionHooks(TheNetworkSession);
            if (!isLoopback)
            {
                SteamLinkHook.SH.SetupGameServer();
            }
        }

        /// <summary>
        /// Subscribes the six session handlers to the given session; each call adds another
        /// subscription to that session's events.
        /// </summary>
        private void AttachNetworkSessionHooks(INetSessionFacade who)
        {
            who.GamerJoined += new EventHandler<GamerJoinedEventArgs>(this.session_GamerJoined);
            who.GamerLeft += new EventHandler<GamerLeftEventArgs>(this.session_GamerLeft);
            who.GameStarted += new EventHandler<GameStartedEventArgs>(this.session_GameStarted);
            who.GameEnded += new EventHandler<GameEndedEventArgs>(this.session_GameEnded);
            who.SessionEnded += new EventHandler<NetworkSessionEndedEventArgs>(this.session_SessionEnded);
            who.HostChanged += new EventHandler<HostChangedEventArgs>(this.session_HostChanged);
        }

        /// <summary>
        /// Clears previous results and marks a search in progress, then asks Steam for a lobby list
        /// for local and system-link games, or for the internet server list of this app id
        /// otherwise. The results arrive through callbacks rather than through this method.
        /// </summary>
        public void StartInitAvailableNetworkSessions(NetworkSessionType nstype, SkillLevel sk)
        {
            Microsoft.Xna.Framework.Net.NetworkSessionProperties props = new Microsoft.Xna.Framework.Net.NetworkSessionProperties();
            props[(int)SessionProperty.SkillLevel] = (int)sk;
            AvailableSessions = null;
            AvailableSessionInProgress = true;
            if (nstype == NetworkSessionType.SystemLink || nstype == NetworkSessionType.Local)
            {
                NetFacade.SteamLinkHook.SteamLink_Matchmaking_RequestLobbyList(3);
                return;
            }
            NetFacade.SteamLinkHook.SteamLink_SteamMatchmakingServers_RequestInternetServerList(NetFacade.SteamLinkHook.AppID);
        }

        /// <summary>
        /// Publishes the scenario uid as the lobby's map entry; only the host of an active session
        /// with a nonzero lobby id writes it.
        /// </summary>
        public void SetSessionMapNumber()
        {
            if (this.IsNetworkSessionActive && this.TheNetworkSession.IsHost && NetFacade.SteamLinkHook.SteamLobbyID != 0)
            {
                NetFacade.SteamLinkHook.SteamLink_Matchmaking_SetLobbyData(NetFacade.SteamLinkHook.SteamLobbyID, "map", Sc.TheUid.ToString());
            }
        }

        /// <summary>
        /// The in-progress flag is cleared first, so a failed or incomplete search still ends the
        /// waiting state; AvailableSessions stays null when EndFind throws.
        /// </summary>
        public void FindSessionsCallback(IAsyncResult ar)
        {
            this.AvailableSessionInProgress = false;
            try
            {
                if (ar.IsCompleted)
                {
                    this.AvailableSessions = NetworkSession.EndFind(ar);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Joins the chosen entry and attaches the handlers afterwards; any exception, including an
        /// index out of range, is swallowed and the handlers are then not attached.
        /// </summary>
        public void JoinAvailableNetworkSession()
        {
            try
            {
                TheNetworkSession.Join(AvailableSessions[this.SelectedSessionIndex]);
                this.AttachNetworkSessionHooks(this.TheNetworkSession);
            }
            catch
            {

            }
        }

        /// <summary>
        /// Disposes and clears the session only while it is alive; a session that is no longer
        /// alive stays referenced.
        /// </summary>
        public void DisposeNetworkSession()
        {
            if (this.IsNetworkSessionActive)
            {
                this.TheNetworkSession.Dispose();
                this.TheNetworkSession = null;
            }
        }

        #region FindPlayers
        public int CountOfAIPlayers
        {
            get
            {
                int r = 0;
                for (int i = 0; i < Players.Count; i++)
                {
                    Player p = Players[i];
                    if (p.IsAI)
                    {
                        r++;
                    }
                }
                return r;
            }
        }
        /// <summary>
        /// Counts every non-AI player, including those who left the game.
        /// </summary>
        public int CountOfRealPlayers
        {
            get
            {
                int r = 0;
                for (int i = 0; i < Players.Count; i++)
                {
                    Player p = Players[i];
                    if (!p.IsAI)
                    {
                        r++;
                    }
                }
                return r;
            }
        }

        /// <summary>
        /// First local human in list order, or null; unlike ALocalGamer it never ends the process.
        /// </summary>
        public Player FindALocalNetworkPlayer()
        {
            for (int i = 0; i < Players.Count; i++)
            {
                Player p = Players[i];
                if (!p.IsAI && p.IsLocal)
                {
                    return p;
                }
            }
            return null;
        }

        /// <summary>
        /// Exact, case-sensitive comparison on the raw gamertag; the first match wins, so duplicate
        /// tags resolve to the earlier player.
        /// </summary>
        public Player FindPlayerByGamerTag(string gamertag)
        {
            foreach (Player p in Players)
            {
                if (p.GamerTag == gamertag)
                {
                    return p;
                }
            }
            return null;
        }
        /// <summary>
        /// Only players whose gamer is a SteamGamer can match; all others are skipped.
        /// </summary>
        public Player FindPlayerBySteamID(UInt64 steamID)
        {
            foreach (Player p in Players)
            {
                SteamGamer sg = (object)p.TheGamer as SteamGamer;
                if (sg != null && sg.SteamID == steamID)
                {
                    return p;
                }
            }
            return null;
        }
        /// <summary>
        /// Counts every player on the team, including players who left.
        /// </summary>
        public int FindCountOfPlayersOnTeam(Player.PlayerPositionType team)
        {
            int r = 0;
            for (int i = 0; i < Players.Count; i++)
            {
                Player p = Players[i];
                if (p.PlayerTeam == team)
                {
                    r++;
                }
            }
            return r;
        }
        public Player FindPlayerByPosition(Player.PlayerPositionType pos)
        {
            foreach (Player p in Players)
            {
                if (p.PlayerPosition == pos)
                {
                    return p;
                }
            }
            return null;
        }
        public string FindPlayerGamerTagByPosition(Player.PlayerPositionType pos)
        {
            foreach (Player p in Players)
            {
                if (p.PlayerPosition == pos)
                {
                    return p.GamerTag;
                }
            }
            return null;
        }
        public Player FindPlayerByController(PlayerIndex idx)
        {
            foreach (Player p in Players)
            {
                if (p.PlayerControllerIndex == idx)
                {
                    return p;
                }
            }
            return null;
        }
        public Player FindPlayerByColor(Player.PlayerColor color)
        {
            foreach (Player p in Players)
            {
                if (p.PositionColor == color)
                {
                    return p;
                }
            }
            return null;
        }
        #endregion

        /// <summary>
        /// Handles a Steam lobby member joining. It flags the lobby for a refresh, plays the launch
        /// sound when someone is already listed, and reuses the player with the same gamertag or
        /// creates one. It then links the gamer, refreshes friend status and profile, gives the
        /// player the scenario's starting credits and informs Steam of the connection; the host,
        /// unless the lobby is already starting a game, rebroadcasts lobby positions and game
        /// options.
        /// </summary>
        public void session_SteamGamerJoined(IGamer g)
        {
            PlayerCountChanged();
            Player player = FindPlayerByGamerTag(g.Gamertag);
            // Tested after the lookup but before any player is added, so the very first player to
            // join gets no sound.
            if (Players.Count > 0)
            {
                PlayGlobalSfx("action_launchtruck");
            }
            if (player == null)
            {
                // With four players listed, a new gamer gets no player and none of the later steps
                // run.
                if (Players.Count >= 4)
                {
                    return;
                }
                player = new Player();
                player.AssignPositionAndTeamAndColorIf(true);
                player.CreateTileTrackers();
                player.TheGamer = g;
                player.TheGamer.Tag = player;
                Players.Add(player);
            }
            g.Tag = player;
            player.IsFriend = IsFriend(player);
            player.BeginGetProfile();
            player.Coins = Sc.StartCredits;
            NetFacade.SteamLinkHook.SteamLink_User_InitiateGameConnection(0, 0, 0);
            if (this.TheNetworkSession.IsHost && !Screens.LobbyBase.IsStartingGame)
            {
                Communicators.Communicator.Communicators[(int)Communicators.LobbyPosition.Id].Broadcast(null);
                Communicators.Communicator.Communicators[(int)Communicators.GameOptionsChange.Id].Broadcast(null);
            }
        }

        private void session_GamerJoined(object sender, GamerJoinedEventArgs e)
        {
        }
        /// <summary>
        /// Only sets the lobby's PlayerArrivedOrLeft flag; nothing else happens here.
        /// </summary>
        public void PlayerCountChanged()
        {
            Screens.LobbyBase.PlayerArrivedOrLeft = true;
        }

        /// <summary>
        /// Uses the first non-guest local gamer of the session as the viewpoint. Returns false when
        /// there is no session, no such gamer, either player lacks a gamer, or the friend query
        /// throws.
        /// </summary>
        public static bool IsFriend(Player p)
        {
            if (Gm.TheNetworkSession == null)
            {
                return false;
            }
            Player sy = null;
            foreach (IGamer g in Gm.TheNetworkSession.GetLocalGamers())
            {
                if (!g.IsGuest)
                {
                    sy = g.Tag as Player;
                    break;
                }
            }
            if (sy == null || sy.TheGamer == null || p.TheGamer == null)
            {
                return false;
            }
            try
            {
                return sy.TheGamer.IsFriend(p.TheGamer);
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Asks each player to recheck its target side, as done after players were dropped when a
        /// session ends.
        /// </summary>
        public void RevalidateAllPlayerTargetSides() { for (int i = 0; i < Players.Count; i++) { Players[i].ValidatePlayerTargetSide(); } }

        /// <summary>
        /// True when any local player is party leader; ending the game, launch-truck requests and
        /// disconnect broadcasts run only when this holds.
        /// </summary>
        public bool IsLeaderBox
        {
            get
            {
                foreach (Player p in Players)
                {
                    if (p.IsLocal && p.IsPartyLeader)
                    {
                        return true;
                    }
                }
                return false;
            }
        }
        public Player PartyLeader
        {
            get
            {
                foreach (Player p in Players)
                {
                    if (p.IsPartyLeader)
                    {
                        return p;
                    }
                }
                return null;
            }
        }
        /// <summary>
        /// First local human player. When none exists it shows a message box and ends the process
        /// with exit code 1, so every caller, including the per-frame ping, GameStarted and
        /// GameEnded, requires a local human in the list.
        /// </summary>
        public Player ALocalGamer
        {
            get
            {
                for (int i = 0; i < Players.Count; i++)
                {
                    if (Players[i].IsLocal && !Players[i].IsAI)
                    {
                        return Players[i];
                    }
                }
                System.Windows.Forms.MessageBox.Show("Not logged into Steam?");
                Environment.Exit(1);
                return null;
            }
        }
        public Player AnAIGamer
        {
            get
            {
                for (int i = 0; i < Players.Count; i++)
                {
                    if (Players[i].IsAI)
                    {
                        return Players[i];
                    }
                }
                return null;
            }
        }
        /// <summary>
        /// First local player, AI included, or null; it never ends the process.
        /// </summary>
        public Player ALocalPlayerSafe
        {
            get
            {
                for (int i = 0; i < Players.Count; i++)
                {
                    if (Players[i].IsLocal)
                    {
                        return Players[i];
                    }
                }

                return null;
            }
        }
        /// <summary>
        /// Looks the leaver up by gamertag, announces the quit in their colour and plays a sound.
        /// During play the player is abandoned, staying in the list with LeaveGame called and
        /// leadership dropped; outside play it is removed and disposed. The lobby menu is rebuilt
        /// even when no player matched.
        /// </summary>
        private void session_GamerLeft(object sender, GamerLeftEventArgs e)
        {
            PlayerCountChanged();
            Player p = FindPlayerByGamerTag(e.Gamer.Gamertag);
            if (p != null)
            {
                Gm.Announce("announce_quit", p.GamerTagSanitized, ref Player.PlayerColorValues[(int)p.PositionColor]);
                Gm.PlayGlobalSfx("gamer_left");
                if (IsPlaying)
                {
                    AbandonPlayerInGame(p);
                }
                else
                {
                    RemovePlayer(p);
                }
                DetourBase.AMgr.PlayersChanged(false);
            }
            if (CurrentScreen is LobbyBase)
            {
                ((LobbyBase)CurrentScreen).SetupMenuItems();
            }
        }
        /// <summary>
        /// Steam counterpart of session_GamerLeft keyed by Steam id; it is ignored entirely while
        /// the lobby is starting a game, and it does not notify the achievement manager.
        /// </summary>
        public void session_SteamGamerLeft(UInt64 gamerSteamID)
        {
            if (Screens.LobbyBase.IsStartingGame)
            {
                return;
            }
            PlayerCountChanged();
            Player p = FindPlayerBySteamID(gamerSteamID);
            if (p != null)
            {
                Gm.Announce("announce_quit", p.GamerTagSanitized, ref Player.PlayerColorValues[(int)p.PositionColor]);
                Gm.PlayGlobalSfx("gamer_left");
                if (IsPlaying)
                {
                    AbandonPlayerInGame(p);
                }
                else
                {
                    RemovePlayer(p);
                }
            }
            if (CurrentScreen is LobbyBase)
            {
                ((LobbyBase)CurrentScreen).SetupMenuItems();
            }
        }
        /// <summary>
        /// Unlike RemovePlayer, the player stays in Players and is not disposed.
        /// </summary>
        private static void AbandonPlayerInGame(Player p)
        {
            p.LeaveGame();
            p.IsPartyLeader = false;
        }
        /// <summary>
        /// LeaveGame, then Dispose, then removal from the list; callers iterating Players by index
        /// must step back after a removal, as GarbageCollectAbandonedPlayers does.
        /// </summary>
        public void RemovePlayer(Player p)
        {
            p.LeaveGame();
            p.Dispose();
            Players.Remove(p);
        }
        public int SignedInGamersCount
        {
            get
            {
                int r = 0;
                for (int i = 0; i < Players.Count; i++)
                {
                    if (Players[i].IsSignedIn)
                    {
                        r++;
                    }
                }
                return r;
            }
        }
        public void GarbageCollectAbandonedPlayers()
        {
            for (int i = 0; i < Gm.Players.Count; i++)
            {
                Player p = Gm.Players[i];
                if (p.isAbandoned)
                {
                    this.RemovePlayer(p);
                    // Steps back so the element that slid into the freed slot is examined next
                    // instead of being skipped.
                    i--;
                }
            }
        }
        public void session_GameStarted(object sender, GameStartedEventArgs e)
        {
            GameStarted();
        }
        public void session_GameEnded(object sender, GameEndedEventArgs e)
        {
            GameEnded();
        }
        /// <summary>
        /// Runs on every peer but acts only on the one that became host: it makes sure a party
        /// leader exists and, when exactly one player is still in the game, records that player as
        /// winner and announces it.
        /// </summary>
        private void session_HostChanged(object sender, HostChangedEventArgs e)
        {
            if (TheNetworkSession.IsHost)
            {
                Screens.LobbySystemLink.Singelton.EnsurePartyLeader();
                if (Gm.ActivePlayersCount == 1)
                {
                    for (int i = 0; i < Gm.Players.Count; i++)
                    {
                        if (!Gm.Players[i].isLeftGame)
                        {
                            Gm.WinnerGamertagHost = Gm.Players[i].GamerTag;
                            Screens.GameWrapperClient.Singelton.AnnounceWinnerIf(Gm.Players[i]);
                            return;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Ends a running game wrapper, drops players without a gamer, rechecks target sides, then
        /// leaves: from outside a game wrapper to host-or-join with the KickedOut reason, from
        /// inside one to the main menu.
        /// </summary>
        private void session_SessionEnded(object sender, NetworkSessionEndedEventArgs e)
        {
            GameWrapper gw = CurrentScreen as GameWrapper;
            if (gw != null)
            {
                gw.GameEnded();
            }
            for (int i = 0; i < Players.Count; i++)
            {
                if (Players[i].TheGamer == null)
                {
                    Players.RemoveAt(i);
                    i--;
                }
            }
            this.RevalidateAllPlayerTargetSides();
            if (gw == null)
            {
                CurrentScreen.SwitchTo(Screens.HostOrJoin.Singelton, Screens.ScreenBase.ReasonType.KickedOut, this.FindALocalNetworkPlayer());
            }
            else
            {
                CurrentScreen.SwitchTo(MainMenu.Singelton, this.FindALocalNetworkPlayer());
            }
        }


        protected override void UnloadContent()
        {
        }
        #region ThreadedAudioLoop
        #endregion ThreadedAudioLoop
        /// <summary>
        /// Per-frame driver. It shifts the screen-switch flags, pumps the Steam hook and
        /// achievements, and before loading finishes runs only the screen and audio. Afterwards it
        /// refreshes timers unless frozen, pings the host, checks disconnects, updates audio and
        /// announcements, repairs the board, picks the box leader, updates the session, samples
        /// input, handles screenshot keys and updates effects and the board; unless frozen, and
        /// with the guide hidden, it updates AI, players, screens, traffic and GUI events, then
        /// base.Update and UpdateEnd. Exceptions are shown and rethrown wrapped.
        /// </summary>
        protected override void Update(GameTime gameTime)
        {
            ScreenSwitchedLastFrame = ScreenSwitchedThisFrame;
            ScreenSwitchedThisFrame = false;
            NetFacade.SteamLinkHook.SH.Update();
            try
            {
                Gt = gameTime;
                DetourBase.AMgr.Update(false);
                // Before LoadContent completes only DeltaT is refreshed; the other timers and the
                // ping schedule wait for loading to finish.
                if (!finishedLoading)
                {
                    DeltaT = (float)(gameTime.ElapsedGameTime.TotalSeconds);
                    CurrentScreen.Update(false);
                    UpdateAudioEngines();
                    return;
                }
                if (!FreezeFlag)
                {
                    DeltaT = (float)(gameTime.ElapsedGameTime.TotalSeconds);
                    UpdateFPS();
                    ErrorMessageTTL -= DeltaT;
                    TurretRadiusRotation += DeltaT;
                    if (IsPlaying)
                    {
                        TotalSecondsSinceGameStart += DeltaT;
                    }
                }
                // Refreshed every frame, frozen or not, for the timers that must keep running.
                FreezeDeltaT = (float)(gameTime.ElapsedGameTime.TotalSeconds);//DONT FREEZE THIS ONE

                #region WindowTitleDebugInfo
                UpdateWindowTitleDebugInfo();
                #endregion WindowTitleDebugInfo

                #region Link Protocol
                // Uses real time, so pings continue while the game is frozen; the first local
                // human is the sender.
                if (NextPingTime < Gt.TotalRealTime.TotalSeconds)
                {
                    NextPingTime = Gt.TotalRealTime.TotalSeconds + 5.0;
                    Communicators.Communicator.Communicators[(int)Communicators.Ping.Id].TellHost(Gm.ALocalGamer);
                }
                #endregion

                #region GarbageCollectPriorToNextGame
                CheckPlayerDisconnectsAndHostDisconnect();
                #endregion
                #region UpdateAudioEngines
                UpdateAudioEngines();
                #endregion UpdateAudioEngines
                #region AnnouncementPingMemoryTrack
                // While the chat input screen is current, announcement cooldowns and fades stand
                // still.
                if (!Gm.IsKeyboardOff) 
                {
                    // The keys are copied because entries are removed inside the loop, which would
                    // invalidate a live enumeration of the dictionary.
                    string[] keyCopy = new string[AnnouncementRepeatTimeLimitTimer.Count];
                    AnnouncementRepeatTimeLimitTimer.Keys.CopyTo(keyCopy, 0);
                    foreach (string s in keyCopy)
                    {
                        AnnouncementRepeatTimeLimitTimer[s] -= Detour.FreezeDeltaT;
                        if (AnnouncementRepeatTimeLimitTimer[s] <= 0.0f)
                        {
                            AnnouncementRepeatTimeLimitTimer.Remove(s);
                        }
                        
                    }
                    #region UpdateAnnouncementPositionAndFades
                    UpdateAnnouncementPositionAndFades();
                    #endregion UpdateAnnouncementPositionAndFades
                }
                #endregion AnnouncementPingMemoryTrack

                // Repeats each check while it returns true, at most 20 calls per frame, which
                // bounds the work spent on board repair in a single frame.
                for (int i = 0; i < 20; i++)
                {
                    if (!Sc.EnsureConnectedOwnership())
                    {
                        break;
                    }
                }
                for (int i = 0; i < 20; i++)
                {
                    if (!Sc.EnsureValidRoadConnectivity())
                    {
                        break;
                    }
                }
                Sc.ValidateGaragesAndMines();
                // The first local player in list order becomes box leader and every later local
                // player is cleared; remote players are not touched.
                bool foundLeaderOrKeyboardRight = false;
                foreach (Player p in Players)
                {
                    if (p.IsLocal)
                    {
                        if (!foundLeaderOrKeyboardRight)
                        {
                            p.IsBoxLeader = true;
                            foundLeaderOrKeyboardRight = true;
                        }
                        else
                        {
                            p.IsBoxLeader = false;
                        }
                    }
                }
                if (IsNetworkSessionActive)
                {
                    this.TheNetworkSession.Update();
                }

                // Input is sampled here, after the session update and before the screenshot keys
                // and screen updates read CurrentKeyboardState.
                UpdateBegin();

                #region 3DScreenshotCat
                if (IsKeyboardPressed(Microsoft.Xna.Framework.Input.Keys.F7))
                {
                    XBase = Mouse.GetState().X;
                    YBase = Mouse.GetState().Y;
                }

                // In photo mode O toggles the screenshot flag and P the cone flag, each only on
                // the press edge; F11 below toggles the screenshot flag in any mode.
                if (PhotoMode == true)
                {
                    if (CurrentKeyboardState.IsKeyDown(Keys.O) && LastKeyboardState.IsKeyUp(Keys.O))
                    {
                        ScreenshotFlag = !ScreenshotFlag;
                    }
                }

                if (PhotoMode == true)
                {
                    if (CurrentKeyboardState.IsKeyDown(Keys.P) && LastKeyboardState.IsKeyUp(Keys.P))
                    {
                        ScreenshotConeFlag = !ScreenshotConeFlag;
                    }
                }

                if (CurrentKeyboardState.IsKeyDown(Keys.F11) && LastKeyboardState.IsKeyDown(Keys.F11) == false)
                {
                    ScreenshotFlag = !ScreenshotFlag;
                }
                #endregion 3DScreenshotCat

                if (Sc.TheCrease != null)
                {
                    Sc.TheCrease.Update();
                }
                if (Sc.TheRightActor != null)
                {
                    Sc.TheRightActor.Update();
                }
                // Shaders and particles stop animating once a winner exists while a game wrapper
                // is current; exceptions from them are ignored.
                if (!Gm.HasWinner || !(CurrentScreen is GameWrapper))
                {
                    try
                    {
                        Shader.Update(DeltaT);
                        ParticleEffect.Update(DeltaT);
                    }
                    catch
                    {

                    }
                }
                Sc.Update();
                if (!FreezeFlag)
                {
                    #region Gamer
                    // Player, screen, network-event and input updates run only when the guide
                    // overlay is hidden, on the splash screen, or when a live session has remote
                    // gamers, so a networked game keeps running under the overlay.
                    if (!TheGuide.IsVisible || CurrentScreen == Screens.Splash.Singelton || (IsNetworkSessionActive && this.TheNetworkSession.GetRemoteGamers().Count > 0))
                    {
                        if (Gm.IsTurretDefense)
                        {
                            TowerAI.Update();
                        }
                        for (int i = 0; i < Players.Count; i++)
                        {
                            Player p = Players[i];
                            // The argument is false on the client game wrapper, the editor and the
                            // chat input screen, and true on every other screen.
                            p.Update(CurrentScreen != Screens.GameWrapperClient.Singelton && CurrentScreen != Screens.GameWrapperEditor.Singelton && CurrentScreen != Screens.ChatInput.Singelton);
                        }
                        #region C: ^W^ /
                        // A previous screen that is not yet hidden keeps updating with true as its
                        // argument; its exceptions are ignored.
                        if (PreviousScreen != null && PreviousScreen.GetState() != Screens.Elements.Element.State.Hidden)
                        {
                            try
                            {
                                PreviousScreen.Update(true);
                            }
                            catch
                            {

                            }
                        }
                        #endregion C: ^W^ /
                        #region NetworkStream
                        ProcessNetworkEvents();
                        #endregion NetworkStream
                        #region Main Screen Update
                        // Network traffic is processed before the screen update, and the GUI event
                        // is dispatched last, after the screen has updated.
                        CurrentScreen.Update(false);
                        #endregion Main Screen Update
                        #region inputs
                        DispatchEvents();
                        #endregion inputs
                    }
                    #endregion Gamer
                    base.Update(gameTime);
                }
                UpdateEnd();
            }
            catch (Exception ex)
            {
                // The assembly's build number is treated as days and its revision as two-second
                // units after a fixed base date, giving a build timestamp shown with the message;
                // the rethrow keeps the original exception as InnerException.
                System.Version v = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
                DateTime d1 = new DateTime(2000, 1, 1);
                DateTime d2 = d1.AddDays(v.Build);
                DateTime d3 = d2.AddSeconds(v.Revision * 2);
                System.Windows.Forms.MessageBox.Show(d3.ToShortDateString() + " " + d3.ToShortTimeString() + " Exception: " + ex.Message);
                System.Windows.Forms.MessageBox.Show(ex.StackTrace.ToString());
                if (ex.InnerException != null)
                {
                    System.Windows.Forms.MessageBox.Show(ex.InnerException.Message);
                    System.Windows.Forms.MessageBox.Show(ex.InnerException.StackTrace.ToString());
                }
                throw new Exception("Rethrow ", ex);
            }
        }
        #region CloseGamePreserveMemory
        /// <summary>
        /// Runs only during a non-tutorial game. On the leader box it broadcasts PlayerLeft for
        /// each human still in the game whose last ping is more than 15 real seconds old and resets
        /// that ping time, so the broadcast repeats at most every 15 seconds. Elsewhere it marks
        /// party leaders silent for more than 8 seconds as left and, when no live human leader
        /// remains, promotes the remaining human with the greatest gamertag to party leader and
        /// Steam game host.
        /// </summary>
        void CheckPlayerDisconnectsAndHostDisconnect()
        {
            if (!Gm.IsTutorial && IsPlaying)
            {
                if (IsLeaderBox)
                {
                    for (int i = 0; i < Players.Count; i++)
                    {
                        Player p = Gm.Players[i];
                        if (!p.isLeftGame && !p.IsAI)
                        {
                            TimeSpan tls = Gt.TotalRealTime;
                            double lastping = tls.TotalSeconds - p.LastPingTime;
                            if (lastping > 15)
                            {
                                Communicators.Communicator.Communicators[(int)Communicators.PlayerLeft.Id].Broadcast(p);
                                p.LastPingTime = Detour.Gt.TotalRealTime.TotalSeconds;
                            }
                        }
                    }
                    return;
                }
                // Stops at the first live human leader, so leaders after it in the list are not
                // timed out during this frame.
                bool allLocalHostsDisconnected = true;
                for (int i = 0; i < Players.Count; i++)
                {
                    Player p = Gm.Players[i];
                    if (p.IsPartyLeader)
                    {
                        if ((Gt.TotalRealTime.TotalSeconds - p.LastPingTime) > 8.0)
                        {
                            //takeover needed.
                            p.isLeftGame = true;
                        }
                    }
                    if (p.IsPartyLeader && !p.isLeftGame && !p.IsAI)
                    {
                        allLocalHostsDisconnected = false;
                        break;
                    }
                }
                if (allLocalHostsDisconnected)
                {
                    Player q = null;
                    for (int i = 0; i < Gm.Players.Count; i++)
                    {
                        Player p = Gm.Players[i];
                        if (!p.isLeftGame && !p.IsAI)
                        {
                            // Keeps the greatest gamertag by CompareTo, so between alpha and bravo
                            // it picks bravo; the choice depends only on the player list, so peers
                            // holding the same list pick the same player.
                            if (q == null || q.GamerTag.CompareTo(p.GamerTag) < 0)
                            {
                                q = p;
                            }
                        }
                    }
                    if (q != null)
                    {
                        // The chosen player's gamer must be a SteamGamer for its Steam id to
                        // become the host id.
                        NetFacade.SteamLinkHook.SteamGameHostID = ((q.TheGamer as NetFacade.SteamGamer).SteamID);
                        q._isPartyLeader = true;
                    }
                }
            }
        }
        #endregion CloseGamePreserveMemory

        /// <summary>
        /// Ages announcements and drifting text by FreezeDeltaT, 32 times slower while a lobby
        /// screen is current, so a five-second announcement lasts 160 seconds there. Expired items
        /// are removed with the index stepped back. Surviving drifting items move right by 1.9 and
        /// up by 0.7 times their speed factor per call, and the factor grows by its acceleration up
        /// to velMulMax; the motion is per frame, not per second.
        /// </summary>
        public void UpdateAnnouncementPositionAndFades()
        {
            for (int i = 0; i < Announcements.Count; i++)
            {
                if (Gm.CurrentScreen is LobbyBase)
                {
                    Announcements[i].TimeToLive -= Detour.FreezeDeltaT / 32;
                }
                else
                {
                    Announcements[i].TimeToLive -= Detour.FreezeDeltaT;
                }
                if (Announcements[i].TimeToLive <= 0.0f)
                {
                    Announcements.RemoveAt(i);
                    i--;
                }
            }
            for (int i = 0; i < DriftingText.Count; i++)
            {
                if (Gm.CurrentScreen is LobbyBase)
                {
                    DriftingText[i].TimeToLive -= Detour.FreezeDeltaT / 32;
                }
                else
                {
                    DriftingText[i].TimeToLive -= Detour.FreezeDeltaT;
                }
                if (DriftingText[i].TimeToLive <= 0.0f)
                {
                    DriftingText.RemoveAt(i);
                    i--;
                }
                else
                {
                    AnnouncementItem ai = DriftingText[i];
                    ai.floatX += ai.velMul * 1.9f;
                    ai.floatY -= ai.velMul * 0.7f;
                    ai.velMul += ai.velMulAccel;
                    if (ai.velMul > ai.velMulMax)
                    {
                        ai.velMul = ai.velMulMax;
                    }
                }
            }
        }
        #region fpsCountRegion
        /// <summary>
        /// Counts frames and, once more than one second has accumulated, publishes the frame and
        /// batch counts and restarts both. The timer is reset to zero rather than reduced by one,
        /// so the excess is dropped and each window lasts slightly over a second.
        /// </summary>
        static void UpdateFPS()
        {
            FPSTimer += DeltaT;
            FPSCounter++;
            if (FPSTimer > 1.0f)
            {
                FPSTimer = 0.0f;
                FPSLastCount = FPSCounter;
                FPSCounter = 0;
                BatchLastCount = BatchCounter;
                BatchCounter = 0;
            }
        }
        #endregion fpsCountRegion
        /// <summary>
        /// Builds at most one GUIEvent per frame for the current screen. With the mouse enabled the
        /// position is converted to virtual coordinates and the code chosen by priority: a new
        /// left, right or middle click, then a held button as a drag, then movement. Local humans
        /// then override it, MenuAction giving ActionPressed and otherwise Escape giving Escape,
        /// with a later player in the list overwriting an earlier one; nothing is sent while the
        /// code is None.
        /// </summary>
        private void DispatchEvents()
        {
            if (IsNoDispatch)
            {
                return;
            }
            // Swallows exactly one frame of dispatch and re-arms normal dispatch for the next
            // frame.
            if (EventAlreadyTaken)
            {
                EventAlreadyTaken = false;
                return;
            }
            GUIEvent evt = new GUIEvent();
            evt.Code = GUIEventCode.None;
            evt.IsMouseValid = false;
            if (UseMouse)
            {
                evt.MouseX = DrawContext.PixelsToVirtualX(CurrentMouseState.X);
                evt.MouseY = DrawContext.PixelsToVirtualY(CurrentMouseState.Y);
                evt.IsMouseValid = true;
                if (CurrentMouseState.LeftButton == ButtonState.Pressed && LastMouseState.LeftButton == ButtonState.Released)
                {
                    evt.Code = GUIEventCode.LeftMouseClick;
                }
                else if (CurrentMouseState.RightButton == ButtonState.Pressed && LastMouseState.RightButton == ButtonState.Released)
                {
                    evt.Code = GUIEventCode.RightMouseClick;
                }
                else if (CurrentMouseState.MiddleButton == ButtonState.Pressed && LastMouseState.MiddleButton == ButtonState.Released)
                {
                    evt.Code = GUIEventCode.MiddleMouseClick;
                }
                else if (CurrentMouseState.LeftButton == ButtonState.Pressed)
                {
                    evt.Code = GUIEventCode.LeftMouseDrag;
                }
                else if (CurrentMouseState.RightButton == ButtonState.Pressed)
                {
                    evt.Code = GUIEventCode.RightMouseDrag;
                }
                else if (CurrentMouseState.MiddleButton == ButtonState.Pressed)
                {
                    evt.Code = GUIEventCode.MiddleMouseDrag;
                }
                else if (MouseMoved)
                {
                    evt.Code = GUIEventCode.MouseMoved;
                }
            }
            for (int pi = 0; pi < Players.Count; pi++)
            {
                Player p = Players[pi];
                if (p.IsAI || !p.IsLocal)
                {
                    continue;
                }
                else if (p.IsPressed(KeyBinding.BindingCode.MenuAction))
                {
                    evt.Code = GUIEventCode.ActionPressed;
                }
                else if (p.IsPressed(KeyBinding.BindingCode.Escape))
                {
                    evt.Code = GUIEventCode.Escape;
                }
            }
            if (evt.Code != GUIEventCode.None)
            {
                CurrentScreen.TakeGUIEvent(evt);
            }
        }
        /// <summary>
        /// Clears presses of local humans and copies the keyboard snapshot into the last one, so
        /// IsKeyboardPressed stays false until a key is released and pressed again.
        /// </summary>
        public void ClearAllPlayersButtons()
        {
            for (int i = 0; i < Players.Count; i++)
            {
                Player p = Players[i];
                if (p.IsAI || !p.IsLocal)
                {
                    continue;
                }
                Players[i].ClearPresses();
            }
            this.LastKeyboardState = this.CurrentKeyboardState;
        }
        /// <summary>
        /// Sets the window caption to the plain game name every frame; failures are ignored.
        /// </summary>
        private void UpdateWindowTitleDebugInfo()
        {
            try
            {
                this.Window.Title = "DETOUR";
            }
            catch
            {
            }
        }
        #region NetworkEvent
        /// <summary>
        /// Each local gamer of a live session gets its incoming traffic processed by the
        /// communicators.
        /// </summary>
        public void ProcessNetworkEvents()
        {
            if (this.IsNetworkSessionActive)
            {
                foreach (IGamer g in this.TheNetworkSession.GetLocalGamers())
                {
                    Communicators.Communicator.ProcessNetworkTraffic(g);
                }
            }
        }
        public bool IsNetworkSessionActive { get { return (TheNetworkSession != null && TheNetworkSession.IsAlive); } }

        #endregion NetworkEvent
        #region XACT
        /// <summary>
        /// Updates the music engine, starts the queued cue once the current one has stopped,
        /// updates the action effects engine, then advances every tracked SfxItem. A queued cue
        /// starts only when a current cue exists and has stopped.
        /// </summary>
        public void UpdateAudioEngines()
        {
            if (this.TheAudioEngine != null)
            {
                this.TheAudioEngine.Update();

                if (CurrentMusicCue != null && CurrentMusicCue.IsStopped)
                {
                    if (NextMusicCue != null)
                    {
                        CurrentMusicCue = NextMusicCue;
                        NextMusicCue = null;
                        CurrentMusicCue.Play();
                    }
                }
            }
            if (SfxActions != null)
            {
                if (SfxActions.TheAudioEngine != null)
                {
                    SfxActions.TheAudioEngine.Update();
                }
            }
            Sfx.SfxItem.UpdateAll();
        }
        #endregion XACT
        #region UpdateParadigm
        /// <summary>
        /// Samples input for the frame. Without gamepads both pad snapshots are blanked; otherwise,
        /// unless inputs are disabled, each pad is read and, when a D-pad direction is held in both
        /// this and the last frame, the D-pad is rebuilt with only that direction, tested in the
        /// order down, up, left, right. Keyboard and mouse follow, then focus-regain handling,
        /// per-player and screen UpdateBegin, and the 3D background update.
        /// </summary>
        private void UpdateBegin()
        {
            if (Player.NoGamePad)
            {
                for (int i = 0; i < PadState.Length; i++)
                {
                    PadState[i] = BlankGamePadState;
                    PadStateLast[i] = BlankGamePadState;
                }
            }
            if (!Player.NoGamePad && !DisableInputs)
            {
                for (int i = 0; i < PadState.Length; i++)
                {
                    PadState[i] = GamePad.GetState((PlayerIndex)i);
                    GamePadThumbSticks thumbSticks = Gm.PadState[i].ThumbSticks;
                    GamePadTriggers triggers = Gm.PadState[i].Triggers;
                    GamePadDPad dPad = Gm.PadState[i].DPad;
                    GamePadButtons buttons = Gm.PadState[i].Buttons;
                    // Example: holding down and right across two frames gives a D-pad with only
                    // down pressed; a direction pressed for the first frame keeps the raw D-pad.
                    if (this.PadStateLast[i].DPad.Down == ButtonState.Pressed && Gm.PadState[i].DPad.Down == ButtonState.Pressed)
                    {
                        dPad = new GamePadDPad(ButtonState.Released, ButtonState.Pressed, ButtonState.Released, ButtonState.Released);
                    }
                    else if (Gm.PadStateLast[i].DPad.Up == ButtonState.Pressed && Gm.PadState[i].DPad.Up == ButtonState.Pressed)
                    {
                        dPad = new GamePadDPad(ButtonState.Pressed, ButtonState.Released, ButtonState.Released, ButtonState.Released);
                    }
                    else if (Gm.PadStateLast[i].DPad.Left == ButtonState.Pressed && Gm.PadState[i].DPad.Left == ButtonState.Pressed)
                    {
                        dPad = new GamePadDPad(ButtonState.Released, ButtonState.Released, ButtonState.Pressed, ButtonState.Released);
                    }
                    else if (Gm.PadStateLast[i].DPad.Right == ButtonState.Pressed && Gm.PadState[i].DPad.Right == ButtonState.Pressed)
                    {
                        dPad = new GamePadDPad(ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Pressed);
                    }
                    Gm.PadState[i] = new GamePadState(thumbSticks, triggers, buttons, dPad);
                }
            }
            if (!DisableInputs)
            {
                if (UseKeyboard)
                {
                    this.CurrentKeyboardState = Keyboard.GetState();
                }

                if (UseMouse)
                {
                    // Clamps the pointer to the client area in full screen. It tests
                    // CurrentMouseState before the new sample below, so it acts on last frame's
                    // position and the clamped position shows up in the next sample.
                    if (Gm.IsFullScreen && Gm.IsActive)
                    {
                        if (CurrentMouseState.X < 0)
                        {
                            Mouse.SetPosition(0, CurrentMouseState.Y);
                        }
                        if (CurrentMouseState.Y < 0)
                        {
                            Mouse.SetPosition(CurrentMouseState.X, 0);
                        }
                        if (CurrentMouseState.X >= (Window.ClientBounds.Width))
                        {
                            Mouse.SetPosition(Window.ClientBounds.Width - 1, CurrentMouseState.Y);
                        }
                        if (CurrentMouseState.Y >= Window.ClientBounds.Height)
                        {
                            Mouse.SetPosition(CurrentMouseState.X, Window.ClientBounds.Height - 1);
                        }
                    }
                    // While the window is inactive the mouse snapshot is not refreshed, so the
                    // previous state stays current.
                    if (base.IsActive)
                    {
                        CurrentMouseState = Mouse.GetState();
                        MouseMoved = (CurrentMouseState.X != LastMouseState.X || CurrentMouseState.Y != LastMouseState.Y);
                    }
                }
            }

            // On regaining focus the last mouse state is made equal to the current one so a click
            // that focused the window is not seen as a new press, and local players must release
            // all buttons before input counts.
            if (JustWentActive())
            {
                LastMouseState = CurrentMouseState;
                ForceAllPlayersToWaitForClearMouseButtons();
                ForceAllPlayersToWaitForClearControllerButtons();
                MouseMoved = false;
            }
            #region SpriteBatch
            #endregion SpriteBatch
            foreach (Player p in Players)
            {
                p.UpdateBegin();
            }
            CurrentScreen.UpdateBegin();
            if (CurrentScreen.Use3DBackground)
            {
                if (Screens.MenuBackground.Singleton != null)
                {
                    Screens.MenuBackground.Singleton.Update();
                }
            }
            // During the startup countdown of a game that is not single-player, controller input
            // is held off every frame until buttons are released.
            if (Gm.IsInStartupCountdown && !Sc.Singleplayer)
            {
                ForceAllPlayersToWaitForClearControllerButtons();
            }
        }

        /// <summary>
        /// Must run after everything that compares current and last input: it copies pads, keyboard
        /// and mouse into their last snapshots, runs the per-player and screen end hooks and
        /// records focus for JustWentActive.
        /// </summary>
        private void UpdateEnd()
        {
            for (int i = 0; i < PadState.Length; i++)
            {
                PadStateLast[i] = PadState[i];
            }
            this.LastKeyboardState = this.CurrentKeyboardState;
            this.LastMouseState = this.CurrentMouseState;
            foreach (Player p in Players)
            {
                p.UpdateEnd();
            }
            CurrentScreen.UpdateEnd();
            WasActiveLastFrame = IsActive;

        }
        public bool JustWentActive()
        {
            return IsActive && !WasActiveLastFrame;
        }
        #endregion UpdateParadigm
        #region Draw
        /// <summary>
        /// Clears to the renderer colour, draws the 3D menu background when the screen uses it and
        /// the achievement overlay, then the current screen in its own sprite batch with talking
        /// indicators during play. Prompts, error expiry, announcements, debug text, base.Draw,
        /// minimaps, script overlay, software cursor, FPS numbers, the 80-percent guide and the F12
        /// screenshot follow in that order.
        /// </summary>
        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Renderer.GrClearColor);
            if (CurrentScreen.Use3DBackground)
            {
                if (Screens.MenuBackground.Singleton != null)
                {
                    Screens.MenuBackground.Singleton.DrawMenu3DBackgroundScreen();
                }
            }
            DetourBase.AMgr.Draw(false);
            #region SpriteRender
            // With the screenshot flag set outside play and editing, every 2D layer is skipped and
            // only base.Draw runs.
            if (ScreenshotFlag == true && !(IsPlaying || (IsEditing == true)))
            {
                base.Draw(gameTime);
                return;
            }
            BeginDrawDefault("CurrentScreen");
            #region Screens
            CurrentScreen.Draw(false);
            if (IsNetworkSessionActive && TheNetworkSession.IsPlayingState)
            {
                Screens.GameWrapperClient.Singelton.DrawPlayersTalking();
            }
            #endregion Screens
            #region Memory
            #endregion Memory UNDERINVESTIGATION
            #region Screenshot 3DScreenshotCat
            // Holding O closes the screen batch and returns, skipping prompts, announcements,
            // base.Draw, minimaps, cursor and screenshot saving for that frame.
            if (Detour.Gm.CurrentKeyboardState.IsKeyDown(Keys.O) == true)
            {
                EndDrawDefault();
                return;
            }
            #endregion Screenshot 3DScreenshotCat
            #region Prev
            if (PreviousScreen == CurrentScreen)
            {
                PreviousScreen = null;
            }
            #endregion Prev
            #region Prompt
            ScreenBase.DrawPromptButtons((float)(Gt.ElapsedGameTime.TotalMilliseconds));
            #endregion Prompt
            #region ErrorMessage
            if (ErrorMessage != null && ErrorMessageTTL <= 0.0f)
            {
                ErrorMessage = null;
            }
            #endregion ErrorMessage
            EndDrawDefault();
            #region Announcements
            // Announcements are hidden once a winner exists, while the game is hard paused unless
            // chatting, and while the screenshot flag is set.
            if (Gm.HasWinner == false)
            {
                if (!IsGameHardPaused || Gm.CurrentScreen == (Screens.ChatInput.Singelton))
                {
                    if (!ScreenshotFlag)
                    {
                        DrawAnnouncements();
                    }
                }
            }
            #endregion Announcements
            #region AILogStrings
            if (AIRule.AILogStrings.Count > 0)
            {
                BeginDrawDefault("AI Rules Debug");
                int y = 50;
                // Each line is drawn in black at offsets 0 and 2 and in white at offset 1, giving
                // a dark outline; lines start at 50 and are 15 pixels apart.
                foreach (String s in AIRule.AILogStrings)
                {
                    TheSpriteBatch.DrawString(Font12, s, new Vector2(50, y), Color.Black);
                    TheSpriteBatch.DrawString(Font12, s, new Vector2(52, y + 2), Color.Black);
                    TheSpriteBatch.DrawString(Font12, s, new Vector2(51, y + 1), Color.White);
                    y += 15;
                }
                EndDrawDefault();
            }
            #endregion AILogStrings
            #region SteamMessages
            if (NetFacade.SteamLinkHook.SH.SteamMessageQueue.Count > 0)
            {
                BeginDrawDefault("Steam Debug");
                // Trims the message queue to 35 entries by removing from the end.
                while (NetFacade.SteamLinkHook.SH.SteamMessageQueue.Count > 35)
                {
                    NetFacade.SteamLinkHook.SH.SteamMessageQueue.RemoveLast();
                }
                EndDrawDefault();
            }
            #endregion SteamMessages
            #endregion SpriteRender
            #region Base/All3DRender
            base.Draw(gameTime);
            #endregion 3DRender
            #region minpkmaps
            BeginDrawDefault("minpmaps");
            for (int i = 0; i < Players.Count; i++)
            {
                Player p = Players[i];
                if (p.IsAI || !p.IsLocal)
                {
                    continue;
                }
                // Minimaps are drawn only on the client game wrapper or editor, for local humans
                // holding the right shoulder button or the minimap binding.
                if (CurrentScreen == Screens.GameWrapperClient.Singelton || CurrentScreen == Screens.GameWrapperEditor.Singelton)
                {
                    if (p.IsButtonHeld(Buttons.RightShoulder) || p.IsHeld(KeyBinding.BindingCode.ViewMinimap))
                    {
                        p.DrawMinimapIf();
                    }
                }
            }
            if (Sc.TheScript != null)
            {
                Sc.TheScript.Draw();
            }
            if (UseMouse)
            {
                // When the hardware cursor is hidden, a 30 by 36 cursor texture is drawn at the
                // mouse position, taken one pixel higher and converted to virtual coordinates.
                if (IsMouseVisible == false)
                {
                    ScreenDrawer.Draw(DrawContext, MouseCursor, new Rectangle(DrawContext.PixelsToVirtualX(Mouse.GetState().X), DrawContext.PixelsToVirtualY(Mouse.GetState().Y - 1), 30, 36), Color.White);
                }
            }
            if (ShowFPS)
            {
                // The text cache is switched off while the frequently changing FPS, batch and
                // memory numbers are drawn, then switched back on.
                StringDraw._useTextCache = false;
                #region Lol
                DrawStringInCurrentBatch(Font18, 400, 700, FPSLastCount.ToString());
                DrawStringInCurrentBatch(Font18, 400, 740, BatchLastCount.ToString());
                DrawStringInCurrentBatch(Font18, 400, 780, GC.GetTotalMemory(false).ToString());
                #endregion lol
                StringDraw._useTextCache = true;
            }

            EndDrawDefault();

            DrawEightyPercentIf();
            #endregion minpkmaps
            #region SaveScreenshot
            // Passes whether F12 is held this frame; whether a file is written is decided inside
            // ScreenshotUtility.
            ScreenshotUtility.SaveScreenshot(Detour.Gm.GraphicsDevice, Detour.Gm.CurrentKeyboardState.IsKeyDown(Keys.F12));
            #endregion SaveScreenshot
        }
        #endregion Draw
        /// <summary>
        /// Draws a 2 by 2 red mark at the mouse and a red outline inset by 10 percent of the screen
        /// on each side; on 1920 by 1080 the outline is 1536 by 864 at 192, 108.
        /// </summary>
        private void DrawEightyPercentIf()
        {
            if (EightyPercentFlag)
            {
                FillRect(DrawContext, new Rectangle(Mouse.GetState().X, Mouse.GetState().Y, 2, 2), Color.Red);
                int xMod = (int)(ScreenRect.Width * 0.1f);
                int yMod = (int)(ScreenRect.Height * 0.1f);
                DrawRect(DrawContext, new Rectangle(xMod, yMod, ScreenRect.Width - (2 * xMod), ScreenRect.Height - (2 * yMod)), Color.Red, 0);
            }
        }
        /// <summary>
        /// Draws the newest announcement first at virtual y 900 and each older one 25 lower, so
        /// three items sit at 900, 925 and 950. Only the first item drawn with a board location or
        /// vehicle gets the key prefix. Drifting text is drawn only during play, after the
        /// first-item flag is reset.
        /// </summary>
        public void DrawAnnouncements()
        {
            int spacing = 25, y = 900;

            bool showedLBSymbol = false;
            for (int i = Announcements.Count - 1; i >= 0; i--)
            {
                AnnouncementItem ai = Announcements[i];
                showedLBSymbol = DrawSingleAnnouncement(y, showedLBSymbol, ai);

                y += spacing;
            }

            DriftingTextFirstItemDrew = false;
            if (Gm.IsPlaying)
            {
                foreach (AnnouncementItem ai in this.DriftingText)
                {
                    DrawSingleAnnouncement(ai);
                }
            }
        }
        #region SingleAnnouncement
        /// <summary>
        /// Fades over the last second of life, alpha being TimeToLive capped at 1, and draws the
        /// bar and the text in separate sprite batches. With a location or vehicle and no prefix
        /// shown yet, the text gets [SPACE] on PC at x 700, or [LB] shifted 90 left otherwise; the
        /// return value tells the caller whether a prefix has now been shown.
        /// </summary>
        private bool DrawSingleAnnouncement(int y, bool showedLBSymbol, AnnouncementItem ai)
        {
            float highlightFlash = (ai.TimeToLive > 1.0f ? 1.0f : ai.TimeToLive);         //this is the fade out effect
            BeginDrawDefault("announement background");
            ScreenDrawer.Draw(DrawContext, ButtonBarMiddle, new Vector2(500, y + 1), new Color(1f, 1f, 1f, highlightFlash));

            EndDrawDefault();
            int x = 700;
            if ((ai.BoardLocation.X >= 0 || ai.TheVehicle != null) && !showedLBSymbol)
            {
                int _spaceposition = 90;
                string spacebarSymbol;
                if (IsPC)
                {
                    spacebarSymbol = "[SPACE] ";
                    _spaceposition = 0;
                }
                else
                {
                    spacebarSymbol = "[LB]";
                }
                var v = new Vector4(1f, 1f, 1f, highlightFlash);
                DrawStringInOwnBatch(DrawContext, Font18, x - _spaceposition, y, new Color(v), spacebarSymbol + ai.FormatText(v, highlightFlash, false));
                showedLBSymbol = true;
            }
            else
            {
                var v = new Vector4(1f, 1f, 1f, highlightFlash);
                DrawStringInOwnBatch(DrawContext, Font18, x, y, new Color(v), ai.FormatText(v, highlightFlash, false));
            }
            return showedLBSymbol;
        }
        #endregion SingleAnnouncement
        #region DrawingText
        /// <summary>
        /// Full alpha above four seconds of life, then a linear fade, so two seconds left gives
        /// 0.5. Only the first drifting item of a pass gets the 500 by 40 bar, 50 left of and 3
        /// below its position; the text is drawn 2 pixels right and down of floatX, floatY in
        /// Font24Bold.
        /// </summary>
        private void DrawSingleAnnouncement(AnnouncementItem ai)
        {
            float highlightFlash = ai.TimeToLive > 4.0f ? 1.0f : ai.TimeToLive / 4.0f;
            float red =   1.0f;
            float green = 1.0f;
            float blue =  1.0f;
            if (!DriftingTextFirstItemDrew)
            {
                DriftingTextFirstItemDrew = true;
                BeginDrawDefault("announement background");
                ScreenDrawer.Draw(DrawContext, ButtonBarMiddle, new Rectangle((int)ai.floatX - 50, (int)ai.floatY + 3, 500, 40), new Color(1f, 1f, 1f, highlightFlash));
                EndDrawDefault();
            }
            var v = new Vector4(red, green, blue, highlightFlash);
            DrawStringInOwnBatch(DrawContext, Font24Bold, (int)(ai.floatX + 2f), (int)(ai.floatY + 2f), new Color(v), ai.FormatText(v, highlightFlash, false));
        }
        #endregion DrawingText
        /// <summary>
        /// Always shows the message for three seconds; with logging on it is also appended to
        /// log.txt in the working directory.
        /// </summary>
        public void LogMessage(string mes)
        {
            ErrorMessage = mes;
            ErrorMessageTTL = 3.0f;
            if (DoLogging == true)
            {
                File.AppendAllText("log.txt", mes + "\n");
            }
        }
        /// <summary>
        /// Does nothing unless logging is on; then it shows the message and stack trace for five
        /// seconds and appends them to log.txt.
        /// </summary>
        public void LogMessage(Exception e)
        {
            if (DoLogging == true)
            {
                ErrorMessage =(e.Message + "\n" + e.StackTrace.ToString() + "\n");
                ErrorMessageTTL = 5.0f;
                File.AppendAllText("log.txt", ErrorMessage + "\n");
            }
        }
        /// <summary>
        /// Ends the batch only when one is recorded as open, so it may be called whether or not a
        /// batch is open.
        /// </summary>
        internal void EndDrawDefault()
        {
            if (this.SpriteBatchOwner != string.Empty)
            {
                TheSpriteBatch.End();
                this.SpriteBatchOwner = string.Empty;
            }
        }
        /// <summary>
        /// Closes any open batch first, so a batch is never begun inside another; counts the batch
        /// for the FPS overlay and records the owner, which must be non-empty for EndDrawDefault to
        /// close it later.
        /// </summary>
        internal void BeginDrawDefault(string spriteBatchOwner)
        {
            EndDrawDefault();
            BatchCounter++;
            SpriteBatchOwner = spriteBatchOwner;
            TheSpriteBatch.Begin();
        }

        /// <summary>
        /// Delegates to the first local human, so it shares ALocalGamer's process exit when none
        /// exists.
        /// </summary>
        public Point CoinsOdoLocation()
        {
            return ALocalGamer.CoinsOdoLocation();
        }
        /// <summary>
        /// Saves the current viewport in LastViewport, then installs one with the rectangle's
        /// position and size and all other fields unchanged; a second push overwrites the saved
        /// viewport.
        /// </summary>
        public void PushViewport(Rectangle r)
        {
            LastViewport = Gm.GraphicsDevice.Viewport;
            Viewport v = LastViewport;
            v.X = r.X;
            v.Y = r.Y;
            v.Width = r.Width;
            v.Height = r.Height;
            Gm.GraphicsDevice.Viewport = v;
        }

        #region j:GL/GLd3d/XnaGraphics
        public void FillRect(ScreenDrawContext sdc, Rectangle r, Color c)
        {
            FillRect(sdc, r, c, c, c, c);
        }

        /// <summary>
        /// Vertical gradient: the top corners get topc and the bottom corners bottomc.
        /// </summary>
        public void FillRect(ScreenDrawContext sdc, Rectangle r, Color topc, Color bottomc)
        {
            FillRect(sdc, r, topc, topc, bottomc, bottomc);
        }

        /// <summary>
        /// Shared scratch buffer sized for the nine points of DrawRoundRect; each helper below
        /// overwrites its front before drawing.
        /// </summary>
        VertexPositionColor[] fillrect_vertices = new VertexPositionColor[9];

        /// <summary>
        /// Converts the virtual rectangle to pixels, maps the corners to clip space and draws a
        /// two-triangle strip in the order upper-left, upper-right, lower-left, lower-right, which
        /// covers the quad. Culling is disabled, so the winding left by the Y flip does not hide
        /// either triangle.
        /// </summary>
        public void FillRect(ScreenDrawContext sdc, Rectangle rect, Color ulc, Color urc, Color llc, Color lrc)
        {
            Rectangle r = sdc.ToPixels(rect);
            GraphicsDevice.VertexDeclaration = positionColorVertexDeclaration;
            GraphicsDevice.RenderState.CullMode = CullMode.None;

            // Create a list of vertiies that make up the shape.
            float z = 0f;
            fillrect_vertices[0] = new VertexPositionColor(new Vector3(ScreenToVertexX(r.X), ScreenToVertexY(r.Y), z), ulc);
            fillrect_vertices[1] = new VertexPositionColor(new Vector3(ScreenToVertexX(r.X + r.Width), ScreenToVertexY(r.Y), z), urc);
            fillrect_vertices[2] = new VertexPositionColor(new Vector3(ScreenToVertexX(r.X), ScreenToVertexY(r.Y + r.Height), z), llc);
            fillrect_vertices[3] = new VertexPositionColor(new Vector3(ScreenToVertexX(r.X + r.Width), ScreenToVertexY(r.Y + r.Height), z), lrc);

            // Draw the vertiies as a triangle strip.
            defaultEffect.Begin();
            foreach (EffectPass pass in defaultEffect.CurrentTechnique.Passes)
            {
                pass.Begin();
                GraphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleStrip, fillrect_vertices, 0, 2);
                pass.End();
            }
            defaultEffect.End();
        }

        /// <summary>
        /// Draws an outline as a closed line strip of five points, the last repeating the first,
        /// giving four segments inset by the given number of pixels on every side.
        /// </summary>
        public void DrawRect(ScreenDrawContext sdc, Rectangle rect, Color c, int inset)
        {
            Rectangle r = sdc.ToPixels(rect);
            GraphicsDevice.VertexDeclaration = positionColorVertexDeclaration;
            GraphicsDevice.RenderState.CullMode = CullMode.None;

            // Create a list of verticies that make up the shape.
            float z = 0f;
            fillrect_vertices[0] = new VertexPositionColor(new Vector3(ScreenToVertexX(r.X + inset), ScreenToVertexY(r.Y + inset), z), c);
            fillrect_vertices[1] = new VertexPositionColor(new Vector3(ScreenToVertexX(r.X + r.Width - inset), ScreenToVertexY(r.Y + inset), z), c);
            fillrect_vertices[2] = new VertexPositionColor(new Vector3(ScreenToVertexX(r.X + r.Width - inset), ScreenToVertexY(r.Y + r.Height - inset), z), c);
            fillrect_vertices[3] = new VertexPositionColor(new Vector3(ScreenToVertexX(r.X + inset), ScreenToVertexY(r.Y + r.Height - inset), z), c);
            fillrect_vertices[4] = new VertexPositionColor(new Vector3(ScreenToVertexX(r.X + inset), ScreenToVertexY(r.Y + inset), z), c);

            // Draw the verticies as a line strip.
            defaultEffect.Begin();
            foreach (EffectPass pass in defaultEffect.CurrentTechnique.Passes)
            {
                pass.Begin();
                GraphicsDevice.DrawUserPrimitives(PrimitiveType.LineStrip, fillrect_vertices, 0, 4);
                pass.End();
            }
            defaultEffect.End();
        }

        /// <summary>
        /// Maps a pixel x to clip space; with a 1280-wide viewport, 0 gives -1, 640 gives 0 and
        /// 1280 gives 1.
        /// </summary>
        public float ScreenToVertexX(float screenX)
        {
            return (float)((2.0 * screenX / GraphicsDevice.Viewport.Width) - 1);
        }

        /// <summary>
        /// Same mapping for y, negated because clip space grows upward: with a 720-high viewport, 0
        /// gives 1 and 720 gives -1.
        /// </summary>
        public float ScreenToVertexY(float screenY)
        {
            return (float) -((2.0 * screenY / GraphicsDevice.Viewport.Height) - 1);
        }

        /// <summary>
        /// Draws an octagon outline with each corner cut by round pixels: eight points plus the
        /// first repeated, so eight line segments. With round 0 it traces a plain rectangle whose
        /// corner points repeat.
        /// </summary>
        public void DrawRoundRect(ScreenDrawContext sdc, Rectangle rect, Color c, int inset, int round)
        {
            Rectangle r = sdc.ToPixels(rect);
            GraphicsDevice.VertexDeclaration = positionColorVertexDeclaration;
            GraphicsDevice.RenderState.CullMode = CullMode.None;

            // Create a list of verticies that make up the shape.
            float z = 0f;
            fillrect_vertices[0] = new VertexPositionColor(new Vector3(ScreenToVertexX(r.X + inset + round), ScreenToVertexY(r.Y + inset), z), c);

            fillrect_vertices[1] = new VertexPositionColor(new Vector3(ScreenToVertexX(r.X + r.Width - inset - round), ScreenToVertexY(r.Y + inset), z), c);
            fillrect_vertices[2] = new VertexPositionColor(new Vector3(ScreenToVertexX(r.X + r.Width - inset), ScreenToVertexY(r.Y + inset + round), z), c);
            fillrect_vertices[3] = new VertexPositionColor(new Vector3(ScreenToVertexX(r.X + r.Width - inset), ScreenToVertexY(r.Y + r.Height - inset - round), z), c);

            fillrect_vertices[4] = new VertexPositionColor(new Vector3(ScreenToVertexX(r.X + r.Width - inset - round), ScreenToVertexY(r.Y + r.Height - inset), z), c);
            fillrect_vertices[5] = new VertexPositionColor(new Vector3(ScreenToVertexX(r.X + inset + round), ScreenToVertexY(r.Y + r.Height - inset), z), c);
            fillrect_vertices[6] = new VertexPositionColor(new Vector3(ScreenToVertexX(r.X + inset), ScreenToVertexY(r.Y + r.Height - inset - round), z), c);
            fillrect_vertices[7] = new VertexPositionColor(new Vector3(ScreenToVertexX(r.X + inset), ScreenToVertexY(r.Y + inset + round), z), c);
            fillrect_vertices[8] = new VertexPositionColor(new Vector3(ScreenToVertexX(r.X + inset + round), ScreenToVertexY(r.Y + inset), z), c);

            // Draw the verticies as a line strip.
            defaultEffect.Begin();
            foreach (EffectPass pass in defaultEffect.CurrentTechnique.Passes)
            {
                pass.Begin();
                GraphicsDevice.DrawUserPrimitives(PrimitiveType.LineStrip, fillrect_vertices, 0, 8);
                pass.End();
            }
            defaultEffect.End();
        }

        /// <summary>
        /// Draws a single line segment between two virtual points converted to pixels.
        /// </summary>
        public void DrawLine(ScreenDrawContext sdc, Point pt1, Point pt2, Color c)
        {
            Point p1 = sdc.ToPixels(pt1);
            Point p2 = sdc.ToPixels(pt2);

            GraphicsDevice.VertexDeclaration = positionColorVertexDeclaration;
            GraphicsDevice.RenderState.CullMode = CullMode.None;

            // Create a list of verticies that make up the shape.
            float z = 0f;
            fillrect_vertices[0] = new VertexPositionColor(new Vector3(ScreenToVertexX(p1.X), ScreenToVertexY(p1.Y), z), c);
            fillrect_vertices[1] = new VertexPositionColor(new Vector3(ScreenToVertexX(p2.X), ScreenToVertexY(p2.Y), z), c);

            // Draw the verticies as a line strip.
            defaultEffect.Begin();
            foreach (EffectPass pass in defaultEffect.CurrentTechnique.Passes)
            {
                pass.Begin();
                GraphicsDevice.DrawUserPrimitives(PrimitiveType.LineStrip, fillrect_vertices, 0, 1);
                pass.End();
            }
            defaultEffect.End();
        }
        #endregion GL/GLd3d/XnaGraphics
        #region CalibrateGamePadSupport
        /// <summary>
        /// Local humans must release every controller button before their input counts again; AI
        /// and remote players are left alone.
        /// </summary>
        public void ForceAllPlayersToWaitForClearControllerButtons()
        {
            for (int i = 0; i < Players.Count; i++)
            {
                Player p = Players[i];
                if (p.IsAI || !p.IsLocal)
                {
                    continue;
                }
                Players[i].ForceIdleUntillAllButtonsReleased = true;
            }
        }
        public void ForceAllPlayersToWaitForClearMouseButtons()
        {
            for (int i = 0; i < Players.Count; i++)
            {
                Player p = Players[i];
                if (p.IsAI || !p.IsLocal)
                {
                    continue;
                }
                Players[i].ForceIdleUntillAllMouseReleased = true;
            }
        }
        #endregion CalibrateGamePadSupport
        #region Keyboard Infusion
        /// <summary>
        /// Press edge: down now and up in the last snapshot, true for one frame per press as long
        /// as UpdateEnd runs every frame.
        /// </summary>
        public bool IsKeyboardPressed(Microsoft.Xna.Framework.Input.Keys key)
        {
            return (
                CurrentKeyboardState.IsKeyDown(key) && LastKeyboardState.IsKeyUp(key)
                );
        }

        /// <summary>
        /// A left click on screen or a new press of either Alt or either Control key; IsActionHeld
        /// is the held variant.
        /// </summary>
        public bool IsActionPressed()
        {
            return (Gm.IsMouseLeftClicked() == true || Gm.IsKeyboardPressed(Keys.LeftAlt) == true
                || Gm.IsKeyboardPressed(Keys.RightAlt) == true || Gm.IsKeyboardPressed(Keys.LeftControl) == true
                || Gm.IsKeyboardPressed(Keys.RightControl) == true);
        }
        public bool IsActionHeld()
        {
            return (Gm.IsMouseLeftHeld() == true || Gm.IsKeyboardHeld(Keys.LeftAlt) == true
                || Gm.IsKeyboardHeld(Keys.RightAlt) == true || Gm.IsKeyboardHeld(Keys.LeftControl) == true
                || Gm.IsKeyboardHeld(Keys.RightControl) == true);
        }
        public bool IsKeyboardHeld(Microsoft.Xna.Framework.Input.Keys key)
        {
            return (
                CurrentKeyboardState.IsKeyDown(key)
                );
        }
        #endregion
        #region MouseInfusion
        /// <summary>
        /// Always true when the mouse is not used. Otherwise the pixel position must lie strictly
        /// inside the screen rectangle, so x or y equal to 0 counts as off screen.
        /// </summary>
        public bool IsMouseOnScreen
        {
            get
            {
                return !UseMouse || (CurrentMouseState.X > 0 && CurrentMouseState.Y > 0 && CurrentMouseState.X < ScreenRect.Width && CurrentMouseState.Y < ScreenRect.Height);
            }
        }
        public bool IsMouseLeftClicked()
        {
            return (IsMouseOnScreen && CurrentMouseState.LeftButton == ButtonState.Pressed && LastMouseState.LeftButton == ButtonState.Released);
        }
        public bool IsMouseLeftHeld()
        {
            return (IsMouseOnScreen && CurrentMouseState.LeftButton == ButtonState.Pressed);
        }

        public bool IsMouseRightClicked()
        {
            return (IsMouseOnScreen && CurrentMouseState.RightButton == ButtonState.Pressed && LastMouseState.RightButton == ButtonState.Released);
        }
        public bool IsMouseRightHeld()
        {
            return (IsMouseOnScreen && CurrentMouseState.RightButton == ButtonState.Pressed);
        }
        public bool IsMouseMiddleClicked()
        {
            return (IsMouseOnScreen && CurrentMouseState.MiddleButton == ButtonState.Pressed && LastMouseState.MiddleButton == ButtonState.Released);
        }
        public bool IsMouseMiddleHeld()
        {
            return (IsMouseOnScreen && CurrentMouseState.MiddleButton == ButtonState.Pressed);
        }
        /// <summary>
        /// Wheel values are cumulative, so the difference of the two snapshots is this frame's
        /// scroll; 0 when the pointer is off screen.
        /// </summary>
        public int GetMouseScrollDelta()
        {
            if (!this.IsMouseOnScreen)
            {
                return 0;
            }
            return CurrentMouseState.ScrollWheelValue - LastMouseState.ScrollWheelValue;
        }
        #endregion
        #region Session
        /// <summary>
        /// Requires TheNetworkSession to be set.
        /// </summary>
        public void StartGame()
        {
            this.TheNetworkSession.StartGame();
        }
        /// <summary>
        /// Only the leader box ends an active session that is playing; returns true exactly when it
        /// asked the session to end the game.
        /// </summary>
        public bool EndGame()
        {
            if (IsNetworkSessionActive)
            {
                if (IsPlaying)
                {
                    if (IsLeaderBox)
                    {
                        this.TheNetworkSession.EndGame();
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Resets timing, switches to the client game wrapper, notifies scenario, achievements and
        /// tower AI, clears announcements and winner state, and starts each player with its factory
        /// sound. Then each empty seat is disowned on the board and, on the leader box in segment
        /// mode, each occupied seat's launch-truck request goes to the host. It must run before
        /// play code reads TotalSecondsSinceGameStart or the winner fields.
        /// </summary>
        public void GameStarted()
        {
            #region setup
            GameStartTime = Gt;
            TotalSecondsSinceGameStart = 0.0f;
            CurrentScreen.SwitchTo(Screens.GameWrapperClient.Singelton, Screens.ScreenBase.ReasonType.GameStart, ALocalGamer);
            Sc.GameStarted();
            DetourBase.AMgr.GameStarted();
            Announcements.Clear();
            DriftingText.Clear();
            TowerAI.GameStarted();
            WinnerGamertag = null;
            WinnerGamertagHost = null;
            WinningTruckId = 0;
            WonTimer = 0f;
            WinTransmitCount = 0;
            foreach (Player p in Players)
            {
                p.GameStarted();
                new Sfx.SfxItem(p.FactoryTile, "object_factory");
            }
            for (int i = 0; i < 4; i++)
            {
                // The loop index is cast to the position enum, so the seats handled are the enum
                // values 0 to 3.
                Player p = FindPlayerByPosition((Player.PlayerPositionType)i);
                if (p == null)
                {
                    Sc.DissownVacantPlayer((Player.PlayerPositionType)i);
                }
                else
                {
                    if (Gm.IsLeaderBox)
                    {
                        if (Sc.IsSegmentMode)
                        {
                            Communicators.Communicator.Communicators[(int)Communicators.LaunchTruck.Id].TellHost(p);
                        }
                    }
                }
            }

            #endregion setup
        }
        /// <summary>
        /// Tears down play state, namely particles, scan wave, the right actor, the Steam game
        /// server, sound effects and charity time, then each player and the game wrapper. Tutorials
        /// return to the single-player screen and require every button to be released first; other
        /// games return to the main menu.
        /// </summary>
        public void GameEnded()
        {
            ParticleEffect.ClearParticles();
            ScanWave.Instance.Visible = false;
            Sc.TheRightActor = null;
            NetFacade.SteamLinkHook.SH.DestroyGameServer();
            Sfx.SfxItem.CancelAllSfx();
            Sc.CharityTime = 0;
            foreach (Player p in Players)
            {
                p.GameEnded();
            }
            if (CurrentScreen is GameWrapper)
            {
                GameWrapper gw = CurrentScreen as GameWrapper;
                gw.GameEnded();
            }
            if (IsTutorial)
            {
                CurrentScreen.SwitchTo(Screens.Singleplayer.Singelton, Screens.ScreenBase.ReasonType.GameOver, ALocalGamer);
                Gm.ForceAllPlayersToWaitForClearControllerButtons();
                Gm.ForceAllPlayersToWaitForClearMouseButtons();
            }
            else
            {
                CurrentScreen.SwitchTo(Screens.MainMenu.Singelton, Screens.ScreenBase.ReasonType.GameOver, ALocalGamer);
            }
        }
        /// <summary>
        /// A live session in playing state, or any loaded scenario script, so tutorials count as
        /// playing without a session.
        /// </summary>
        public bool IsPlaying
        {
            get
            {
                return (IsNetworkSessionActive && this.TheNetworkSession.IsPlayingState)
                    || Gm.TheScenario.TheScript != null;
            }
        }
        public bool IsInMainGameScreen
        {
            get
            {
                return CurrentScreen is GameWrapper;
            }
        }
        public bool HasWinner
        {
            get { return WinnerGamertag != null; }
        }
        /// <summary>
        /// Game is live; counting down.
        /// </summary>
        public bool IsInStartupCountdown
        {
            get
            {
                // The countdown phase while countdownTimer is under 4 seconds during play.
                return (IsPlaying && GameWrapper.countdownTimer < 4.0f);
            }
        }
        #region editing
        public bool IsEditing { get { return _isInEditor; } set { _isInEditor = value; } }

        #endregion editing
        /// <summary>
        /// True when any local player, AI included, reports an action press.
        /// </summary>
        public bool IsAnyActionPressed()
        {
            for (int i = 0; i < Players.Count; i++)
            {
                Player p = Players[i];
                if (p.IsLocal && p.IsAnyActionPressed())
                {
                    return true;
                }
            }
            return false;
        }

        #endregion
        #region SFxCommands
        public void PlayMenuClick()
        {
            new Sfx.SfxItem(Sc, "menu_click");
        }
        public void PlayMenuError()
        {
            new Sfx.SfxItem(Sc, "menu_error");
        }
        /// <summary>
        /// Plays a non-positional effect tied to the scenario; construction errors return null, so
        /// callers must accept null.
        /// </summary>
        public Sfx.SfxItem PlayGlobalSfx(string sfx)
        {
            try
            {
                return new Sfx.SfxItem(Sc, sfx);
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Plays only when the player at that position is a local human, so remote or AI owners
        /// produce no sound here; otherwise returns null.
        /// </summary>
        public Sfx.SfxItem PlayGlobalSfxForOwner(Player.PlayerPositionType pos, string sfx)
        {
            try
            {
                Player p = FindPlayerByPosition(pos);
                if (p != null && p.IsLocal == true && p.IsAI == false)
                {
                    return new Sfx.SfxItem(Sc, sfx);
                }

            }
            catch
            {
            }
            return null;
        }
        /// <summary>
        /// Plays at the tile only when at least one local human has the tile outside fog; otherwise
        /// returns null.
        /// </summary>
        public Sfx.SfxItem PlayLocalSfx(Tile t, string sfx)
        {
            bool doPlayAsFoggy = false;
            for (int i = 0; i < Gm.Players.Count; i++)
            {
                Player p2 = Gm.Players[i];
                if (p2.IsLocal && p2.IsAI == false && !p2.IsFoggy(t))
                {
                    doPlayAsFoggy = true;
                    break;
                }
            }
            if (!doPlayAsFoggy)
            {
                return null;
            }
            return new Sfx.SfxItem(t, sfx);
        }
        /// <summary>
        /// Same visibility rule as the tile version, using the vehicle's board tile.
        /// </summary>
        public Sfx.SfxItem PlayLocalSfx(GamePlay.Vehicle v, string sfx)
        {
            bool haveLocalPlayer = false;
            Tile propTile = v.BoardTile;
            for (int i = 0; i < Gm.Players.Count; i++)
            {
                Player p2 = Gm.Players[i];
                if (p2 != null && p2.IsLocal && p2.IsAI == false && !p2.IsFoggy(propTile))
                {
                    haveLocalPlayer = true;
                    break;
                }
            }
            if (!haveLocalPlayer)
            {
                return null;
            }
            return new Sfx.SfxItem(v, sfx);
        }
        /// <summary>
        /// Stores the volume and applies it only when the music category was obtained; a
        /// default-valued category has a null Name.
        /// </summary>
        public void SetMusicVolume(float vol)
        {
            this.MusicVol = vol;
            if (this.TheMusicCategory.Name != null)
            {
                TheMusicCategory.SetVolume(vol);
            }
        }

        /// <summary>
        /// Stores the volume and passes 100 minus its percentage to SfxItem, so 0.1 gives 90 and 1
        /// gives 0.
        /// </summary>
        public void SetSfxVolume(float vol)
        {
            this.SfxVol = vol;
            Sfx.SfxItem.SetSfxVolume(100f - (vol * 100f));
        }

        /// <summary>
        /// Reads key-value settings from the file v in the prefs folder under the storage path,
        /// creating the folder first. Recognised keys set volumes, height, UI, particle, graphics,
        /// full-screen and hardware-cursor options; unrecognised keys are passed over by Next. Any
        /// error, including a missing file, is swallowed and leaves the remaining values as they
        /// were.
        /// </summary>
        public static void LoadBoxLocalSettings()
        {
            string path = (System.IO.Path.Combine(Detour.Gm.StoragePath, Player.GamerPrefsDirectory));
            Scenario.EnsureFilePath(path);
            string finalPath = System.IO.Path.Combine(path, "v");
            try
            {
                StreamReader gz = null;
                try
                {
                    gz = File.OpenText(finalPath);
                    ScenarioLoadState vs = new ScenarioLoadState(gz);
                    while (vs.NotEnd())
                    {
                        if (vs.Iz("volmusic"))
                        {
                            Gm.SetMusicVolume(vs.ParseFloat());
                        }
                        else if (vs.Iz("volsfx"))
                        {
                            Gm.SetSfxVolume(vs.ParseFloat());
                        }
                        else if (vs.Iz("height"))
                        {
                            Gm.DefaultHeight = (vs.ParseFloat());
                        }
                        else if (vs.Iz("showtips"))
                        {
                            Gm.ShowTooltips = (vs.ParseBoolean());
                        }
                        else if (vs.Iz("showhints"))
                        {
                            Gm.ShowHints = (vs.ParseBoolean());
                        }
                        else if (vs.Iz("showports"))
                        {
                            Gm.ShowPortraits = (vs.ParseBoolean());
                        }
                        else if (vs.Iz("showparticles"))
                        {
                            Gm.ShowParticles = (vs.ParseBoolean());
                        }
                        else if (vs.Iz("drawcomplex"))
                        {
                            Gm.DrawComplex = (vs.ParseBoolean());
                        }
                        else if (vs.Iz("drawsimple"))
                        {
                            // One value sets both the model shader mode and SuperSimpleGraphics.
                            PalmEngine.Rendering.Model.InstanceShadersOnly = Gm.SuperSimpleGraphics = (vs.ParseBoolean());
                        }
                        else if (vs.Iz("fullscreen"))
                        {
                            // Only the static flag changes; the graphics device is not switched
                            // here.
                            FullScreenFlag = vs.ParseBoolean();
                        }
                        else if (vs.Iz("hwcursor"))
                        {
                            bool temp = vs.ParseBoolean();
                            Gm.IsMouseVisible = temp;
                        }
                        vs.Next();
                    }
                }
                finally
                {
                    if (gz != null)
                    {
                        gz.Close();
                    }
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Writes every setting that LoadBoxLocalSettings reads, recreating the file each time.
        /// Unlike the loader, errors reach the caller, but the writer is closed either way.
        /// </summary>
        public static void StoreBoxLocalSettings()
        {
            string path = (System.IO.Path.Combine(Detour.Gm.StoragePath, Player.GamerPrefsDirectory));
            Scenario.EnsureFilePath(path);
            string finalPath = System.IO.Path.Combine(path, "v");

            StreamWriter vg = null;
            try
            {
                Scenario.EnsureFilePath(path);
                vg = new StreamWriter(File.Open(finalPath, FileMode.Create));
                ScenarioLoadState.WriteFloat(vg, "volmusic", Gm.MusicVol);
                ScenarioLoadState.WriteFloat(vg, "volsfx", Gm.SfxVol);
                ScenarioLoadState.WriteFloat(vg, "height", Gm.DefaultHeight);
                ScenarioLoadState.WriteBoolean(vg, "showtips", Gm.ShowTooltips);
                ScenarioLoadState.WriteBoolean(vg, "showhints", Gm.ShowHints);
                ScenarioLoadState.WriteBoolean(vg, "showports", Gm.ShowPortraits);
                ScenarioLoadState.WriteBoolean(vg, "fullscreen", FullScreenFlag);
                ScenarioLoadState.WriteBoolean(vg, "showparticles", Gm.ShowParticles);
                ScenarioLoadState.WriteBoolean(vg, "drawcomplex", Gm.DrawComplex);
                ScenarioLoadState.WriteBoolean(vg, "drawsimple", Gm.SuperSimpleGraphics);
                ScenarioLoadState.WriteBoolean(vg, "hwcursor", Gm.IsMouseVisible);
                vg.Flush();
            }
            finally
            {
                if (vg != null)
                {
                    vg.Close();
                }
            }
        }
        #endregion SFxCommands
        #region MusicCommands
        /// <summary>
        /// Stops the current music and plays the given cue.
        /// </summary>
        /// <param name="musicCueName"></param>
        public void PlayMusic(string musicCueName)
        {
            // Stopping first also drops any queued cue. Each failure is counted, and on the
            // eleventh NoMusic is set, which turns music off for the rest of the run.
            if (NoMusic == true)
            {
                return;
            }
            try
            {
                StopMusic();
                CurrentMusicCue = TheSoundBank.GetCue(musicCueName);
                CurrentMusicCue.Play();
            }
            catch
            {
                musicFailCount++;
                if (musicFailCount > 10)
                {
                    NoMusic = true;
                }
            }
        }
        int musicFailCount = 0;
        /// <summary>
        /// Restarts only when nothing is playing or a different cue is playing; the overloads below
        /// accept one or two additional cue names as already acceptable.
        /// </summary>
        public void IfExpectedMusicPlay(string musicCueName)
        {
            if (CurrentMusicCue == null || !CurrentMusicCue.IsPlaying
                || CurrentMusicCue.Name != musicCueName)
            {
                PlayMusic(musicCueName);
            }
        }
        public void IfExpectedMusicPlay(string musicCueName, string allowedCueName)
        {
            if (CurrentMusicCue == null || !CurrentMusicCue.IsPlaying
                || (CurrentMusicCue.Name != musicCueName && CurrentMusicCue.Name != allowedCueName))
            {
                PlayMusic(musicCueName);
            }
        }
        public void IfExpectedMusicPlay(string musicCueName, string allowedCueName, string allowedCueName2)
        {
            if (CurrentMusicCue == null || !CurrentMusicCue.IsPlaying
                || (CurrentMusicCue.Name != musicCueName && CurrentMusicCue.Name != allowedCueName && CurrentMusicCue.Name != allowedCueName2))
            {
                PlayMusic(musicCueName);
            }
        }
        /// <summary>
        /// Queues a cue to follow the current one; UpdateAudioEngines starts it when the current
        /// cue stops, and a later call replaces the queued cue.
        /// </summary>
        public void EnqueueMusic(string musicCueName)
        {
            if (NoMusic == true || TheSoundBank == null)
            {
                return;
            }
            NextMusicCue = TheSoundBank.GetCue(musicCueName);
        }
        /// <summary>
        /// Clears the queue, stops the cue as authored, so authored release behaviour plays out,
        /// and disposes it; errors are ignored.
        /// </summary>
        public void StopMusic()
        {
            try
            {
                this.NextMusicCue = null;
                if (CurrentMusicCue != null)
                {
                    CurrentMusicCue.Stop(AudioStopOptions.AsAuthored);
                    CurrentMusicCue.Dispose();
                    CurrentMusicCue = null;
                }
            }
            catch
            {

            }
        }
        #endregion MusicCommands
        #region EventTrampoline
        /// <summary>
        /// Queues a timed announcement during play only. An id with a repeat limit is dropped while
        /// its cooldown runs and otherwise starts it, so too_close_to_factory is accepted at most
        /// once per 5 seconds. A missing resource returns silently after the cooldown has started.
        /// A negative world X means no location; otherwise the board point is stored and a minimap
        /// ping in the player's colour added. The list keeps at most 10, dropping the oldest.
        /// </summary>
        public void Announce(string resourceId, string playerNameSanitized, ref Color rawPlayerColor, ref Vector3 worldLocation)
        {
            if (!IsPlaying)
            {
                return;
            }
            if (AnnouncementRepeatTimeLimits.ContainsKey(resourceId))
            {
                if (AnnouncementRepeatTimeLimitTimer.ContainsKey(resourceId))
                {
                   return;
                }
                AnnouncementRepeatTimeLimitTimer.Add(resourceId, AnnouncementRepeatTimeLimits[resourceId]);
            }
            try
            {
                String rsrc = Properties.Resources.ResourceManager.GetString(resourceId, Properties.Resources.Culture);
                if (rsrc == null)
                {
                    return;
                }
                AnnouncementItem ai = new AnnouncementItem(resourceId, rsrc, playerNameSanitized, ref rawPlayerColor);
                if (worldLocation.X < 0f)
                {
                    ai.BoardLocation = new Point(-1, -1);
                }
                else
                {
                    ai.BoardLocation = DetourBase.WorldToBoard(ref worldLocation);
                    MinimapPingState mps = new MinimapPingState();
                    mps.Pt = ai.BoardLocation;
                    mps.PColor = rawPlayerColor;
                    Sc.MinimapPings.Add(mps);
                }
                Announcements.Add(ai);
                while (Announcements.Count > 10)
                {
                    Announcements.RemoveAt(0);
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Vehicle variant: no repeat limit, and the minimap ping uses the vehicle's board
        /// coordinates at the moment of the announcement.
        /// </summary>
        public void Announce(string resourceId, string playerNameSanitized, ref Color rawPlayerColor, GamePlay.Vehicle theVehicle)
        {
            if (!IsPlaying)
            {
                return;
            }
            try
            {
                String rsrc = Properties.Resources.ResourceManager.GetString(resourceId, Properties.Resources.Culture);
                if (rsrc == null)
                {
                    return;
                }
                AnnouncementItem ai = new AnnouncementItem(resourceId, rsrc, playerNameSanitized, ref rawPlayerColor);
                if (theVehicle == null)
                {
                    ai.TheVehicle = null;
                }
                else
                {
                    ai.TheVehicle = theVehicle;
                    MinimapPingState mps = new MinimapPingState();
                    mps.Pt = new Point(ai.TheVehicle.BoardX, ai.TheVehicle.BoardY);
                    mps.PColor = rawPlayerColor;
                    Sc.MinimapPings.Add(mps);
                }
                Announcements.Add(ai);
                while (Announcements.Count > 10)
                {
                    Announcements.RemoveAt(0);
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Adds drifting text at virtual 1100, 100 with 4.5 seconds of life, so it stays fully
        /// opaque for half a second and then fades over four; at most 10 items are kept.
        /// </summary>
        public void AnnounceFloatingText(string resourceId, string playerName, ref Color rawPlayerColor)
        {
            if (!IsPlaying)
            {
                return;
            }
            try
            {
                String rsrc = Properties.Resources.ResourceManager.GetString(resourceId, Properties.Resources.Culture);
                if (rsrc == null)
                {
                    return;
                }
                AnnouncementItem ai = new AnnouncementItem(resourceId, rsrc, playerName, ref rawPlayerColor);
                ai.BoardLocation = new Point(-1, -1);
                ai.floatX = 1100f;
                ai.floatY = 100f;
                DriftingText.Add(ai);
                ai.TimeToLive = 4.5f;
                while (DriftingText.Count > 10)
                {
                    DriftingText.RemoveAt(0);
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Location-less form; passing NegativeOnes routes it through the full overload, including
        /// its repeat limits.
        /// </summary>
        public void Announce(string resourceId, string playerName, ref Color rawPlayerColor)
        {
            Announce(resourceId, playerName, ref rawPlayerColor, ref NegativeOnes);
        }
        /// <summary>
        /// Adds literal text rather than a resource, in white, even outside play. Drifting items
        /// start at 1100, 100; the others go to the capped announcement list.
        /// </summary>
        public void AnnounceRaw(string mess, bool drifting)
        {
            AnnouncementItem ai = new AnnouncementItem(mess, Color.White, true);
            ai.BoardLocation = new Point(-1, -1);
            if (drifting)
            {
                ai.floatX = 1100f;
                ai.floatY = 100f;
                DriftingText.Add(ai);
            }
            else
            {
                ai.TimeToLive = 5f;
                Announcements.Add(ai);
                while (Announcements.Count > 10)
                {
                    Announcements.RemoveAt(0);
                }
            }
            // Runs for both branches after the item is added, so every raw message ends up with 30
            // seconds of life.
            ai.TimeToLive = 30;
        }
        #endregion EventTrampoline



        /// <summary>
        /// Removes AI players from the list only; unlike RemovePlayer it neither calls LeaveGame
        /// nor disposes them.
        /// </summary>
        public void RemoveAIPlayers()
        {
            for (int i = 0; i < Players.Count; i++)
            {
                if (Players[i].IsAI)
                {
                    Players.RemoveAt(i);
                    i--;
                }
            }
        }
        #region DerivedVars
        /// <summary>
        /// Keyboard-driven game features are off while the chat input screen is current.
        /// </summary>
        public bool IsKeyboardOff { get { return Gm.CurrentScreen is ChatInput; } }

        /// <summary>
        /// Never paused in a game wrapper or in chat; on any other screen it reports paused exactly
        /// when one non-AI player is listed, such as a solo player in a menu.
        /// </summary>
        public bool IsGameHardPaused
        {
            get
            {
                if (Gm.CurrentScreen is GameWrapper || Gm.CurrentScreen is ChatInput)
                {
                    return false;
                }
                int i2 = 0;
                for (int i = 0; i < Gm.Players.Count; i++)
                {
                    if (!Gm.Players[i].IsAI)
                    {
                        i2++;
                    }
                }
                return i2 == 1;
            }
        }
        #endregion DerivedVars

        #region SpriteWrapper
    /// <summary>
    /// When MeasureString throws, for example on a character the font cannot map, the size is
    /// estimated as the size of M with its width multiplied by the string length.
    /// </summary>
    public static Vector2 MeasureStringSafe(SpriteFont f, string s)
    {
        try
        {
            return f.MeasureString(s);
        }
        catch
        {
        }
        return (f.MeasureString("M") * new Vector2((float)s.Length, 1.0f));
    }

        #region DrawFovariants
        /// <summary>
        /// The DrawStringInCurrentBatch overloads differ only in how the context and renderer are
        /// chosen: a null context or null player falls back to DrawContext, a player supplies its
        /// own context, and TheStringDrawer is used when no renderer is given. All draw into
        /// whatever sprite batch the caller has open and pass the same 10000 argument on.
        /// </summary>
        public void DrawStringInCurrentBatch(ScreenDrawContext sdc, SpriteFont spriteFont, int x, int y, string s, params object[] args)
        {
            DrawStringInCurrentBatch(sdc, TheStringDrawer, spriteFont, x, y, Color.White, s, args);
        }
        public void DrawStringInCurrentBatch(Player p, SpriteFont spriteFont, int x, int y, string s, params object[] args)
        {
            ScreenDrawContext dc = DrawContext;
            if (p != null) { dc = p.DrawContext; }
            DrawStringInCurrentBatch(dc, TheStringDrawer, spriteFont, x, y, Color.White, s, args);
        }
        public void DrawStringInCurrentBatch(SpriteFont spriteFont, int x, int y, string s, params object[] args)
        {
            DrawStringInCurrentBatch((ScreenDrawContext)null, TheStringDrawer, spriteFont, x, y, Color.White, s, args);
        }
        public void DrawStringInCurrentBatch(ScreenDrawContext sdc, StringDraw sd, SpriteFont spriteFont, int x, int y, string s, params object[] args)
        {
            DrawStringInCurrentBatch(sdc, sd, spriteFont, x, y, Color.White, s, args);
        }
        public void DrawStringInCurrentBatch(Player p, StringDraw sd, SpriteFont spriteFont, int x, int y, string s, params object[] args)
        {
            ScreenDrawContext dc = DrawContext;
            if (p != null) { dc = p.DrawContext; }
            DrawStringInCurrentBatch(dc, sd, spriteFont, x, y, Color.White, s, args);
        }
        public void DrawStringInCurrentBatch(StringDraw sd, SpriteFont spriteFont, int x, int y, string s, params object[] args)
        {
            DrawStringInCurrentBatch((ScreenDrawContext)null, sd, spriteFont, x, y, Color.White, s, args);
        }

        public void DrawStringInCurrentBatch(ScreenDrawContext sdc, SpriteFont spriteFont, int x, int y, Color color, string s, params object[] args)
        {
            if (sdc == null) { sdc = DrawContext; }
            TheStringDrawer.Draw(sdc, spriteFont, new Vector2(x, y), color, 10000, s, args);
        }
        /// <summary>
        /// Measures the text without control sequences, draws a bar that wide and 8 pixels taller,
        /// then a black copy with colour codes stripped one pixel down and right, then the coloured
        /// text; a sprite batch must already be open.
        /// </summary>
        public void DrawStringInCurrentBatchWithBlackBar(ScreenDrawContext sdc, SpriteFont spriteFont, int x, int y, Color color, string s, params object[] args)
        {
            if (sdc == null) { sdc = DrawContext; }
            string ss = StringRemoveColorChars(s);
            Vector2 v = MeasureStringSafe(spriteFont, StringDraw.RemoveControlSequences(s, args));
            Sd.Draw(sdc, ButtonBarMiddle, new Rectangle(x, y, (int)v.X, (int)v.Y + 8), Color.White);
            TheStringDrawer.Draw(sdc, spriteFont, new Vector2(x + 1, y + 1), Color.Black, 10000, ss, args);
            TheStringDrawer.Draw(sdc, spriteFont, new Vector2(x, y), color, 10000, s, args);
        }
        public void DrawStringInCurrentBatch(Player p, SpriteFont spriteFont, int x, int y, Color color, string s, params object[] args)
        {
            ScreenDrawContext dc = DrawContext;
            if (p != null) { dc = p.DrawContext; }
            TheStringDrawer.Draw(dc, spriteFont, new Vector2(x, y), color, 10000, s, args);
        }
        public void DrawStringInCurrentBatch(SpriteFont spriteFont, int x, int y, Color color, string s, params object[] args)
        {
            TheStringDrawer.Draw(DrawContext, spriteFont, new Vector2(x, y), color, 10000, s, args);
        }
        public void DrawStringInCurrentBatch(ScreenDrawContext sdc, StringDraw sd, SpriteFont spriteFont, int x, int y, Color color, string s, params object[] args)
        {
            if (sdc == null) { sdc = DrawContext; }
            sd.Draw(sdc, spriteFont, new Vector2(x, y), color, 10000, s, args);
        }
        public void DrawStringInCurrentBatch(Player p, StringDraw sd, SpriteFont spriteFont, int x, int y, Color color, string s, params object[] args)
        {
            ScreenDrawContext dc = DrawContext;
            if (p != null) { dc = p.DrawContext; }
            sd.Draw(dc, spriteFont, new Vector2(x, y), color, 10000, s, args);
        }
        public void DrawStringInCurrentBatch(StringDraw sd, SpriteFont spriteFont, int x, int y, Color color, string s, params object[] args)
        {
            sd.Draw(DrawContext, spriteFont, new Vector2(x, y), color, 10000, s, args);
        }
        public void DrawStringInCurrentBatch(ScreenDrawContext sdc, SpriteFont spriteFont, Vector2 position, Color color, string s, params object[] args)
        {
            DrawStringInCurrentBatch(sdc, TheStringDrawer, spriteFont, position, color, s, args);
        }
        public void DrawStringInCurrentBatch(Player p, SpriteFont spriteFont, Vector2 position, Color color, string s, params object[] args)
        {
            ScreenDrawContext dc = DrawContext;
            if (p != null) { dc = p.DrawContext; }
            DrawStringInCurrentBatch(dc, TheStringDrawer, spriteFont, position, color, s, args);
        }
        public void DrawStringInCurrentBatch(SpriteFont spriteFont, Vector2 position, Color color, string s, params object[] args)
        {
            DrawStringInCurrentBatch(DrawContext, TheStringDrawer, spriteFont, position, color, s, args);
        }
        public void DrawStringInCurrentBatch(ScreenDrawContext sdc, StringDraw sd, SpriteFont spriteFont, Vector2 position, Color color, string s, params object[] args)
        {
            if (sdc == null) { sdc = DrawContext; }
            sd.Draw(sdc, spriteFont, position, color, 10000, s, args);
        }
        public void DrawStringInCurrentBatch(Player p, StringDraw sd, SpriteFont spriteFont, Vector2 position, Color color, string s, params object[] args)
        {
            ScreenDrawContext dc = DrawContext;
            if (p != null) { dc = p.DrawContext; }
            sd.Draw(dc, spriteFont, position, color, 10000, s, args);
        }
        public void DrawStringInCurrentBatch(StringDraw sd, SpriteFont spriteFont, Vector2 position, Color color, string s, params object[] args)
        {
            sd.Draw(DrawContext, spriteFont, position, color, 10000, s, args);
        }


        /// <summary>
        /// The DrawStringInOwnBatch overloads close any open batch, draw in a fresh one and close
        /// it, so after the call no batch is open even if the caller had one open.
        /// </summary>
        public void DrawStringInOwnBatch(ScreenDrawContext sdc, SpriteFont spriteFont, int x, int y, Color color, string s, params object[] args)
        {
            DrawStringInOwnBatch(sdc, TheStringDrawer, spriteFont, x, y, color, s, args);
        }
        public void DrawStringInOwnBatch(Player p, SpriteFont spriteFont, int x, int y, Color color, string s, params object[] args)
        {
            ScreenDrawContext dc = DrawContext;
            if (p != null) { dc = p.DrawContext; }
            DrawStringInOwnBatch(dc, TheStringDrawer, spriteFont, x, y, color, s, args);
        }
        public void DrawStringInOwnBatch(SpriteFont spriteFont, int x, int y, Color color, string s, params object[] args)
        {
            DrawStringInOwnBatch(DrawContext, TheStringDrawer, spriteFont, x, y, color, s, args);
        }
        public void DrawStringInOwnBatch(ScreenDrawContext sdc, StringDraw sd, SpriteFont spriteFont, int x, int y, Color color, string s, params object[] args)
        {
            BeginDrawDefault("DrawStringInOwnBatch");
            sd.Draw(sdc, spriteFont, new Vector2(x, y), color, 10000, s, args);
            EndDrawDefault();
        }
        public void DrawStringInOwnBatch(Player p, StringDraw sd, SpriteFont spriteFont, int x, int y, Color color, string s, params object[] args)
        {
            ScreenDrawContext dc = DrawContext;
            if (p != null) { dc = p.DrawContext; }
            BeginDrawDefault("DrawStringInOwnBatch");
            sd.Draw(dc, spriteFont, new Vector2(x, y), color, 10000, s, args);
            EndDrawDefault();
        }
        public void DrawStringInOwnBatch(StringDraw sd, SpriteFont spriteFont, int x, int y, Color color, string s, params object[] args)
        {
            BeginDrawDefault("DrawStringInOwnBatch");
            sd.Draw(DrawContext, spriteFont, new Vector2(x, y), color, 10000, s, args);
            EndDrawDefault();
        }

        public void DrawStringInOwnBatch(ScreenDrawContext sdc, SpriteFont spriteFont, int x, int y, string s, params object[] args)
        {
            DrawStringInOwnBatch(sdc, spriteFont, x, y, Color.White, s, args);
        }
        #endregion DrawFovariants
        /// <summary>
        /// Linear search through every player's vehicles for the id; null when none matches.
        /// </summary>
        internal GamePlay.Vehicle FindVehicle(int uid)
        {
            for (int j = 0; j < Players.Count; j++)
            {
                Player p = Players[j];
                for (int i = 0; i < p.Vehicles.Count; i++)
                {
                    if (p.Vehicles[i].Id == uid)
                    {
                        return p.Vehicles[i];
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Copies text while dropping bracketed sequences whose content starts with '#' and keeping
        /// other bracketed sequences intact, so x[#f00]y[O] becomes xy[O]. An unclosed bracket
        /// drops the rest of the string.
        /// </summary>
        internal static string StringRemoveColorChars(string s)
        {
            StringBuilder o = new StringBuilder();
            StringBuilder v = new StringBuilder();
            bool inControl = false;
            for (int i = 0; i < s.Length; i++)
            {
                if (inControl)
                {
                    if (s[i] == ']')
                    {
                        inControl = false;
                        if (v[0] != '#')
                        {
                            o.Append('[');
                            o.Append(v);
                            o.Append(']');
                        }
                    }
                    else
                    {
                        v.Append(s[i]);
                    }
                    continue;
                }
                if (s[i] == '[')
                {
                    inControl = true;
                    v.Length = 0;
                    continue;
                }
                o.Append(s[i]);
            }
            return o.ToString();
        }

        #endregion SpriteWrapper
        #region XInput
        /// <summary>
        /// True when any player, local, remote or AI, reports the button as pressed.
        /// </summary>
        internal bool IsAnyPlayerButtonPressed(Buttons button)
        {
            for (int i = 0; i < Players.Count; i++)
            {
                if (Players[i].IsButtonPressed(button))
                {
                    return true;
                }
            }
            return false;
        }

        internal bool IsAnyPlayerButtonHeld(Buttons button)
        {
            for (int i = 0; i < Players.Count; i++)
            {
                if (Players[i].IsButtonHeld(button))
                {
                    return true;
                }
            }
            return false;
        }
        #endregion XInput

        #region SteamMarshmallow

        /// <summary>
        /// Counts players sharing the given player's team, including the player itself and players
        /// who left.
        /// </summary>
        internal int TeamSize(Player player)
        {
            int r = 0;
            for (int i = 0; i < Players.Count; i++)
            {
                if (Players[i].PlayerTeam == player.PlayerTeam)
                {
                    r++;
                }
            }
            return r;
        }

        internal NetFacade.IGamer FindIGamerByNetworkGamer(NetworkGamer g)
        {
            return null;
        }

        internal void InitNetworkSession(NetworkSessionType NetSessionType)
        {
        }

        /// <summary>
        /// On a joining peer, any enter response other than 1 shows a failure box and returns to
        /// the main menu. Otherwise it reads the lobby's sessiontype entry into the session's type,
        /// falling back to SystemLink when parsing fails, and records the lobby owner as game host
        /// and the lobby id. On the host it publishes its own session type instead.
        /// </summary>
        internal void SteamLobbyEntered(UInt64 m_ulSteamIDLobby, UInt32 m_rgfChatPermissions, bool m_bLocked, UInt32 m_EChatRoomEnterResponse)
        {
            if (!IsLobbyHost)
            {
                if (m_EChatRoomEnterResponse != 1)
                {
                    System.Windows.Forms.MessageBox.Show("Failed to enter lobby. " + m_EChatRoomEnterResponse);
                    Gm.CurrentScreen.SwitchTo(Screens.MainMenu.Singelton, Gm.ALocalGamer);
                    return;
                }
                IntPtr ip = NetFacade.SteamLinkHook.SteamLink_Matchmaking_GetLobbyData(NetFacade.SteamLinkHook.SteamLobbyID, "sessiontype");
                String s = StringFromIntPtr(ip);
                try
                {
                    int i = Int32.Parse(s);
                    (this.TheNetworkSession as SteamNetworkSession).TheNstype = (NetworkSessionType)i;
                }
                catch
                {
                    (this.TheNetworkSession as SteamNetworkSession).TheNstype = NetworkSessionType.SystemLink;

                }
                NetFacade.SteamLinkHook.SteamGameHostID = NetFacade.SteamLinkHook.SteamLink_Matchmaking_GetLobbyOwner(m_ulSteamIDLobby);
                NetFacade.SteamLinkHook.SteamLobbyID = m_ulSteamIDLobby;

            }
            else
            {
                NetFacade.SteamLinkHook.SteamLink_Matchmaking_SetLobbyData(NetFacade.SteamLinkHook.SteamLobbyID, "sessiontype", ((int)(this.TheNetworkSession as SteamNetworkSession).TheNstype).ToString());
            }
        }

        /// <summary>
        /// Maps Steam member state changes: 1 is passed on as a join and 2 as a leave, and other
        /// values are ignored; the current session must be a SteamNetworkSession.
        /// </summary>
        public void UserStateChange(UInt64 m_ulSteamIDLobby, UInt64 m_ulSteamIDUserChanged, UInt64 m_ulSteamIDMakingChange, uint m_rgfChatMemberStateChange)
        {
            SteamNetworkSession theNetworkSession = this.TheNetworkSession as SteamNetworkSession;
            if (m_rgfChatMemberStateChange == 1)
            {
                theNetworkSession.GotGamerJoined(m_ulSteamIDUserChanged);
            }
            else if (m_rgfChatMemberStateChange == 2)
            {
                theNetworkSession.GotGamerLeft(m_ulSteamIDUserChanged);
            }
        }

        /// <summary>
        /// Drops remote players from the list, stepping back after each removal; they are not
        /// disposed or told to leave here.
        /// </summary>
        internal void RemoveNonLocalPlayers()
        {
            for (int i = 0; i < Gm.Players.Count; i++)
            {
                if (!Gm.Players[i].IsLocal)
                {
                    Gm.Players.RemoveAt(i);
                    i--;
                }
            }
        }

        #endregion SteamMarshmallow
    }
}
