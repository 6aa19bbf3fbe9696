/*
 * A tutorial node that, on entry, copies the flag given to its constructor into
 * Sc.TheCrease.AsHippie; its Predicate is always true, so it adds no wait to the script.
 */
namespace Detour.Tutorial {
    public class CreaseHippieNode : Node {
        private bool AsHippie;
        public CreaseHippieNode(bool asHippie) {
            AsHippie = asHippie;
        }

        public static void ClearFreeze() { }

        public override bool Predicate() {
            return true;
        }

        public override void OnEnter() {
            Sc.TheCrease.AsHippie = AsHippie;
        }

        public override void OnExit() {
        }

        public override void Reset() {
            base.Reset();
        }
    }
}
