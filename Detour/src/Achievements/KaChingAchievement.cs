/*
 * Achievement for free-for-all games with four human players that is awarded at game end when the
 * player's gold mine record qualifies.
 */
namespace Detour.Achievements
{
    using System;

    public class KaChingAchievement : Achievement
    {
        public KaChingAchievement()
        {
            this.Id = "NEW_ACHIEVEMENT_2_5";
        }

        public override bool Invariant()
        {
            // All three conditions must hold for the achievement to track this game; the base
            // checks come first.
            return (base.Invariant() && base.IsFourHumansPlayers && DetourBase.Gm.IsFreeForAll);
        }

        public override void GameStarted()
        {
            base.GameStarted();
            base.AddMeIf();
        }

        public override void GameEnded()
        {
            base.GameEnded();
            // At least four mines must have been acquired and every acquired mine still held. For
            // example, 5 acquired and 5 held qualifies, while 5 acquired and 4 held does not.
            if ((Stats.GoldminesAcquired.Count >= 4) && (Stats.GoldminesHeld == Stats.GoldminesAcquired.Count))
            {
                base.AchievedIf();
            }
        }
    }
}
