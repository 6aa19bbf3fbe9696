/*
 * Holds one player's match statistics: counters, flags, and the lists of goldmine and garage tiles
 * acquired. Score depends on the current game mode. Clear resets every field so an instance can be
 * reused, and Clone copies the whole set into a new instance, so a snapshot can be kept while the
 * original goes on counting.
 */
using System.Collections.Generic;
namespace Detour{
	/// <summary>
	/// the stats database for a player
	/// for this project, may become obsolete
	/// but may be useful for post-game analysis
	/// especially for drawing "arc" animation thing
	/// as well as debriefing screens
	/// </summary>
	public class PostGameStats : DetourBase{
        /// <summary>
        /// Backing value for Score in Survival and Turret Defense.
        /// </summary>
        int _score;
        int _truckWinCount;
        /// <summary>
        /// Writes always go to _score, even in a mode whose getter ignores it. So setting Score
        /// outside Survival and Turret Defense does not change what Score returns.
        /// </summary>
        public int Score
        {
            get
            {
                // in Survival and Turret Defense the stored score counts,
                // in all other modes truck wins are the score
                if (Gm.IsSurvival == true || Gm.IsTurretDefense==true)
                    return _score;
                return this.TruckWinCount;
            }
            set
            {
                _score = value; 
            }
        }
        /// <summary>
        /// Plain storage for the truck-based score; nothing here bounds it.
        /// </summary>
        public int TruckWinCount
        {
            get
            {
                return _truckWinCount;
            }
            set
            {
                _truckWinCount = value;
            }
        }

