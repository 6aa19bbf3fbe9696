/*
 * Gives the coin price of each player action as a float. Most actions have two overloads: one
 * takes a Player and matches BuildCostCalculator, and one takes board coordinates. Both overloads
 * give the same price, and many of them ignore their arguments and return a constant. Where a
 * price varies, it reads shared game state when called: tree tiles on Sc.Board,
 * Gm.IsTurretDefense, Gm.TowerAI.GoldMineCount, the player's engine level, or the upgrade levels
 * stored on a tile. Nothing is cached, so a price always reflects the state at the moment it is
 * asked for.
 */
namespace Detour {
    /// <summary>
    /// Coin price of each player action. Every price is 0 while editing, except the turret
    /// upgrades, which never check editing.
    /// </summary>
    public class TileBuildCost : DetourBase  {
        /// <summary>
        /// Read only by the Player forms of road and bridge cost, which price the tile at this
        /// player's focus; set once by the constructor.
        /// </summary>
        public Player Owner;
        public TileBuildCost(Player owner) {
            Owner = owner;
        }

        /// <summary>
        /// The player argument is ignored; the price is taken at the owner's focus tile so the
        /// method fits BuildCostCalculator.
        /// </summary>
        public float RoadBuildCost(Player p) {
            // FocusCoords is read at call time, so the price follows wherever the owner is focused
            // now; Owner must not be null.
            return RoadBuildCost(Owner.FocusCoords.X, Owner.FocusCoords.Y);
        }

        /// <summary>
        /// Every single-Player-argument method here matches this signature, so a method group such
        /// as RoadBuildCost can be passed wherever a calculator is wanted.
        /// </summary>
        public delegate float BuildCostCalculator(Player p);

        /// <summary>
        /// The editing check comes before the board lookup, so while editing the tile is never
        /// read.
        /// </summary>
        public float RoadBuildCost(int x, int y) {
            if (Gm.IsEditing) {
                return 0;
            }
            // The board is indexed [y][x]. Tree tiles cost 3 instead of 1, and coordinates off the
            // board cost 1.
            if (Sc.IsOnBoard(x, y) && Sc.Board[y][x].IsTrees) {
                // Example: RoadBuildCost(2, 5) reads Sc.Board[5][2], and if that tile has trees
                // the road costs 3.
                return 3;
            } else {
                return 1;
            }
        }

        /// <summary>
        /// A tunnel costs a flat 4 whatever the player or tile.
        /// </summary>
        public float RoadBuildTunnelCost(Player p) {
            if (Gm.IsEditing) {
                return 0;
            }
                  return 4;
        }

        /// <summary>
        /// The coordinates are ignored; the price matches the Player form.
        /// </summary>
        public float RoadBuildTunnelCost(int x, int y) {
            if (Gm.IsEditing) {
                return 0;
            }
            return 4;
        }

        public float RoadBuildBridgeCost(Player p) {
            // Like the road form, this ignores p and prices the owner's focus tile instead.
            return RoadBuildBridgeCost(Owner.FocusCoords.X, Owner.FocusCoords.Y);
        }

        /// <summary>
        /// Bridges cost double on trees: 10 instead of 5.
        /// </summary>
        public float RoadBuildBridgeCost(int x, int y) {
            if (Gm.IsEditing) {
                return 0;
            }
            // Same tree test as roads: an on-board tree tile costs 10, and any other tile, or one
            // off the board, costs 5.
            if (Sc.IsOnBoard(x, y) && Sc.Board[y][x].IsTrees) {
                return 10;
            } else {
                return 5;
            }
        }

        /// <summary>
        /// Removing a road costs a flat 1 in both forms.
        /// </summary>
        public float RoadDestroyCost(Player p) {
            if (Gm.IsEditing) {
                return 0;
            }
         
              return 1;

        }

        public float RoadDestroyCost(int x, int y) {
            if (Gm.IsEditing) {
                return 0;
            }
         
            return 1;
        }

        /// <summary>
        /// Bomb prices are small 3, big 8 and EMP 5; the EMP bomb has only a Player form.
        /// </summary>
        public float SmallBombCost(Player p) {
            if (Gm.IsEditing) {
                return 0;
            }
            return 3;
        }

        public float SmallBombCost(int x, int y) {
            if (Gm.IsEditing) {
                return 0;
            }
                return 3;
        }

        public float BigBombCost(Player p) {
            if (Gm.IsEditing) {
                return 0;
            }
                return 8;
        }

        public float EmpBombCost(Player p) {
            if (Gm.IsEditing) {
                return 0;
            }
                return 5;
        }

        public float BigBombCost(int x, int y) {
            if (Gm.IsEditing) {
                return 0;
            }
                return 8;
        }

        /// <summary>
        /// Dropping nails costs 5 and scanning for tacks costs 3, in both forms.
        /// </summary>
        public float DropNailsCost(Player p) {
            if (Gm.IsEditing) {
                return 0;
            }
            return 5;
        }

