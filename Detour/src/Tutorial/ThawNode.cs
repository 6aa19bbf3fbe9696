/*
 * Tutorial step that unfreezes the game when left; its predicate always holds and entering does
 * nothing.
 */
namespace Detour.Tutorial
{
    public class ThawNode : Node
    {
        public ThawNode()
        {
        }

        public override bool Predicate()
        {
            return true;
        }

        public override void OnEnter()
        {
        }

        public override void OnExit()
        {
            DetourBase.Gm.Thaw();
        }

        public override void Reset()
        {
            base.Reset();
        }
    }
}