		public int LastTruckWinId = -1;//-1=not won any truck
        public int RoadsBuilt=0;
        public int BridgesBuilt;
        /// <summary>
        /// Tiles are appended as acquired and duplicates are not filtered. Clear empties this same
        /// list object, while Clone gives the copy a new list holding the same Tile references.
        /// </summary>
        public List<Tile> GoldminesAcquired= new List<Tile>();
        public List<Tile> GaragesAcquired= new List<Tile>();
        /// <summary>
        /// These counts are kept apart from the lists above, and nothing here ties them to the list
        /// lengths.
        /// </summary>
        public int GoldminesHeld;
		public int GaragesHeld;
		public int DonutShops;
		public float CreditsAcquired;
		public float CreditsUsed;
		public int SegsAchieved;
		public int TrucksLaunched;
		public int TrucksDestroyed;
        public int TrucksLostToLargeBombs;
		public int TrucksLost; //truck getting bombed and destroyed
		public int TrucksSaved;
		public int TrucksStopped;
		public int TruckWinsAtMaxSpeed;
		public bool ScoredWithTurretThreatenedTruck;
		public int TurretsDestroyed;
		public int TruckEngineLevel;
		public int TruckBreakSaves;
		public bool DestroyedEnemyTruckWithMissileWhile3EnemyAirTurrestInPlay;
		public int BombsLaunched;
		public int DynamiteUsed;
		public int ProtestorsUsed;
		public int PoliceUsed;
		public int NailsUsed;
		public int NailsSwept;
		public int Rival;
		public int MVP;
        public int BuildingsLost;
        public int BuildingsDestroyed;
        public int ImmovableGroundTargetsDestroyed;
        public int ImmovableGroundTargetsLost;
        public bool ASingleGroundTurretDestroyed15Buildings;
        public int BombsLazered;
        public bool HasBeenScanned = false;
        public bool HasHadTruckRevealed = false;
        public int _turretCount;
        /// <summary>
        /// False on a new instance until Clear sets it to true; Clone copies it as it stands.
        /// </summary>
        public bool IsValid;
        /// <summary>
        /// Returns every field to its starting value: zero, false, -1 for LastTruckWinId, and empty
        /// lists, with IsValid set to true.
        /// </summary>
        public void Clear()
        {
            _score = 0;
            IsValid = true;
            _truckWinCount = 0;
            _turretCount=0;
            LastTruckWinId = -1;
            RoadsBuilt = 0;
            BridgesBuilt = 0;
            GoldminesAcquired.Clear();
            GaragesAcquired.Clear();
            GoldminesHeld = 0;
            GaragesHeld = 0;
            DonutShops = 0;
            CreditsAcquired = 0f;
            CreditsUsed = 0f;
            TrucksLostToLargeBombs = 0;
            ASingleGroundTurretDestroyed15Buildings = false;
            TruckWinsAtMaxSpeed = 0;
            ScoredWithTurretThreatenedTruck = false;
            TruckBreakSaves = 0;
            BombsLazered = 0;
            DestroyedEnemyTruckWithMissileWhile3EnemyAirTurrestInPlay = false;
            TurretsDestroyed = 0;
            HasBeenScanned = false;
            HasHadTruckRevealed = false;
            TrucksLaunched = 0;
            TrucksDestroyed = 0;
            TrucksLost = 0;
            TrucksSaved = 0;
            TrucksStopped = 0;
            TruckEngineLevel = 0;
            ImmovableGroundTargetsDestroyed = 0;
            ImmovableGroundTargetsLost = 0;
            SegsAchieved = 0;
            BuildingsLost = 0;
            BuildingsDestroyed = 0;
            BombsLaunched = 0;
            DynamiteUsed = 0;
            ProtestorsUsed = 0;
            PoliceUsed = 0;
            NailsUsed = 0;
            NailsSwept = 0;
            Rival = 0;
            MVP = 0;
        }
        /// <summary>
        /// Numbers and flags are copied by value. The two tile lists become new List objects over
        /// the same Tile references, so adding to or clearing the original's lists leaves the copy
        /// alone, while changes inside a Tile show in both.
        /// </summary>
        public PostGameStats Clone()
        {
            // The object initializer sets the private fields directly, which works because Clone
            // is a member of the class. The default lists from the field initializers are replaced
            // by the copies.
            return new PostGameStats()
            {
                _score = _score,
                _truckWinCount = _truckWinCount,
                _turretCount = _turretCount,
                LastTruckWinId = LastTruckWinId,
                RoadsBuilt = RoadsBuilt,
                BridgesBuilt = BridgesBuilt,
                GoldminesAcquired = new List<Tile>(GoldminesAcquired),
                GaragesAcquired = new List<Tile>(GaragesAcquired),
                GoldminesHeld = GoldminesHeld,
                GaragesHeld = GaragesHeld,
                DonutShops = DonutShops,
                CreditsAcquired = CreditsAcquired,
                CreditsUsed = CreditsUsed,
                TrucksLaunched = TrucksLaunched,
                TrucksDestroyed = TrucksDestroyed,
                TrucksLost = TrucksLost,
                TrucksSaved = TrucksSaved,
                TrucksStopped = TrucksStopped,
                TruckEngineLevel = TruckEngineLevel,
                BombsLaunched = BombsLaunched,
                DynamiteUsed = DynamiteUsed,
                ProtestorsUsed = ProtestorsUsed,
                PoliceUsed = PoliceUsed,
                NailsUsed = NailsUsed,
                NailsSwept = NailsSwept,
                Rival = Rival,
                MVP = MVP,
                IsValid = IsValid,
                SegsAchieved = SegsAchieved,
                TrucksLostToLargeBombs = TrucksLostToLargeBombs,
                TruckWinsAtMaxSpeed = TruckWinsAtMaxSpeed,
                ScoredWithTurretThreatenedTruck = ScoredWithTurretThreatenedTruck,
                TurretsDestroyed = TurretsDestroyed,
                TruckBreakSaves = TruckBreakSaves,
                DestroyedEnemyTruckWithMissileWhile3EnemyAirTurrestInPlay = DestroyedEnemyTruckWithMissileWhile3EnemyAirTurrestInPlay,
                BuildingsLost = BuildingsLost,
                BuildingsDestroyed = BuildingsDestroyed,
                ImmovableGroundTargetsDestroyed = ImmovableGroundTargetsDestroyed,
                ImmovableGroundTargetsLost = ImmovableGroundTargetsLost,
                ASingleGroundTurretDestroyed15Buildings = ASingleGroundTurretDestroyed15Buildings,
                BombsLazered = BombsLazered,
                HasBeenScanned = HasBeenScanned,
                HasHadTruckRevealed = HasHadTruckRevealed
            };
        }
	}
}