        public float DropNailsCost(int x, int y) {
            if (Gm.IsEditing) {
                return 0;
            }
            return 5;
        }

        /// <summary>
        /// Launch prices are truck 7, sweeper 3 and police 6, each the same in both forms.
        /// </summary>
        public float LaunchTruckCost(Player p) {
            if (Gm.IsEditing) {
                return 0;
            }
           return 7;
        }

        public float LaunchTruckCost(int x, int y) {
            if (Gm.IsEditing) {
                return 0;
            }
          return 7;
        }

        public float LaunchSweeperCost(Player p) {
            if (Gm.IsEditing) {
                return 0;
            }
            return 3;
        }

        public float LaunchSweeperCost(int x, int y) {
            if (Gm.IsEditing) {
                return 0;
            }
            return 3;
        }

        public float LaunchPoliceCost(Player p) {
            if (Gm.IsEditing) {
                return 0;
            }
           return 6;
        }

        public float LaunchPoliceCost(int x, int y) {
            if (Gm.IsEditing) {
                return 0;
            }
          return 6;
        }

        public float ScanForTacksCost(Player p) {
            if (Gm.IsEditing) {
                return 0;
            }
            return 3;
        }

        public float ScanForTacksCost(int x, int y) {
            if (Gm.IsEditing) {
                return 0;
            }
            return 3;
        }

        /// <summary>
        /// Shielding a truck costs 6; bribes and charity each cost 8.
        /// </summary>
        public float ShieldTruckCost(Player p) {
            if (Gm.IsEditing) {
                return 0;
            }
          return 6;
        }

        public float ShieldTruckCost(int x, int y) {
            if (Gm.IsEditing) {
                return 0;
            }
          return 6;
        }

        public float BribeCost(Player p) {
            if (Gm.IsEditing) {
                return 0;
            }
          return 8;
        }

        public float BribeCost(int x, int y) {
            if (Gm.IsEditing) {
                return 0;
            }
          return 8;
        }

        // Spend coins to help the protestors
        public float CharityCost(Player p) {
            if (Gm.IsEditing) {
                return 0;
            }
          return 8;
        }

        public float CharityCost(int x, int y) {
            if (Gm.IsEditing) {
                return 0;
            }
          return 8;
        }

        /// <summary>
        /// Cost is 10 plus 10 per upgrade level
        /// </summary>
        public float TruckUpgradeCost(Player p) {
            if (Gm.IsEditing) {
                return 0;
            }
            // Rises with the engine level: level 0 costs 10, level 2 costs 30.
            return 10 + p.Stats.TruckEngineLevel * 10;
        }

        /// <summary>
        /// x and y are unused; the player must not be null because its Stats are read.
        /// </summary>
        public float TruckUpgradeCost(Player p, int x, int y) {
            if (Gm.IsEditing) {
                return 0;
            };
            // This coordinate form charges the same as the player form, by the current engine level.
            return 10 + p.Stats.TruckEngineLevel * 10;
        }

        /// <summary>
        /// The coordinate forms of the air and ground turret repeat these Player-form prices
        /// exactly.
        /// </summary>
        public float AirTurretCost(Player p) {
            if (Gm.IsEditing) {
                return 0;
            }
            // Prices for turret-defence games: air turret 7 instead of 13, ground turret 5 instead
            // of 10, scanner tower 10 instead of 5.
            if (Gm.IsTurretDefense) {
                return 7;
            }
            return 13;
        }

        /// <summary>
        /// Only a Player form exists, and unlike the turrets it costs more in turret defence than
        /// outside it.
        /// </summary>
        public float ScannerTowerCost(Player p) {
            if (Gm.IsEditing) {
                return 0;
            }
            if (Gm.IsTurretDefense) {
                return 10;
            }
            return 5;
        }

        public float AirTurretCost(int x, int y) {
            if (Gm.IsEditing) {
                return 0;
            }
            if (Gm.IsTurretDefense) {
                return 7;
            }
            return 13;
        }

        public float GroundTurretCost(Player p) {
            if (Gm.IsEditing) {
                return 0;
            }
            if (Gm.IsTurretDefense) {
                return 5;
            }
            return 10;
        }

        public float GroundTurretCost(int x, int y) {
            if (Gm.IsEditing) {
                return 0;
            }
            if (Gm.IsTurretDefense) {
                return 5;
            }
            return 10;
        }

        /// <summary>
        /// Only a Player form exists; the tree surcharge depends on the player's focus tile rather
        /// than on coordinates.
        /// </summary>
        public float DonutShopCost(Player p) {
            if (Gm.IsEditing) {
                return 0;
            }
            // Null checks let this be priced without a player or focus tile; placing on trees
            // costs 7 instead of 5.
            if (p != null && p.FocusTile != null && p.FocusTile.IsTrees) {
                return 7;
            }
            return 5;
        }

