/*
 * Builds and configures a game player: the constructor loads the shared GUI textures, registers
 * the AI rules, creates the renderer, scene and camera, adds a fixed set of reticle trackers and
 * fills the hotkey list and key binding map. SetupCamera derives the perspective camera from the
 * back buffer size and the view and look-at points. AssignPositionAndTeamAndColorIf fills in team,
 * seat position, color and factory in that order, because each later step reads what the earlier
 * ones set. SetupInGameGuiItems tears down and rebuilds the in-game category menu, choosing
 * submenus by editor mode and by whether the game is turret defense.
 */
using System.Collections.Generic;
using System.Linq;

using GT = Detour.Detour.GameTypeType;

using PalmEngine.Rendering;
using Detour.Graphics;
using Detour.GamePlay;
using Detour.AIRules;
using Detour.Tutorial;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Detour.Sfx;
using Detour.ScreenComponents;
using Detour.Screens;



namespace Detour
{
    public partial class Player : DetourBase, LoadStoreI, SfxListener
    {

        public Matrix IdentityMat = Matrix.Identity;
        /// <summary>
        /// The capacity of 10 is only an initial size; the constructor adds 16 trackers, so the
        /// list grows past it.
        /// </summary>
        public List<ReticleTracker> ReticleTrackers                   = new List<ReticleTracker>(10);
        public List<PlanarTextureTracker> PlanerTrackers              = new List<PlanarTextureTracker>(10);
        private List<DetourModel> _topWaterModelFillers               = new List<DetourModel>();

        public bool IsJoiningFlag                                     = true;
        public bool DidntCauseAnyExplosions                           = true;
        public int EnabledThemesBits                                  = 16384;
        public float PushCenterHole                                   = 0.49f;
        public float PushFact                                         = 3; // How far off strait up and down the user can push and expect it to be up and down
        public bool ControllerSticksEnabledFlag                       = true;
        public bool ControllerDPadEnabledFlag                         = true;
        public List<AIRule> Rules                                     = new List<AIRule>();   // Used by the AI, but maintained by all
        public float AICoinsTarget                                    = 1.0f; // So that the AI can funnel coins toward being equal to the most coins any player has at a particular moment
        public LinkedList<PathPoint> CurrentBestPathRoadOnly          = new LinkedList<PathPoint>();
        public LinkedList<PathPoint> CurrentBestPathPredictive        = new LinkedList<PathPoint>();
        public LinkedList<PathPoint> CurrentBestPathRoadOnlyPredictive = new LinkedList<PathPoint>();
        public int SinglePlayerMaxUnlockedNumber                      = 1;
        public Scenario.ScenarioSource LastScenarioLocation           = Scenario.ScenarioSource.DefaultMaps;
        private LinkedList<AICommand> AICommands                      = new LinkedList<AICommand>();


        public Dictionary<MenuItemId, CooldownTracker> CooldownTrackers = new Dictionary<MenuItemId, CooldownTracker>();
        public List<MenuItemId> ExcludedActions                       = new List<MenuItemId>();
        /// <summary>
        /// Empty until the end of the constructor, where SetupDefaultKeyBindingMap fills it.
        /// </summary>
        public Dictionary<KeyBinding.BindingCode, KeyBindingSet> KeyBindingMap = new Dictionary<KeyBinding.BindingCode, KeyBindingSet>();

        public PostGameStats Stats                                    = new PostGameStats();
        public PostGameCategoryType PostGameCategory                  = PostGameCategoryType.Production;
        private Point IconMenuItemSize                                = new Point(64, 64);
        private Point IconMenuItemsUpperLeft                          = new Point(200, 200);

        public List<Vehicle> Vehicles                                 = new List<Vehicle>();
        public List<Vehicle> VehiclesDefunct                          = new List<Vehicle>();
        public List<Tile> ScannerTowers                               = new List<Tile>();
        public float ScanTimer                                        = -2.0f;


        private PlayerThemeType _theme                                = PlayerThemeType.Default;
        /// <summary>
        /// None means the color is not assigned yet; AssignPositionAndTeamAndColorIf only picks a
        /// color while it is None.
        /// </summary>
        public PlayerColor _positionColor                             = PlayerColor.None;
        public float FactoryCannonRotation                            = Tile.ONEEIGHTY;
        public bool FactoryIsFiringNuke                               = true;
         
        public int  SymmetryLevel                                     = 1;
        public string __gamerTag                                      = "Unknown";
        public string _gamerTagSanitized                              = "Unknown";


