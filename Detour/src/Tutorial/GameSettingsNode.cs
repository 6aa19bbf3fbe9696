/*
 * Tutorial step that, on entry, writes fixed match settings into the shared scenario and gives
 * every player the starting coins. Its predicate always passes, so the step completes as soon as
 * it is entered, and leaving it changes nothing back.
 */
using System;

namespace Detour.Tutorial
{
    public class GameSettingsNode : Node
    {
        float TimeLimit;
        int TrucksToWin;
        float CoinsPerSecond;
        float StartingCoins;

        public GameSettingsNode(
            float timeLimit,
            int trucksToWin,
            float coinsPerSecond,
            float startingCoins)
        {
            TimeLimit = timeLimit;
            TrucksToWin = trucksToWin;
            CoinsPerSecond = coinsPerSecond;
            StartingCoins = startingCoins;
        }

        public override bool Predicate()
        {
            return true;
        }

        public override void OnEnter()
        {
            DetourBase.Sc.TrucksToWin = TrucksToWin;
            DetourBase.Sc.TimeLimitSeconds = TimeLimit;
            DetourBase.Sc.CoinsPerSecond = CoinsPerSecond;
            DetourBase.Sc.StartCredits = StartingCoins;
            for (int i = 0; i < DetourBase.Gm.Players.Count; i++)
            {
                // Coins are read back from StartCredits, so every player, AI included, gets
                // exactly the value just set.
                DetourBase.Gm.Players[i].Coins = DetourBase.Sc.StartCredits;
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
