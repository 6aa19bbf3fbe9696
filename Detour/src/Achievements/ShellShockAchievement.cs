/*
 * In multiplayer games only, calls AchievedIf once the stats flag for one ground turret destroying
 * 15 buildings is set. The flag is checked on every Update and again at GameEnded, so a flag set
 * after the last Update is still seen.
 */
namespace Detour.Achievements
{
    public class ShellShockAchievement : Achievement
    {
        public ShellShockAchievement()
        {
            Id = "NEW_ACHIEVEMENT_1_8";
        }

        public override bool Invariant()
        {
            return (base.Invariant() && IsMultiplayer);
        }

        public override void GameStarted()
        {
            base.GameStarted();

            AddMeIf();
        }

        public override void Update(bool idle)
        {
            base.Update(idle);
            // True stays true, so AchievedIf can be called on every later frame as well.
            if (Stats.ASingleGroundTurretDestroyed15Buildings)
            {
                AchievedIf();
            }
        }

        public override void GameEnded()
        {
            base.GameEnded();

            if (Stats.ASingleGroundTurretDestroyed15Buildings)
            {
                AchievedIf();
            }
        }
    }
}