        private StickStates LeftStickStates                           = new StickStates();
        private StickStates RightStickStates                          = new StickStates();
        /// <summary>
        /// Position and team both start as None, which AssignPositionAndTeamAndColorIf treats as
        /// unassigned.
        /// </summary>
        private PlayerPositionType _PlayerPosition                    = PlayerPositionType.None;
        private PlayerPositionType _PlayerTeam                        = PlayerPositionType.None;



        public PlayerDestinationProcessor PlayerTargetProcessor       = PlayerDestinationProcessor.NORTH; // really this should be a const as SOUTH is the only other option
        public float MapScrollSpeed                                   = 1500.0f;
        /// <summary>
        /// Starts at index 1 of AIDifficultyTimes, so that array needs at least two entries or this
        /// field initializer throws.
        /// </summary>
        public float TimeBetweenAIMovesSeconds                        = AIDifficultyTimes[1];
        /// <summary>
        /// An orthographic projection 3000 units wide and high, with near -100 and far 10000; it is
        /// separate from the perspective projection that SetupCamera puts on camera.
        /// </summary>
        private Matrix projection                                     = Matrix.CreateOrthographic(3000.0f, 3000.0f, -100, 10000);


        /// <summary>
        /// Field initializers have already run when this body starts, so Rules, ReticleTrackers and
        /// KeyBindingMap already exist as empty collections to add to. Steps that depend on each
        /// other are ordered: BuildCostCalc before the bomb trackers, and camera before
        /// SetupCamera.
        /// </summary>
        public Player()
        {
            // Created first because the bomb reticle trackers further down read BigBombCost and
            // EmpBombCost from it.
            BuildCostCalc    = new TileBuildCost(this);
            DrawContext      = new ScreenDrawContext(Gm.ScreenRect, GameWrapper.ComputeScale(Gm.ScreenRect));

            CalcGamerTag(false);

            // The null check on DirectionArrowTexture alone decides whether the whole block loads.
            // If it is already set when a Player is built, none of the textures below are
            // reloaded, so they are expected to load or skip as a group.
            if (DirectionArrowTexture == null)
            {
                DirectionArrowTexture        = Gm.Content.Load<Texture2D>("GUI\\directionarrow");
                DirectionArrowGlow           = Gm.Content.Load<Texture2D>("GUI\\directionarrowglow");
                TeamMarkerTexture            = Gm.Content.Load<Texture2D>("GUI\\teammarker");
                TeamMarkerGlow               = Gm.Content.Load<Texture2D>("GUI\\teammarkerglow");
                PortraitBackground           = Gm.Content.Load<Texture2D>("GUI\\portraitholder");


                SymmteryTwoFlipped           = Gm.Content.Load<Texture2D>("GUI\\symmetry_2_flipped");
                SymmteryFourTriangle         = Gm.Content.Load<Texture2D>("GUI\\symmetry_4_triangle");
                SymmteryTwoMirrored          = Gm.Content.Load<Texture2D>("GUI\\symmetry_2_mirrored");
                SymmteryFourMirrored         = Gm.Content.Load<Texture2D>("GUI\\symmetry_4_mirrored");

                YouLose1                     = Gm.Content.Load<Texture2D>("GUI\\youlose1");
                YouLose2                     = Gm.Content.Load<Texture2D>("GUI\\youlose2");
                YouLose3                     = Gm.Content.Load<Texture2D>("GUI\\youlose3");
                YouLose4                     = Gm.Content.Load<Texture2D>("GUI\\youlose4");
                YouLose5                     = Gm.Content.Load<Texture2D>("GUI\\youlose5");

                YouWin1                      = Gm.Content.Load<Texture2D>("GUI\\youwin1");
                YouWin2                      = Gm.Content.Load<Texture2D>("GUI\\youwin2");
                YouWin3                      = Gm.Content.Load<Texture2D>("GUI\\youwin3");
                YouWin4                      = Gm.Content.Load<Texture2D>("GUI\\youwin4");
                YouWin5                      = Gm.Content.Load<Texture2D>("GUI\\youwin5");

                LeftBumperButtonTexture      = Gm.Content.Load<Texture2D>("GUI\\leftbutton");
                RightBumperButtonTexture     = Gm.Content.Load<Texture2D>("GUI\\rightbutton");

                ShieldBarIn                  = Gm.Content.Load<Texture2D>("GUI\\turret_shieldbarin");
                ShieldBarOut                 = Gm.Content.Load<Texture2D>("GUI\\turret_shieldbarout");

                TruckFlatTireIcon            = Gm.Content.Load<Texture2D>("GUI\\truckicon_flattire");
                TruckPO1Icon                 = Gm.Content.Load<Texture2D>("GUI\\truckicon_pulledover1");
                TruckPO2Icon                 = Gm.Content.Load<Texture2D>("GUI\\truckicon_pulledover2");
                TruckEmpIcon                 = Gm.Content.Load<Texture2D>("GUI\\truckicon_emp");

                // Both branches fill the same three brake fields, so code that draws them does not
                // need to check the platform again.
                if (Detour.IsPC)
                {
                    brakeIcon1               = Gm.Content.Load<Texture2D>("GUI\\pc_brake1");
                    brakeIcon2               = Gm.Content.Load<Texture2D>("GUI\\pc_brake2");
                    brakeIcon3               = Gm.Content.Load<Texture2D>("GUI\\pc_brake3");                
                }
                else
                {
                    brakeIcon1               = Gm.Content.Load<Texture2D>("GUI\\brake1");
                    brakeIcon2               = Gm.Content.Load<Texture2D>("GUI\\brake2");
                    brakeIcon3               = Gm.Content.Load<Texture2D>("GUI\\brake3");                
                }

                FactorySel                   = Gm.Content.Load<Texture2D>("GUI\\Factoryselect");
                ItemBox                      = Gm.Content.Load<Texture2D>("GUI\\itembox");

                UpgradeTurretArmorTexture    = Gm.Content.Load<Texture2D>("GUI\\icon_turretup_armor_small");
                UpgradeTurretRateOfFireTexture = Gm.Content.Load<Texture2D>("GUI\\icon_turretup_rof_small");
                UpgradeTurretRangeTexture    = Gm.Content.Load<Texture2D>("GUI\\icon_turretup_ranged_small");
                UpgradeTurretDamageTexture   = Gm.Content.Load<Texture2D>("GUI\\icon_turretup_damage_small");
            }
            // Load Rules. All rules.
            Rules.Add(new BuildRoadRule(this));
            // Each rule is built with this player. Rules keeps them in the order they are added.
            Rules.Add(new LaunchTruckRule(this));
            Rules.Add(new AirTurretRule(this));
            Rules.Add(new BribePoliceRule(this));
            Rules.Add(new DonateRule(this));
            Rules.Add(new DonutShopRule(this));
            Rules.Add(new GroundTurretRule(this));
            Rules.Add(new LargeBombRule(this));

            // The same instance is held in TheDestroyTurretRule and in Rules, so it can be reached
            // directly without searching the list.
            TheDestroyTurretRule     = new DestroyTurretRule(this);
            Rules.Add(TheDestroyTurretRule);

            Rules.Add(new NailsRule(this));
            Rules.Add(new ShieldTruckRule(this));
            Rules.Add(new ScannerTowerRule(this));
            Rules.Add(new SmallBombRule(this));
            Rules.Add(new StreetSweeperRule(this));
            Rules.Add(new UpgradeTruckRule(this));

            // The renderer draws the scene through the drawSceneHandler callback and loads its
            // resources from Content.
            renderer                 = new Renderer(new Renderer.RenderSceneDelegate(drawSceneHandler), Gm.GraphicsDevice, Content);
            renderer.DrawParticles   = Gm.ShowParticles;
            // Set through the type name, so the flag is shared by every model and not just this
            // player's. Each new Player writes it again from Gm.SuperSimpleGraphics.
            PalmEngine.Rendering.Model.InstanceShadersOnly = Gm.SuperSimpleGraphics;
            // Gm.DrawComplex chooses which of the two raw pass values, cast straight to Pass, is
            // enabled.
            if (Gm.DrawComplex)
            {
                renderer.EnabledPasses = (Pass)63;
            }
            else
            {
                renderer.EnabledPasses = (Pass)15; 
            }
            // With an upward normal and D of -430, the plane holds the points where y equals 430.
            renderer.ReflectionPlane = new Plane(Vector3.Up, -430);

            scene                    = new Scene();
            camera                   = new Camera();
            // Must follow the camera assignment above, because SetupCamera writes View, Projection
            // and Position onto camera.
            SetupCamera();

            // Four slots, all empty at the start.
            Odos       = new OdometerDiplay[4] { null, null, null, null };

            // Constant Reticle Trackers:
            ReticleTrackers.Add(new ReticleTracker(this, -1,     DetourModel.TurretBaseModel.ModelId, DetourModel.TurretAirModel.ModelId,   DetourModel.TurretCircleModel.ModelId,       1300, 1.0f, false, 10, 0));
            // Trackers come in pairs that differ only in circle model, fourth-from-last float and
            // second-from-last int. TurretCircleModel pairs with 1.0f and 10;
            // TurretCircleModelBack pairs with 0.0f and 0. Pairs with -1 as the second argument
            // give a base and a top model id. Pairs with a number there pass -1 for both model
            // ids.
            ReticleTrackers.Add(new ReticleTracker(this, -1,     DetourModel.TurretBaseModel.ModelId, DetourModel.TurretAirModel.ModelId,   DetourModel.TurretCircleModelBack.ModelId,   1300, 0.0f, false, 0, 0));

            ReticleTrackers.Add(new ReticleTracker(this, -1,     DetourModel.TurretBaseModel.ModelId, DetourModel.TurretGroundModel.ModelId, DetourModel.TurretCircleModel.ModelId,      1300, 1.0f, false, 10, 0));
            ReticleTrackers.Add(new ReticleTracker(this, -1,     DetourModel.TurretBaseModel.ModelId, DetourModel.TurretGroundModel.ModelId, DetourModel.TurretCircleModelBack.ModelId,  1300, 0.0f, false, 0, 0));

            ReticleTrackers.Add(new ReticleTracker(this, -1,     DetourModel.TurretBaseModel.ModelId, DetourModel.ScannerTowerModel.ModelId, DetourModel.TurretCircleModel.ModelId,      1800, 1.0f, false, 10, 0));
            ReticleTrackers.Add(new ReticleTracker(this, -1,     DetourModel.TurretBaseModel.ModelId, DetourModel.ScannerTowerModel.ModelId, DetourModel.TurretCircleModelBack.ModelId,  1800, 0.0f, false, 0, 0));

            ReticleTrackers.Add(new ReticleTracker(this, 53,   -1, -1, DetourModel.TurretCircleModel.ModelId,      1800, 1.0f, false, 10, 0));
            ReticleTrackers.Add(new ReticleTracker(this, 53,   -1, -1, DetourModel.TurretCircleModelBack.ModelId,  1800, 0.0f, false, 0, 0));

            ReticleTrackers.Add(new ReticleTracker(this, 50,   -1, -1, DetourModel.TurretCircleModel.ModelId,      1300, 1.0f, false, 10, 0));
            ReticleTrackers.Add(new ReticleTracker(this, 50,   -1, -1, DetourModel.TurretCircleModelBack.ModelId,  1300, 0.0f, false, 0, 0));

            ReticleTrackers.Add(new ReticleTracker(this, 51,   -1, -1, DetourModel.TurretCircleModel.ModelId,      1300, 1.0f, false, 10, 0));
            ReticleTrackers.Add(new ReticleTracker(this, 51,   -1, -1, DetourModel.TurretCircleModelBack.ModelId,  1300, 0.0f, false, 0, 0));

            // Military Bombs
            ReticleTrackers.Add(new ReticleTracker(this, 41,     -1, -1, DetourModel.BombReticleModel.ModelId,    760,  1.0f, false, 0, BuildCostCalc.BigBombCost(this)));
            // Each bomb id gets two trackers with the same reticle model, a larger and a smaller
            // radius, and the flag false then true. The cost argument comes from BuildCostCalc
            // with this player.
            ReticleTrackers.Add(new ReticleTracker(this, 41,     -1, -1, DetourModel.BombReticleModel.ModelId,    360,  1.0f, true, 0, BuildCostCalc.BigBombCost(this)));
            ReticleTrackers.Add(new ReticleTracker(this, 42,     -1, -1, DetourModel.EMPReticleModel.ModelId,     1200, 1.0f, false, 0, BuildCostCalc.EmpBombCost(this)));
            ReticleTrackers.Add(new ReticleTracker(this, 42,     -1, -1, DetourModel.EMPReticleModel.ModelId,     300,  1.0f, true, 0, BuildCostCalc.EmpBombCost(this)));
            // Every binding code the player can use is listed here before
            // SetupDefaultKeyBindingMap builds the map from defaults.
            AllHotKeyCodes.Add(KeyBinding.BindingCode.BuildRoad);
            AllHotKeyCodes.Add(KeyBinding.BindingCode.BuildBridge);
            AllHotKeyCodes.Add(KeyBinding.BindingCode.BuildTunnel);
            AllHotKeyCodes.Add(KeyBinding.BindingCode.LaunchTruck);
            AllHotKeyCodes.Add(KeyBinding.BindingCode.FasterSpeed);
            AllHotKeyCodes.Add(KeyBinding.BindingCode.StreetSweeper);
            AllHotKeyCodes.Add(KeyBinding.BindingCode.Scan);
            AllHotKeyCodes.Add(KeyBinding.BindingCode.ShieldTruck);
            AllHotKeyCodes.Add(KeyBinding.BindingCode.Bribe);
            AllHotKeyCodes.Add(KeyBinding.BindingCode.DonateToCharity);
            AllHotKeyCodes.Add(KeyBinding.BindingCode.SmallBomb);
            AllHotKeyCodes.Add(KeyBinding.BindingCode.LargeBomb);
            AllHotKeyCodes.Add(KeyBinding.BindingCode.EmpBomb);
            AllHotKeyCodes.Add(KeyBinding.BindingCode.Nails);
            AllHotKeyCodes.Add(KeyBinding.BindingCode.BuildAirTurret);
            AllHotKeyCodes.Add(KeyBinding.BindingCode.BuildGroundTurret);
            AllHotKeyCodes.Add(KeyBinding.BindingCode.BuildDonutShop);
            AllHotKeyCodes.Add(KeyBinding.BindingCode.BuildScannerTower);
            AllHotKeyCodes.Add(KeyBinding.BindingCode.EditorBuildDamagedBridge);
            AllHotKeyCodes.Add(KeyBinding.BindingCode.EditorFactory);
            AllHotKeyCodes.Add(KeyBinding.BindingCode.EditorGarage);
            AllHotKeyCodes.Add(KeyBinding.BindingCode.EditorMine);
            AllHotKeyCodes.Add(KeyBinding.BindingCode.EditorGrass);
            AllHotKeyCodes.Add(KeyBinding.BindingCode.EditorMountain);
            AllHotKeyCodes.Add(KeyBinding.BindingCode.EditorJaggedMountains);
            AllHotKeyCodes.Add(KeyBinding.BindingCode.EditorRough);
            AllHotKeyCodes.Add(KeyBinding.BindingCode.EditorCity);
            AllHotKeyCodes.Add(KeyBinding.BindingCode.EditorWetlands);
            AllHotKeyCodes.Add(KeyBinding.BindingCode.EditorTrees);
            AllHotKeyCodes.Add(KeyBinding.BindingCode.EditorRubble);
            AllHotKeyCodes.Add(KeyBinding.BindingCode.EditorSuburbia);
            AllHotKeyCodes.Add(KeyBinding.BindingCode.EditorFarm);
            AllHotKeyCodes.Add(KeyBinding.BindingCode.EditorScannerTower);
            AllHotKeyCodes.Add(KeyBinding.BindingCode.EditorDonutShoppe);
            AllHotKeyCodes.Add(KeyBinding.BindingCode.UpgradeTurrets);
            AllHotKeyCodes.Add(KeyBinding.BindingCode.PlaceGoldmine);
            AllHotKeyCodes.Add(KeyBinding.BindingCode.PlaceJaggedMountain);
            AllHotKeyCodes.Add(KeyBinding.BindingCode.PlaceHill);
            AllHotKeyCodes.Add(KeyBinding.BindingCode.PlaceCity);
            AllHotKeyCodes.Add(KeyBinding.BindingCode.PlaceWetlands);
            AllHotKeyCodes.Add(KeyBinding.BindingCode.PlaceRough);
            AllHotKeyCodes.Add(KeyBinding.BindingCode.UpgradeTurretArmor);
            AllHotKeyCodes.Add(KeyBinding.BindingCode.UpgradeTurretDamage);
            AllHotKeyCodes.Add(KeyBinding.BindingCode.UpgradeTurretRange);
            AllHotKeyCodes.Add(KeyBinding.BindingCode.UpgradeTurretRateOfFire);
            // Runs after the hotkey list is filled and writes into this player's own
            // KeyBindingMap.
            SetupDefaultKeyBindingMap(KeyBindingMap);
          

            // Both odometers start at the origin. They differ only in their second argument, 2 for
            // item cost and 3 for coins.
            ItemCostOdo                  = new OdometerDiplay(new Point(0, 0),            2, 0, 0.2f, false);
            MyCoinsOdo                   = new OdometerDiplay(new Point(0, 0),            3, 0, 0.2f, false);
        }

