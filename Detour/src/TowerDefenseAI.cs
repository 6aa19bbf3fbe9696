/*
 * Runs a wave-based tower-defence mode: trucks leave garages and drive toward lower X while
 * ground, air and scanner turrets on the board damage or freeze them. Update is the per-frame
 * entry; after the inter-round pause the leader box launches a truck every interval, then
 * exploding rows, turrets, trucks and round state advance in that order. The leader box applies
 * damage, decides removals and broadcasts launches, hits, explosions, freezes and round changes
 * through the communicators. GameStarted resets the counters, hooks the truck removal callback
 * that counts exploded trucks, and reloads the grass points handed out one per wave.
 */
using Detour.Achievements;
using Detour.AIRules;
using Detour.Communicators;
using Detour.GamePlay;
using Detour.Properties;
namespace Detour
{
    using System;
    using System.Collections.Generic;

    using Microsoft.Xna.Framework;

    public class TowerDefenseAI : DetourBase
    {
        #region Fields

        /// <summary>
        /// Accumulates DeltaT between launches; the interval is subtracted rather than zeroed, so
        /// leftover time carries into the next launch.
        /// </summary>
        private float truckLaunchTimer = 0;

        /// <summary>
        /// Live trucks; entries leave only through the second pass of UpdateTrucks, and FindTruck
        /// and RemoveTruck search it by Id.
        /// </summary>
        public List<Truck> Trucks = new List<Truck>();

        /// <summary>
        /// Coordinates sent one per wave in the InterRound message; GameStarted loads twelve, and
        /// once the list is empty UpdateRoundState sends (0, 0).
        /// </summary>
        private List<Point> NewGrassPoints = new List<Point>();

        private float truckLaunchIntervalSec = 3f;

        /// <summary>
        /// Row currently being cleared tile by tile; -1 means idle, and UpdateExplodingRow then
        /// takes the next row from explodingRowQueue.
        /// </summary>
        private int explodingRowY = -1;

        /// <summary>
        /// Next column to clear in explodingRowY, running from 0 to WidthInTiles - 1.
        /// </summary>
        private int explodingRowX;

        /// <summary>
        /// Seconds until the next tile of the exploding row is cleared; reset to 0.2 after each
        /// tile.
        /// </summary>
        private float explodingRowDelay;

        /// <summary>
        /// Rows waiting to explode, first in first out, added by StartExplodingRow.
        /// </summary>
        private List<int> explodingRowQueue = new List<int>();

        /// <summary>
        /// Total waves finished; Round and Wave split it into groups of five.
        /// </summary>
        private int _roundCounter;

        /// <summary>
        /// Raised by TruckRemovalCallback; reaching trucksPerRound ends the wave.
        /// </summary>
        public int TrucksExplodedThisRound;

        public int TrucksLaunchedThisRound;

        public int trucksPerRound = 20;

        /// <summary>
        /// Seconds left before trucks launch; counts down in Update.
        /// </summary>
        public float InterRoundPauseTimer = 5f;

        /// <summary>
        /// Shared by every ground turret: HitTruck sets it to 0.2 s after a ground shot and
        /// CheckHitsOnRow refuses ground shots while it is positive, so ground turrets together
        /// fire at most once per 0.2 s.
        /// </summary>
        private float CannonDelay;

        /// <summary>
        /// Reset to 5 each game and lowered once per StartExplodingRow call.
        /// </summary>
        private int FactoriesCount = 5;

        #endregion Fields

        #region Methods

        /// <summary>
        /// Advances the wave counter; the moment it reaches 10, and achievements are enabled, the
        /// Like a Brick achievement is awarded.
        /// </summary>
        private void IncWave()
        {
            _roundCounter++;
            if ((_roundCounter == 10) && (AchievementMgr.Enabled))
            {
                AMgr.AchievementAchieved("NEW_ACHIEVEMENT_1_28"); // "Like a Brick" (NEW_ACHIEVEMENT_1_28)
            }
        }

