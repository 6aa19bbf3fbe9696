using Detour.Achievements;
using Detour.GamePlay;

namespace Detour.Achievements
{
    /// <summary>
    /// You're dead and you haven't realized it yet.
    /// Destroy an enemy truck with a missile while 3 enemy air turrets are active.
    /// You must be actively playing the game to activate this achievement.
    /// </summary>
    public class OutOfTheBlueAchievement : Achievement
    {
        /// <summary>
        /// Winning unlocks the camo truck theme.
        /// </summary>
        public OutOfTheBlueAchievement() : base()
        {
            Id = "NEW_ACHIEVEMENT_1_10";
            TruckThemeIfWin = Player.PlayerThemeType.Camo;
            
        }

        /// <summary>
        /// Only tracked in multiplayer games.
        /// </summary>
        public override bool Invariant()
        {
            return base.Invariant() &&
                 IsMultiplayer;
        }

        public override void GameStarted()
        {
            base.GameStarted();
            AddMeIf();
        }

        public override void Update( bool idle )
        {
            base.Update( idle );
            // The stats flag is set elsewhere during play; once true the achievement is awarded on
            // the next update.
            if ( Stats.DestroyedEnemyTruckWithMissileWhile3EnemyAirTurrestInPlay )
            {
                AchievedIf();
            }
        }

    }
}
