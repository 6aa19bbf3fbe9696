/*
 * A script node that applies an AI difficulty level. Its constructor runs at once and staggers
 * every player's move interval from the level's base time. OnEnter records the level on the
 * running script and configures each AI player. On Hard, it also puts the AIs on team two and the
 * humans on team one.
 */
using Detour;
using System;

namespace Detour.Tutorial
{
    /// <summary>
    /// Sets the AI difficulty.
    /// </summary>
    public class AIDifficultyNode : Node
    {
        Player.AIDifficultyFlags Difficulty;
        float SecondsBetweenMoves = 0.9f;
        /// <summary>
        /// Creates a new AI Difficulty Node
        /// </summary>
        /// <param name="flag">AI Difficulty level</param>
        public AIDifficultyNode(Player.AIDifficultyFlags flag)
            : base()
        {
            for (int i = 0; i < Gm.Players.Count; i++)
            {
                // The chained assignment leaves SecondsBetweenMoves holding the last player's
                // value. For example, three players and base time t get t, t+0.1 and t+0.2, and
                // the field ends at t+0.2. With no players, the field keeps 0.9.
                Gm.Players[i].TimeBetweenAIMovesSeconds = SecondsBetweenMoves = Player.AIDifficultyTimes[(int)flag] + i * 0.1f;
            }
            Difficulty = flag;
        }

        public override bool Predicate()
        {
            return true;
        }

        /// <summary>
        /// Sets the game's AI Level and Time between moves
        /// </summary>
        public override void OnEnter()
        {
            bool hard = (Difficulty == Player.AIDifficultyFlags.Hard);
            Sc.TheScript.AIDifficultyLevel = Difficulty;
            for (int i = 0; i < Gm.Players.Count; i++)
            {
                Player p = Gm.Players[i];
                if (p.IsAI)
                {
                    // Every AI player gets the same single stored interval, which replaces the
                    // per-index values set in the constructor.
                    p.TimeBetweenAIMovesSeconds = SecondsBetweenMoves;
                    p.AISkillLevel = Difficulty;
                    if (hard)
                    {
                        p.PlayerTeam = Player.PlayerPositionType.TeamTwo;
                    }
                }
                else if (hard)
                {
                    p.PlayerTeam = Player.PlayerPositionType.TeamOne;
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