        /// <summary>
        /// Round is the counter divided by five and Wave the remainder, so counter 7 gives Round 1
        /// and Wave 2; the setter assigns the raw counter.
        /// </summary>
        public int Round
        {
            get
            {
                return _roundCounter / 5;
            }
            set
            {
                _roundCounter = value;
            }
        }

        public int Wave
        {
            get
            {
                return _roundCounter % 5;
            }
        }

        /// <summary>
        /// Resets all per-game state, points Truck's static removal callback at this instance,
        /// refills the grass list in its fixed order and resets each tile; the first launch then
        /// waits the 15 s pause set last.
        /// </summary>
        public void GameStarted()
        {
            _roundCounter = 0;
            this.trucksPerRound = 20;
            this.TrucksExplodedThisRound = 0;
            this.TrucksLaunchedThisRound = 0;
            this.InterRoundPauseTimer = 5f;
            this.explodingRowQueue.Clear();
            this.explodingRowY = -1;
            this.explodingRowX = 0;

            Trucks.Clear();
            truckLaunchTimer = 0f;

            FactoriesCount = 5;

            // In this class only this callback raises TrucksExplodedThisRound, so without the hook
            // no wave would end.
            Truck.TruckRemovalCallback = TruckRemovalCallback;

            NewGrassPoints.Clear();
            NewGrassPoints.Add(new Point(2, 4));
            NewGrassPoints.Add(new Point(6, 6));
            NewGrassPoints.Add(new Point(2, 0));
            NewGrassPoints.Add(new Point(6, 0));
            NewGrassPoints.Add(new Point(2, 10));
            NewGrassPoints.Add(new Point(6, 4));
            NewGrassPoints.Add(new Point(2, 6));
            NewGrassPoints.Add(new Point(6, 8));
            NewGrassPoints.Add(new Point(2, 8));
            NewGrassPoints.Add(new Point(6, 2));
            NewGrassPoints.Add(new Point(2, 2));
            NewGrassPoints.Add(new Point(6, 10));

            // Every tile gets its own GameStarted reset.
            for (int y = 0; y < Sc.HeightInTiles; y++)
            {
                for (int x = 0; x < Sc.WidthInTiles; x++)
                {
                    Tile t = Sc.Board[y][x];
                    t.GameStarted();
                }
            }

            InterRoundPauseTimer = 15f;
        }

        /// <summary>
        /// Per-frame driver; a hard pause skips everything, turrets and trucks included.
        /// </summary>
        public void Update()
        {
            if (Gm.IsGameHardPaused)
            {
                return;
            }

            // Once a winner is set, Escape ends the game.
            if (Gm.WinnerGamertag != null && Gm.ALocalGamer.IsPressed(KeyBinding.BindingCode.Escape))
            {
                Gm.EndGame();
            }

            // When no garage is left, the host names no winner; the Winner message ends the game.
            if (GarageCount == 0)
            {
                Gm.WinnerGamertagHost = Resources.no_winner;
            }

            // While the pause runs no trucks launch, but rows, turrets and trucks below still
            // update.
            if (InterRoundPauseTimer > 0)
            {
                InterRoundPauseTimer -= DeltaT;
            }
            else
            {
                // Only the leader box launches, and only until trucksPerRound trucks have left
                // this wave; with a 3 s interval, 20 trucks take about 60 s to launch.
                if (Gm.IsLeaderBox && TrucksLaunchedThisRound < this.trucksPerRound)
                {
                    truckLaunchTimer += DeltaT;
                    if (truckLaunchTimer > truckLaunchIntervalSec)
                    {
                        // Subtracting keeps the overshoot; at most one truck launches per frame
                        // even after a long frame.
                        truckLaunchTimer -= truckLaunchIntervalSec;
                        LaunchTruck();
                    }
                }
            }

            UpdateExplodingRow();

            UpdateTurrets();
            UpdateTrucks();
            UpdateRoundState();
        }