        /// <summary>
        /// The upgrade price grows with the current level, so each further upgrade on a tile costs
        /// 10 more than the one before.
        /// </summary>
        public float UpgradeTurretArmorCost(Player p)
        {
            // Each upgrade track is priced by its own level on the focused tile, e.g. level 1
            // costs 20; FocusTile must not be null here.
            return 10 + 10 * p.FocusTile.TurretUpgradeLevelArmor;
        }

        /// <summary>
        /// The range upgrade uses the same formula on its own level: level 0 costs 10 and level 3
        /// costs 40.
        /// </summary>
        public float UpgradeTurretRangeCost(Player p)
        {
            return 10 + 10 * p.FocusTile.TurretUpgradeLevelRange;
        }

        public float UpgradeTurretRateOfFireCost(Player p)
        {
            // Rate-of-fire price: level 2 costs 30.
            return 10 + 10 * p.FocusTile.TurretUpgradeLevelRateOfFire;
        }

        public float UpgradeTurretDamageCost(Player p)
        {
            return 10 + 10 * p.FocusTile.TurretUpgradeLevelDamage;
        }

        public static float UpgradeTurretArmorCost(int bx, int by) {
            // Static form reads the board directly with [by][bx]; the coordinates are not
            // bounds-checked, so they must be on the board.
            Tile tile = Detour.Sc.Board[by][bx];
            return 10 + 10 * tile.TurretUpgradeLevelArmor;
        }

        /// <summary>
        /// The static forms use the same formulas as the Player forms, so both give equal prices
        /// when they read the same tile.
        /// </summary>
        public static float UpgradeTurretRangeCost(int bx, int by) {
            Tile tile = Detour.Sc.Board[by][bx];
            return 10 + 10 * tile.TurretUpgradeLevelRange;
        }

        public static  float UpgradeTurretRateOfFireCost(int bx, int by) {
            Tile tile = Detour.Sc.Board[by][bx];
            return 10 + 10 * tile.TurretUpgradeLevelRateOfFire;
        }

        public static  float UpgradeTurretDamageCost(int bx, int by) {
            Tile tile = Detour.Sc.Board[by][bx];
            return 10 + 10 * tile.TurretUpgradeLevelDamage;
        }

        /// <summary>
        /// Wetlands cost 3 and rough ground costs 6, and both forms ignore their arguments.
        /// </summary>
        public float PlaceWetlands(int x, int y) {
            if (Gm.IsEditing) {
                return 0;
            } else {
                return 3;
            }
        }

        public float PlaceRough(int x, int y) {
            if (Gm.IsEditing) {
                return 0;
            } else {
                return 6;
            }
        }

        public float PlaceWetlands(Player p) {
            if (Gm.IsEditing) {
                return 0;
            } else {
                return 3;
            }
        }

        public float PlaceRough(Player p) {
            if (Gm.IsEditing) {
                return 0;
            } else {
                return 6;
            }
        }

        /// <summary>
        /// Hills cost a flat 10 in both forms.
        /// </summary>
        public float PlaceHillCost(int x, int y) {
            if (Gm.IsEditing) {
                return 0;
            }
            return 10;
        }

        public float PlaceHillCost(Player p) {
            if (Gm.IsEditing) {
                return 0;
            }
            return 10;
        }

        /// <summary>
        /// Outside turret defence a gold mine costs a flat 10; in turret defence, with no mines
        /// built yet, the first one costs 15.
        /// </summary>
        public float PlaceGoldMineCost(int x, int y) {
            if (Gm.IsEditing) {
                return 0;
            }
            if (Gm.IsTurretDefense) {
                // In turret defence each gold mine already built adds 5: with two mines the next
                // costs 25.
                return 15 + 5 * Gm.TowerAI.GoldMineCount;
            }
            return 10;
        }

        /// <summary>
        /// This repeats the coordinate form, so both read the same live mine count and agree.
        /// </summary>
        public float PlaceGoldMineCost(Player p) {
            if (Gm.IsEditing) {
                return 0;
            }
            if (Gm.IsTurretDefense) {
                return 15 + 5 * Gm.TowerAI.GoldMineCount;
            }
            return 10;
        }

        /// <summary>
        /// Jagged mountains, cities and garages each cost 10.
        /// </summary>
        public float PlaceJaggedMountainCost(Player p) {
            if (Gm.IsEditing) {
                return 0;
            }
            return 10;
        }

        public float PlaceJaggedMountainCost(int x, int y) {
            if (Gm.IsEditing) {
                return 0;
            }
            return 10;
        }

        public float PlaceCityCost(int x, int y) {
            if (Gm.IsEditing) {
                return 0;
            }
            return 10;
        }

        public float PlaceCityCost(Player p) {
            if (Gm.IsEditing) {
                return 0;
            }
            return 10;
        }

        /// <summary>
        /// Garages have only this coordinate form, and it ignores x and y.
        /// </summary>
        public float PlaceGarageCost(int x, int y) {
            if (Gm.IsEditing) {
                return 0;
            }
            return 10;
        }
    }

}
