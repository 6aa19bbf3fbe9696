/*
 * A script node that calls ClearMenuIconFlashes on p when entered. The static ClearFlashers does
 * the same for all of Gm.Players without needing a node instance.
 */
using Detour;

namespace Detour.Tutorial
{
    /// <summary>
    /// stops the icons from flashing
    /// </summary>
    public class ClearIconFlashersNode : Node
    {
        /// <summary>
        /// Clear the icons menu flash
        /// </summary>
        public ClearIconFlashersNode()
            : base()
        {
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
            p.ClearMenuIconFlashes();
        }

        public override void OnExit()
        {
        }

        public override void Reset()
        {
            base.Reset();
        }

        /// <summary>
        /// Walks Gm.Players by index and clears each entry, so it can be called from anywhere.
        /// </summary>
        public static void ClearFlashers()
        {
            for (int idx = 0; idx < Gm.Players.Count; idx++)
            {
                Gm.Players[idx].ClearMenuIconFlashes();
            }
        }
    }
}