        /// <summary>
        /// Ends a wave once exploded trucks reach trucksPerRound: advances the counter, takes the
        /// next grass point, restarts a 15 s pause, zeroes both counters and broadcasts InterRound
        /// with the grass coordinates and the new counter.
        /// </summary>
        private void UpdateRoundState()
        {
            if (TrucksExplodedThisRound >= this.trucksPerRound)
            {
                Point newGrass = new Point(0, 0);
                IncWave();
                if (NewGrassPoints.Count > 0)
                {
                    newGrass = NewGrassPoints[0];
                    NewGrassPoints.RemoveAt(0);
                }

                this.InterRoundPauseTimer = 15f;
                TrucksExplodedThisRound = 0;
                TrucksLaunchedThisRound = 0;
                Communicator.Communicators[(int)InterRound.Id].Broadcast(
                    Gm.ALocalGamer,
                    newGrass.X,
                    newGrass.Y,
                    (ushort)_roundCounter);
            }
        }

        /// <summary>
        /// Hooked as Truck's static removal callback in GameStarted; each call counts one truck
        /// toward ending the wave.
        /// </summary>
        public void TruckRemovalCallback(object sender, EventArgs e)
        {
            TrucksExplodedThisRound++;
        }

        /// <summary>
        /// Two passes: the first updates each truck and decides removal, halts and spacing, the
        /// second removes marked trucks, so the list does not shrink while the first pass indexes
        /// it.
        /// </summary>
        private void UpdateTrucks()
        {
            const float MIN_TRUCK_SPACING = 350f;

            for (int i = 0; i < Trucks.Count; i++)
            {
                Truck t = Trucks[i];
                t.Update();
                Tile tile = Sc.Board[t.BoardY][t.BoardX];

                if (Gm.IsLeaderBox)
                {
                    // The leader marks a truck for removal when it passes X 120 or stands on a
                    // tile that is neither roadway, garage nor wetlands, and broadcasts
                    // TruckExploded with the last argument true, where a turret kill sends false.
                    if (!t.NeedsRemoval && !t.IsExploding && (t.LocationWorld.X < 120 || (!tile.IsRoadway && !tile.IsAddonGarage && !tile.IsWetlands)))
                    {
                        t.NeedsRemoval = true;
                        Communicator.Communicators[(int)TruckExploded.Id].Broadcast(
                            Gm.ALocalGamer,
                            t.BoardX,
                            t.BoardY,
                            t.Id,
                            Sc.TotalRowsScrolled,
                            true);
                    }
                }
                // Any box drops a truck that has left the board past X 0, without a broadcast.
                if (t.LocationWorld.X < 0)
                {
                    t.NeedsRemoval = true;
                }

                // Wetlands hold a truck for 3 s, and such a truck skips the spacing check.
                if (tile.IsWetlands)
                {
                    t.TemporaryHaltTime = 3f;
                }
                else
                {
                    // Trucks move toward lower X, so a positive dist means t2 is ahead in the same
                    // lane; closer than 350 units halts t for 0.5 s. Example: t at X 800 and t2 at
                    // 600 give dist 200 and a halt; t2 at 900 gives -100 and no halt.
                    for (int j = 0; j < Trucks.Count; j++)
                    {
                        Truck t2 = Trucks[j];
                        if ((j != i) && (t2.LocationWorld.Z == t.LocationWorld.Z))
                        {
                            float dist = (t.LocationWorld.X - t2.LocationWorld.X);
                            if ((dist < MIN_TRUCK_SPACING) && (dist > 0))
                            {
                                t.TemporaryHaltTime = 0.5f;
                            }
                        }
                    }
                }
            }

            // A marked truck is removed only once its ExplodingTimer is positive; i steps back so
            // the element shifted into slot i is not skipped.
            for (int i = 0; i < Trucks.Count; i++)
            {
                if (Trucks[i].NeedsRemoval && Trucks[i].ExplodingTimer > 0)
                {
                    Trucks[i].UpdateModelsList();
                    Trucks[i].PreRemoval();

                    Trucks.RemoveAt(i);
                    i--;
                }
            }
        }

