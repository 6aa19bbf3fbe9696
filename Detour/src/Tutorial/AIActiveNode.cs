namespace Detour.Tutorial
{
    /// <summary>
    /// Turns the computer players on or off. An AI that is off runs only queued commands, and a
    /// script queues none, so it stands still until a later node turns it on.
    /// </summary>
    public class AIActiveNode : Node
    {
        bool Active;

        public AIActiveNode(bool active)
        {
            Active = active;
        }

        public override bool Predicate()
        {
            return true;
        }

        public override void OnEnter()
        {
            for (int i = 0; i < Gm.Players.Count; i++)
            {
                if (Gm.Players[i].IsAI)
                {
                    Gm.Players[i].AIOnCommandOnly = !Active;
                }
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
