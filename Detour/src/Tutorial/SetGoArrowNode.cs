/*
 * Tutorial step that turns the local player's go arrow on or off as soon as it is entered, as
 * chosen at construction. Its predicate is always true, leaving does nothing, and Update and Reset
 * only call the base class.
 */
namespace Detour.Tutorial
{
    public class SetGoArrowNode : Node
    {
        /// <summary>
        /// True turns the arrow on when entered, false turns it off.
        /// </summary>
        private bool OnFlag;

        public SetGoArrowNode(bool onFlag)
        {
            this.OnFlag = onFlag;
        }

        public override void Update()
        {
            base.Update();
        }

        public override bool Predicate()
        {
            return true;
        }

        public override void OnEnter()
        {
            if (this.OnFlag)
            {
                DetourBase.Gm.ALocalGamer.GoArrowOn();
            }
            else
            {
                DetourBase.Gm.ALocalGamer.GoArrowOff();
            }
        }

        public override void OnExit()
        {
        }

        public override void Reset()
        {
            base.Reset();
        }
    }
}