        /// <summary>
        /// Scans the board once per frame and fires ready turrets; the first CheckHitsOnRow that
        /// hits returns from the whole method, so tiles after it wait for the next frame.
        /// </summary>
        private void UpdateTurrets()
        {
            // Ticks the shared ground-turret delay once per frame, not once per turret.
            CannonDelay -= DeltaT;

            for (int y = 0; y < Sc.HeightInTiles; y++)
            {
                for (int x = 0; x < Sc.WidthInTiles; x++)
                {
                    Tile t = Sc.Board[y][x];
                    // A ground turret fires only when its own cooldown has run out.
                    if (t.IsGroundTurret && t.CannonCooldownTimer <= 0)
                    {
                        if (CheckHitsOnRow(x, y, t))
                        {
                            return;
                        }
                    }
                    else
                    {
                        if (t.IsAirTurret)
                        {
                            // An air turret with a target keeps turning toward it and damaging it
                            // every frame; the 0.25 s laser timer and the AirShotList entry, added
                            // once, keep the beam shown.
                            if (t.TargetVehicle != null)
                            {
                                t.UpdateSlewAnimation(t.TargetVehicle.LocationWorld, true);
                                t.LaserShotTimer = 0.25f;
                                if (!Tile.AirShotList.Contains(t))
                                {
                                    Tile.AirShotList.Add(t);
                                }
                                HitTruck(t, t.TargetVehicle as Truck);
                            }
                            else
                            {
                                if (t.CannonCooldownTimer <= 0)
                                {
                                    if (t.TargetVehicle == null)
                                    {
                                        // Without a target, the air turret searches its own row,
                                        // then one and two rows up and down, stopping at the first
                                        // row that yields a hit.
                                        if (CheckHitsOnRow(x, y, t) || CheckHitsOnRow(x, y - 1, t) ||
                                            CheckHitsOnRow(x, y + 1, t) || CheckHitsOnRow(x, y - 2, t) ||
                                            CheckHitsOnRow(x, y + 2, t))
                                        {
                                            return;
                                        }
                                    }
                                }
                            }
                        }
                        else if (t.IsScannerTower)
                        {
                            // Scanner towers act only on the leader box, which broadcasts the
                            // freeze.
                            if (t.CannonCooldownTimer <= 0 && Gm.IsLeaderBox)
                            {
                                // Range is (range level + 1.5) tiles, squared so it compares with
                                // squared distance without a square root. Example: level 1 gives
                                // 2.5 tiles, and a truck 2 tiles off in X and 1 in Z is 5 squared
                                // tiles, under 6.25, so it is caught.
                                float range = t.TurretUpgradeLevelRange + 1.5f;
                                range *= Scenario.TileSpacing;
                                range *= range;

                                List<Truck> vList = null;
                                foreach (Truck t2 in Trucks)
                                {
                                    float dx = t2.LocationWorld.X - t.LocationWorld.X;
                                    float dz = t2.LocationWorld.Z - t.LocationWorld.Z;
                                    float gap2 = (dx * dx) + (dz * dz);
                                    if (gap2 < range)
                                    {
                                        if (vList == null)
                                        {
                                            vList = new List<Truck>();
                                        }
                                        vList.Add(t2);
                                        // The 15 s tower cooldown starts only when at least one
                                        // truck is in range, so an idle tower stays ready.
                                        t.CannonCooldownTimer = 15f;
                                    }
                                }
                                if (vList != null)
                                {
                                    // The freeze value grows by 2 per damage level: level 0 sends
                                    // 5, level 2 sends 9.
                                    float cooldown = 5.0f + (2.0f * t.TurretUpgradeLevelDamage);
                                    Communicator.Communicators[(int)FreezeTowerFired.Id].Broadcast(Gm.ALocalGamer, t.BoardX, t.BoardY, cooldown, vList);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when turret t damaged something for row y; a live existing target is hit
        /// first whatever row is passed, which also ends the air turret's row sweep at its first
        /// call.
        /// </summary>
        private bool CheckHitsOnRow(int x, int y, Tile t)
        {
            // Rows off the board are ignored, and ground turrets hold fire while the shared
            // CannonDelay is positive.
            if (Sc.IsOffBoard(0, y) || ((CannonDelay > 0) && t.IsGroundTurret))
            {
                return false;
            }

            const int IDEAL_TARGETING_RANGE = 2;

            int hitCount = 0;
            if (t.TargetVehicle != null && !t.TargetVehicle.NeedsRemoval && !t.TargetVehicle.IsExploding)
            {
                HitTruck(t, t.TargetVehicle as Truck);
                return true;
            }
            // Lookahead is range level + 2 columns. Example: a ground turret at x 3 with level 1
            // scans columns 4 to 6, while an air turret scans from column 0 up to 6; both stop
            // before the last column, WidthInTiles - 1.
            int targetingLookaheadColumns = t.TurretUpgradeLevelRange + IDEAL_TARGETING_RANGE;
            for (int col = t.IsAirTurret ? 0 : x + 1;
                col < Sc.WidthInTiles - 1 && col <= x + targetingLookaheadColumns;
                col++)
            {
                foreach (var truck in Trucks)
                {
                    // A ground turret hits every live truck in the scanned cells; an air turret
                    // locks onto the first one found and returns.
                    if (truck.BoardY == y && truck.BoardX == col && !truck.NeedsRemoval && !truck.IsExploding)
                    {
                        if (t.IsAirTurret)
                        {
                            t.TargetVehicle = truck;
                            Gm.PlayLocalSfx(t, "action_airturretfire");
                        }
                        HitTruck(t, truck);
                        hitCount++;
                        if (t.IsAirTurret)
                        {
                            return true;
                        }
                    }
                }
            }

            return hitCount > 0;
        }

        /// <summary>
        /// Applies one shot from turret t to truck tr: every box resets the turret's 5 s cooldown
        /// and laser timer, while damage, rewards and broadcasts happen only on the leader box.
        /// </summary>
        private void HitTruck(Tile t, Truck tr)
        {
            t.CannonCooldownTimer = 5f;
            t.LaserShotTimer = 0.25f;
            if (t.IsGroundTurret)
            {
                // Blocks all ground turrets for 0.2 s through CheckHitsOnRow.
                CannonDelay = 0.2f;
            }

            if (Gm.IsLeaderBox)
            {
                // Damage is the truck's Shields times (1 + damage level); air turrets hit every
                // frame, so DeltaT turns theirs into a per-second rate. Example: Shields 0.5 at
                // level 2 loses 1.5 per ground shot, or 1.5 per second under an air beam.
                if (t.IsAirTurret)
                {
                    tr.HitPoints -= (DeltaT * tr.Shields * (1 + t.TurretUpgradeLevelDamage));
                }
                else
                {
                    tr.HitPoints -= (tr.Shields * (1 + t.TurretUpgradeLevelDamage));
                }

                // The NeedsRemoval and IsExploding checks credit a kill once, so a second shot on
                // the same truck pays nothing.
                if (tr.HitPoints <= 0 && !tr.NeedsRemoval && !tr.IsExploding)
                {
                    tr.NeedsRemoval = true;
                    t.TargetVehicle = null;

                    // Wave 4 kills pay (1 + gold mines) × garages coins and a flat 500 points;
                    // other waves pay 1 + gold mines coins and 10 points per garage. Example: 2
                    // mines and 3 garages give 9 coins in wave 4, otherwise 3 coins and 30 points.
                    if (Gm.TowerAI.Wave == 4)
                    {
                        Gm.ALocalGamer.Coins += (1 + GoldMineCount) * GarageCount;
                        Gm.ALocalGamer.Stats.Score += 500;
                    }
                    else
                    {
                        Gm.ALocalGamer.Coins += 1 + GoldMineCount;
                        Gm.ALocalGamer.Stats.Score += 10 * GarageCount;
                    }
                    Communicator.Communicators[(int)TruckExploded.Id].Broadcast(
                        Gm.ALocalGamer,
                        tr.BoardX,
                        tr.BoardY,
                        tr.Id,
                        Sc.TotalRowsScrolled,
                        false);

                    return;
                }

                // Only ground hits that leave the truck alive are broadcast; per-frame air damage
                // is not sent.
                if (t.IsGroundTurret)
                {
                    Communicator.Communicators[(int)TruckHit.Id].Broadcast(Gm.ALocalGamer, tr.Id, tr.HitPoints);
                }
            }
        }

        /// <summary>
        /// Queues a row for UpdateExplodingRow and lowers FactoriesCount; several calls queue
        /// several rows.
        /// </summary>
        public void StartExplodingRow(int boardY)
        {
            this.explodingRowQueue.Add(boardY);
            this.FactoriesCount--;
            return;
        }

        /// <summary>
        /// Clears one queued row left to right, one tile every 0.2 s; a newly taken row starts on
        /// the next frame because the method returns right after taking it.
        /// </summary>
        private void UpdateExplodingRow()
        {
            if (explodingRowY == -1)
            {
                if (this.explodingRowQueue.Count > 0)
                {
                    this.explodingRowY = this.explodingRowQueue[0];
                    this.explodingRowQueue.RemoveAt(0);
                }
                return;
            }

            explodingRowDelay -= DeltaT;
            if (explodingRowDelay < 0)
            {
                explodingRowDelay = 0.2f;
                Tile t = Sc.Board[explodingRowY][explodingRowX];
                // A broken factory garage also clears the tile in the row below.
                if (t.IsFactoryBrokenGarage)
                {
                    Sc.ClearTileToWater(null, t.BoardX, t.BoardY + 1);
                }
                Sc.ClearTileToWater(null, t.BoardX, t.BoardY);

                explodingRowX++;
                // After the last column the state goes back to idle so the next queued row can
                // start.
                if (explodingRowX >= Sc.WidthInTiles)
                {
                    explodingRowY = -1;
                    explodingRowX = 0;
                }
                // Garage tiles get the big explosion and a mushroom cloud; other tiles get the
                // small explosion and a cloud.
                if (t.IsAddonGarage)
                {
                    Gm.PlayGlobalSfx("action_bigexplode");
                    Missile.PlaceMushroomCloud(Gm.ALocalGamer, explodingRowX, explodingRowY);
                }
                else
                {
                    Gm.PlayGlobalSfx("action_smallexplode");
                    Sc.PlaceCloud(
                        Gm.ALocalGamer,
                        new Vector3(BoardToWorld(explodingRowX), Tile.DefaultSurfaceHeight, BoardToWorld(explodingRowY)));
                }
            }
        }

        /// <summary>
        /// Counts garages on odd rows (1, 3, 5 ...) of the last column. Example: with 11 rows it
        /// checks rows 1, 3, 5, 7 and 9, so at most 5; at 0 Update names no winner.
        /// </summary>
        public int GarageCount
        {
            get
            {
                int garageCount = 0;
                for (int y = 1; y < Sc.HeightInTiles; y += 2)
                {
                    if (Sc.Board[y][Sc.WidthInTiles - 1].IsAddonGarage)
                    {
                        garageCount++;
                    }
                }
                return garageCount;
            }
        }

        /// <summary>
        /// Counts mine addons over the whole board; each adds one coin per kill in HitTruck.
        /// </summary>
        public int GoldMineCount
        {
            get
            {
                int mineCount = 0;
                for (int y = 0; y < Sc.HeightInTiles; y++)
                {
                    for (int x = 0; x < Sc.WidthInTiles; x++)
                    {
                        if (Sc.Board[y][x].IsAddonMine)
                        {
                            mineCount++;
                        }
                    }
                }
                return mineCount;
            }
        }

        /// <summary>
        /// Builds and launches one truck from a random garage; if none is found nothing launches
        /// and TrucksLaunchedThisRound is unchanged, so the next interval tries again.
        /// </summary>
        private void LaunchTruck()
        {
            Tile t = PickRandomGarage();

            if (t == null)
            {
                return;
            }

            // Base stats by Round: speed 50 + 2.5 per round, shields 1 / (1 + 0.05 per round).
            // Example: Round 2 gives speed 55 and shields about 0.91; in Wave 2 both double to 110
            // and about 1.82.
            float speed = 50.0f + 2.5f * this.Round;
            float shields = 1.0f / (1.0f + this.Round * 0.05f);
            Player.PlayerThemeType theme = Player.PlayerThemeType.Default;
            float scale = 0.75f;
            
            if (Wave == 1)
            {
                speed *= 0.5f;
                shields *= 0.5f;
                theme = Player.PlayerThemeType.Evil;
            }
            else if (Wave == 2)
            {
                speed *= 2.0f;
                shields *= 2.0f;
                theme = Player.PlayerThemeType.Medieval;
            }
            else if (Wave == 3)
            {
                // 30 percent chance of super strong
                if (Detour.Rand.NextDouble() < 0.3f)
                {
                    speed *= 2.0f;
                    shields *= 2.0f;
                    theme = Player.PlayerThemeType.Medieval;
                }
                // 50 percent chance of super weak
                else if (Detour.Rand.NextDouble() < 0.5f)
                {
                    // This branch uses a second, separate draw and runs only when the first
                    // missed, so about 35% of Wave 3 trucks (0.7 × 0.5) are weak, 30% strong and
                    // 35% keep base stats.
                    speed *= 0.5f;
                    shields *= 0.5f;
                    theme = Player.PlayerThemeType.Evil;

                }
            }
            else if (Wave == 4)
            {
                // Wave 4 trucks are twice as fast with half the shields; the 1.1 scale is passed
                // on in the launch broadcast.
                speed *= 2.0f;
                shields *= 0.5f;
                // 10 percent scale increase
                scale = 1.1f;
            }

            Truck newTruck = new Truck(null, t.LocationBoard, Player.BoardSideType.West, Player.PlayerThemeType.Default);
            // Ids come from the shared Vehicle.NextId counter; FindTruck, RemoveTruck and the
            // broadcasts identify the truck by it.
            newTruck.Id = Vehicle.NextId++;
            TrucksLaunchedThisRound++;
            newTruck.Rotation.X = 0;
            newTruck.Rotation.Y = Tile.ONEEIGHTY;
            newTruck.Rotation.Z = 0;
            // Negative X velocity moves the truck toward column 0, where UpdateTrucks removes it.
            newTruck.Velocity = new Vector3(-speed, 0, 0f);
            newTruck.LocationWorld.Y -= 20f; // start the truck under the ground
            newTruck.Shields = shields;
            newTruck.Skin = theme;

            // Every player is told of the new truck before it joins the list and the launch is
            // broadcast.
            foreach (Player p in Gm.Players)
            {
                p.ScenarioVehicleStateChanged(newTruck);
            }

            Trucks.Add(newTruck);
            Communicator.Communicators[(int)TruckLaunchedTurretMode.Id].Broadcast(
                Gm.ALocalGamer,
                newTruck.BoardX,
                newTruck.BoardY,
                newTruck.Id,
                speed,
                shields,
                newTruck.Skin,
                scale,
                Sc.TotalRowsScrolled,
                false);
        }

        /// <summary>
        /// Makes up to 10 random picks among rows 1, 3, 5, 7 and 9 at column 10 and returns the
        /// first garage tile found, or null if all 10 picks miss, which can happen by chance even
        /// when a garage exists.
        /// </summary>
        private Tile PickRandomGarage()
        {
            const int XPOS = 10;

            for (int tries = 10; tries > 0; tries--)
            {
                int rIdx = Detour.Rand.Next(5);
                var t = Sc.Board[1 + rIdx * 2][XPOS];
                if (t.IsAddonGarage)
                {
                    return Sc.Board[1 + rIdx * 2][XPOS];
                }
            }
            return null;
        }

        /// <summary>
        /// Linear search by Id; null when no truck matches.
        /// </summary>
        internal Truck FindTruck(int id)
        {
            foreach (var tr in this.Trucks)
            {
                if (tr.Id == id)
                {
                    return tr;
                }
            }
            return null;
        }

        /// <summary>
        /// Marks only the first truck with that Id; UpdateTrucks removes it once its ExplodingTimer
        /// is positive, and unknown Ids are ignored.
        /// </summary>
        internal void RemoveTruck(int id)
        {
            foreach (var tr in this.Trucks)
            {
                if (tr.Id == id)
                {
                    tr.NeedsRemoval = true;
                    return;
                }
            }
        }

        #endregion Methods
    }
}
