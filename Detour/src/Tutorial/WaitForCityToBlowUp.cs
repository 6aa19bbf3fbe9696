/*
 * A tutorial node that completes once the static CityBlewUp flag is true. Because the flag is
 * static, every instance shares it, and Reset on any one of them clears it for all.
 */
namespace Detour.Tutorial {
    public class WaitForCityToBlowUp : Node
    {
        public static bool CityBlewUp = false;

        public WaitForCityToBlowUp() {
        }

        public override void Update() {
            base.Update();
        }

        public override bool Predicate() {
            return CityBlewUp;
        }

        public override void OnEnter() {
        }

        public override void OnExit() {
        }

        public override void Reset() {
            CityBlewUp = false;
            base.Reset();
        }
    }
}
