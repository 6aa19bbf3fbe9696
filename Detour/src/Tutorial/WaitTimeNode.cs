/*
 * A tutorial node that completes after a countdown from the constructor's time, reduced by
 * FreezeDeltaT on each Update; OnEnter and Reset restart it.
 */
namespace Detour.Tutorial {
    public class WaitTimeNode : Node {
        private float Timer;
        private float Time;
        public WaitTimeNode(float time) {
            Time = time;
            Timer = Time;
        }

        public override void Update() {
            base.Update();
            Timer -= FreezeDeltaT;
        }

        /// <summary>
        /// With time 1.7 and a FreezeDeltaT of 0.5, Timer goes 1.2, 0.7, 0.2, -0.3, so the node
        /// completes after the fourth Update.
        /// </summary>
        public override bool Predicate() {
            return Timer <= 0;
        }

        public override void OnEnter() {
            Timer = Time;
        }

        public override void OnExit() {
        }

        public override void Reset() {
            Timer = Time;
            base.Reset();
        }
    }
}
