/*
 * An achievement that registers itself at game start through AddMeIf and is granted through
 * AchievedIf once the local gamer's count of trucks that drove by donut shops while fully upgraded
 * reaches 3. The count is tested on every Update and once more when the game ends.
 */
namespace Detour.Achievements {
    public class Mph88Achievement : Achievement {

        public Mph88Achievement() {
            Id = "NEW_ACHIEVEMENT_2_1";
            TruckThemeIfWin = Player.PlayerThemeType.Hippy;
        }

        public override bool Invariant() {
            return base.Invariant();
        }

        public override void GameStarted() {
            base.GameStarted();
            AddMeIf();
        }

        public override void Update(bool idle) {

            base.Update(idle);

            if (Gm.ALocalGamer.CountOfTrucksThatDroveByDonutShopsWhileFullyUpgraded >= 3) {
                AchievedIf();
            }
        }

        public override void GameEnded() {
            base.GameEnded();

            if (Gm.ALocalGamer.CountOfTrucksThatDroveByDonutShopsWhileFullyUpgraded >= 3) {
                AchievedIf();
            }
        }
    }
}