        /// <summary>
        /// Can be called again at any time to rebuild the view and projection from the current
        /// ViewPoint, LookAtPoint and back buffer size.
        /// </summary>
        public void SetupCamera()
        {
            // The aspect ratio is width over height of the back buffer, for example 1920 / 1080 ≈
            // 1.78. The float casts prevent integer division, which would give 1.
            aspectRatio                  = (float)Gm.GraphicsDevice.PresentationParameters.BackBufferWidth / (float)Gm.GraphicsDevice.PresentationParameters.BackBufferHeight;
            // Vector3.Down * 300 is (0, -300, 0), so the camera looks 300 units below LookAtPoint.
            // For example, a LookAtPoint of (0, 0, 0) becomes a target of (0, -300, 0).
            camera.View                  = Matrix.CreateLookAt(ViewPoint, LookAtPoint + (Vector3.Down * 300), Vector3.Up);
            // Uses a 35-degree vertical field of view, with a near plane at 8 and a far plane at
            // 10000. Anything closer than 8 or farther than 10000 is clipped.
            camera.Projection            = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(35.0f), aspectRatio, 8.0f, 10000.0f);
             
            // Matches the eye point used in the view matrix above.
            camera.Position              = ViewPoint;
        }

        // assigns position and team IF if it wasn't already assigned. Mostly at the outset of a campaign game, but we also use it
        // at the beginning of LinkUp, where it must assign these things.
        public void AssignPositionAndTeamAndColorIf(bool forceTeamColorsIfTeamGame)
        {
            // "forceTeamColorsIfTeamGame" is intended to be passed as true, when called from JoinScreen so that colors are applied
            // according to the rules that we want them to be.
            if (forceTeamColorsIfTeamGame)
            {
                // Clearing both makes the team and color steps below run again. This happens for
                // any game type, and position and factory are not cleared.
                PlayerTeam               = PlayerPositionType.None;
                PositionColor            = PlayerColor.None;
            }

            // Assign Team
            if (PlayerTeam == PlayerPositionType.None)
            {
                // Team is settled first, because the color step below chooses its palette from
                // PlayerTeam.
                AssignToLeastUsedRedBlueTeam();
            }        

 
            // Assign Player a position
            if (PlayerPosition == PlayerPositionType.None)
            {
                // Position must be set before the factory step, which stamps PlayerPosition as the
                // factory's Owner.
                AssignToUnusedPlayerPosition();
            }

            // Assign Color(s) based on the pool of unassigned color
            if (PositionColor == PlayerColor.None)
            {
                // FreeForAll is checked before the team, so in that mode the team does not affect
                // color. TeamThree gets Green without checking whether another player has it. Any
                // other team value leaves the color as None.
                if (Gm.GameType == GT.FreeForAll)
                {
                    AssignAnUnusedFreeForAllColor();
                }
                else if (PlayerTeam == PlayerPositionType.TeamTwo)
                {
                    AssignAnUnusedBlueTeamShade();
                }
                else if (PlayerTeam == PlayerPositionType.TeamOne)
                {
                    AssignAnUnusedRedTeamShade();
                }
                else if (PlayerTeam == PlayerPositionType.TeamThree)
                {
                    PositionColor        = PlayerColor.Green;
                }

                // The AI gamer tag is only set on a pass that also assigned a color, because this
                // step sits inside the color block.
                if (IsAI)
                {
                    SetGamerTagForAI();
                }
            }

            // Assign factory if it hasn't been
            if (FactoryTile == null)
            {
                // FreeForAll looks only for an owned-suggested factory. Other modes try a
                // team-suggested factory first and fall back to the owned-suggested one.
                if (Gm.GameType == GT.FreeForAll)
                {
                    FactoryTile          = Sc.FindSuggestedOwnedFactoryUnowned(this);
                }
                else
                {
                    FactoryTile          = Sc.FindSuggestedTeamFactoryUnowned(this);
                    if (FactoryTile == null)
                    {
                        FactoryTile      = Sc.FindSuggestedOwnedFactoryUnowned(this);
                    }
                }

                // The last fallback is any unowned factory. If that also returns null, FactoryTile
                // stays null and no owner is set.
                if (FactoryTile == null)
                {
                    FactoryTile          = Sc.FindUnownedFactory();
                }

                if (FactoryTile != null)
                {
                    // Marks the factory with the seat position chosen above, not with the team.
                    FactoryTile.Owner    = PlayerPosition;
                }

                // Runs whenever FactoryTile was null on entry, even when no factory was found.
                Sc.ValidateFactoriesListAndMineAndGarageCounts();           
            }
        }

