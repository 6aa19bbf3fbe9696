/*
 * Achievement that requires a win and is awarded at game start when the local gamer's theme
 * differs from the default player theme.
 */
namespace Detour.Achievements
{
    public class DoesYourMommaDressYouAchievement : Achievement
    {
        public DoesYourMommaDressYouAchievement()
        {
            this.Id = "NEW_ACHIEVEMENT_1_20";
            this.MustWin = true;
        }

        /// <summary>
        /// Returns false with no base check, unlike the other achievements in this set, which build
        /// on base.Invariant.
        /// </summary>
        public override bool Invariant()
        {
            return false;
        }

        public override void GameStarted()
        {
            base.GameStarted();
            if (DetourBase.Gm.ALocalGamer.Theme != Player.PlayerThemeType.Default)
            {
                base.AchievedIf();
            }
        }
    }
}