        /// <summary>
        /// Takes the first of Red, Pink and Orange that no player uses. If all three are taken,
        /// PositionColor is left as it was.
        /// </summary>
        private void AssignAnUnusedRedTeamShade()
        {
            if (Gm.FindPlayerByColor(PlayerColor.Red) == null)
            {
                PositionColor            = PlayerColor.Red;
            }
            else if (Gm.FindPlayerByColor(PlayerColor.Pink) == null)
            {
                PositionColor            = PlayerColor.Pink;
            }
            else if (Gm.FindPlayerByColor(PlayerColor.Orange) == null)
            {
                PositionColor            = PlayerColor.Orange;
            }

            // In Merge games this runs after the search and sets Red whatever was chosen above, so
            // every red-team player there gets the same color.
            if (Gm.GameType == GT.Merge)
            {
                PositionColor            = PlayerColor.Red;
            }
        }

        /// <summary>
        /// Same search as the red version, in the order Blue, Cyan, Purple. It leaves the color
        /// unchanged if all three are used.
        /// </summary>
        private void AssignAnUnusedBlueTeamShade()
        {
            if (Gm.FindPlayerByColor(PlayerColor.Blue) == null)
            {
                PositionColor           = PlayerColor.Blue;;
            }
            else if (Gm.FindPlayerByColor(PlayerColor.Cyan) == null)
            {
                PositionColor           = PlayerColor.Cyan;
            }
            else if (Gm.FindPlayerByColor(PlayerColor.Purple) == null)
            {
                PositionColor           = PlayerColor.Purple;
            }

            // In Merge games every blue-team player ends up Blue, whatever the lookups above
            // found.
            if (Gm.GameType == GT.Merge)
            {
                PositionColor           = PlayerColor.Blue;
            }
        }

        /// <summary>
        /// Tries the player's preferred free-for-all color first, then Red, Blue and Green, taking
        /// the first that no player uses.
        /// </summary>
        private void AssignAnUnusedFreeForAllColor()
        {
            // The preference is used only when it is set and no player already has it. Otherwise
            // the search falls through to the fixed order.
            if ((PositionColorFreeForAll != PlayerColor.None) && (Gm.FindPlayerByColor(PositionColorFreeForAll) == null))
            {
                PositionColor           = PositionColorFreeForAll;
            }
            else if (Gm.FindPlayerByColor(PlayerColor.Red) == null)
            {
                PositionColor           = PlayerColor.Red;
            }
            else if (Gm.FindPlayerByColor(PlayerColor.Blue) == null)
            {
                PositionColor           = PlayerColor.Blue;
            }
            else if (Gm.FindPlayerByColor(PlayerColor.Green) == null)
            {
                PositionColor           = PlayerColor.Green;
            }
            else
            {
                // Yellow is the final case and is given without a lookup, so it is assigned even
                // if another player already has it.
                PositionColor           = PlayerColor.Yellow;
            }            
        }

        /// <summary>
        /// Takes the lowest free seat from One to Three. Four is the final case.
        /// </summary>
        private void AssignToUnusedPlayerPosition()
        {
            if (Gm.FindPlayerByPosition(PlayerPositionType.One) == null)
            {
                PlayerPosition           = PlayerPositionType.One;
            }
            else if (Gm.FindPlayerByPosition(PlayerPositionType.Two) == null)
            {
                PlayerPosition           = PlayerPositionType.Two;
            }
            else if (Gm.FindPlayerByPosition(PlayerPositionType.Three) == null)
            {
                PlayerPosition           = PlayerPositionType.Three;
            }
            else
            {
                // Four is assigned without checking whether another player already holds it.
                PlayerPosition           = PlayerPositionType.Four;
            }
        }

        /// <summary>
        /// Counts current TeamOne and TeamTwo players and puts this one on the smaller side.
        /// Players with any other team value, None included, are not counted.
        /// </summary>
        private void AssignToLeastUsedRedBlueTeam()
        {
            int countRed = 0;
            int countBlue = 0;
            foreach (Player player in Gm.Players)
            {
                if (player.PlayerTeam == PlayerPositionType.TeamOne)
                {
                    countRed++;
                }
                else if (player.PlayerTeam == PlayerPositionType.TeamTwo)
                {
                    countBlue++;
                }
            }

            // A tie goes to TeamOne. For example, 1 red and 1 blue gives TeamOne, while 2 red and
            // 1 blue gives TeamTwo.
            if (countBlue < countRed)
            {
                PlayerTeam               = PlayerPositionType.TeamTwo;
            }
            else
            {
                PlayerTeam               = PlayerPositionType.TeamOne;
            }
        }

        public void SetupInGameGuiItems(bool editor)
        {
            // Derived only from the editor flag. Outside the editor this is true, which enables
            // the vehicle, weapons and regular economy menus below.
            bool isSinglePlayerGame    = !editor;

            // All submenu references are cleared first, so any category not rebuilt in this call
            // stays null instead of pointing at a disposed component.
            TerrainButtonList                    = null;
            RoadsButtonList                      = null;
            VehicleButtonList                    = null;
            WeaponsButtonListButtonList          = null;
            UpgradeTurretButtonList              = null;
            FactoryButtonList                    = null;
            EconomyButtonList                    = null;
            // Disposes the old components under ViewArea before the new category column is
            // attached to it.
            ViewArea.DisposeAllChildern();



            // Categories
            VerticalCategoryIcons                = new VerticalIconButtonListComponent(ViewArea);
            // The category column is anchored center-left, with its X offset passed through
            // Gm.Adjust80PercentLeft.
            VerticalCategoryIcons.LocationMethod = ScreenComponent.LocationMethodEnum.CenterLeft;
            VerticalCategoryIcons.X              = Gm.Adjust80PercentLeft(20);
 


            // In-editor subemenus
            if (editor)
            {
                // Each submenu is created with VerticalCategoryIcons as its parent and tagged
                // through ClientInt with its MenuItemId, then filled by its Setup method.
                TerrainButtonList                = new HorizontalIconButtonListComponent(VerticalCategoryIcons, "GUI\\mountaintile_icon");
                TerrainButtonList.ClientInt      = (int)MenuItemId.MainGameMenuTerrain;
                SetupTerrainSubmenu(editor);
            }

            // Turret defense gets the turret upgrades category in place of Roads. Exactly one of
            // the two is built.
            if (Gm.IsTurretDefense)
            {
                // Menu items for the Turret Upgrades submenu.
                UpgradeTurretButtonList          = new HorizontalIconButtonListComponent(VerticalCategoryIcons, "GUI\\upgradeturret_icon");
                // The submenu is tagged with the upgrades MenuItemId through ClientInt before
                // SetupTurretUpgradesSubmenu fills it.
                UpgradeTurretButtonList.ClientInt = (int)MenuItemId.MainGameMenuUpgrades;
                SetupTurretUpgradesSubmenu(editor);
            }
            else
            {
                // Menu items for the Roads submenu.
                RoadsButtonList                  = new HorizontalIconButtonListComponent(VerticalCategoryIcons, "GUI\\roads_icon");
                // Roads is built only when the game is not turret defense. With editor false the
                // result is Roads, Vehicles, Weapons and Economy; with editor true the result is
                // Terrain, Roads, Factory and Economy.
                RoadsButtonList.ClientInt        = (int)MenuItemId.MainGameMenuRoads;
                SetupRoadsSubmenu(editor);
            }

            if (editor)
            {
                // The factory category exists only in the editor.
                FactoryButtonList                    = new HorizontalIconButtonListComponent(VerticalCategoryIcons, "GUI\\factory_icon");
                FactoryButtonList.ClientInt          = (int)MenuItemId.MainGameMenuFactory;
                SetupFactorySubmenu(editor);
            }

            // Menu items for the Vehicle submenu.
            if (isSinglePlayerGame && !Gm.IsTurretDefense)
            {
                // Vehicles and Weapons are added together, only outside the editor and only when
                // the game is not turret defense.
                VehicleButtonList                = new HorizontalIconButtonListComponent(VerticalCategoryIcons, "GUI\\vehicle_icon");
                VehicleButtonList.ClientInt      = (int)MenuItemId.MainGameMenuVehicles;
                SetupVehicleSubmenu(editor);

                // Menu items for the Weapons submenu.
                WeaponsButtonListButtonList      = new HorizontalIconButtonListComponent(VerticalCategoryIcons, "GUI\\explosions_icon");
                WeaponsButtonListButtonList.ClientInt = (int)MenuItemId.MainGameMenuWeapons;
                SetupWeaponsSubmenu(editor);
            }



            // Menu items for the  Economy Subemenu.
            EconomyButtonList                = new HorizontalIconButtonListComponent(VerticalCategoryIcons, "GUI\\economy_icon");
            // Economy is always built. Only its contents differ: the regular set outside the
            // editor and the editor set otherwise.
            EconomyButtonList.ClientInt      = (int)MenuItemId.MainGameMenuEconomy;
            if (isSinglePlayerGame)
            {
                SetupEconomySubmenu(editor);
            }
            else
            {
                SetupEconomyEditorSubmenu(editor);
            }



            // Layout runs once, after every category and its items exist.
            VerticalCategoryIcons.Layout();
            // Focus goes to the first category. The loop then puts each submenu's focus on its own
            // first item, so every menu opens at its top entry.
            VerticalCategoryIcons.SetFocusToNthItem(0);
            for (int i = 0; i < VerticalCategoryIcons.Children.Count; i++)
            {
                VerticalCategoryIcons.Children[i].SetFocusToNthItem(0);
            }
            
            // Called last, after the new menus are in place.
            ResetInGameMenu();
        }
    }
}
