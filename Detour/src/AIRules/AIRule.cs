/*
 * Base for AI behaviours. Each rule gives a weight per game phase and an Evaluate that either acts
 * and returns a cooldown in seconds, or returns EVAL_FAILED. EvaluateWrapper runs Evaluate only
 * when the rule's own cooldown has run out, and stores the cooldown it returns. Each frame, the
 * static Update counts down every rule timer and the player's per-menu-item button cooldowns.
 * TestAndSetButtonCooldown shares those button timers among all of a player's rules.
 * LogAIStatusMessage writes decisions to a file and keeps a short in-memory history.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Detour.GamePlay;
using Detour.Graphics;
using Microsoft.Xna.Framework;

namespace Detour.AIRules
{
    public abstract class AIRule : DetourBase
    {
        public float CoolDownTimer = 0;
        public float DefaultCoolDownTime = 1;
        public Player Owner;
        /// <summary>
        /// Sentinel return from Evaluate; any other value, including 0, counts as success and
        /// becomes the rule's new cooldown.
        /// </summary>
        public static float EVAL_FAILED = -1;

        /// <summary>
        /// Rolling history of the last 20 formatted log lines, filled by LogAIStatusMessage.
        /// </summary>
        public static LinkedList<string> AILogStrings = new LinkedList<string>();

        public float Probability = PROB_ALWAYS;
        public static float PROB_ALWAYS = 0;

        public AIRule(Player owner)
        {
            Owner = owner;
        }

        public AIRule()
        {
        }

        /// <summary>
        /// Returns true only when the rule was cool and Evaluate did not fail; on failure the timer
        /// is left as it was, so the rule can be tried again on the next call.
        /// </summary>
        public bool EvaluateWrapper(Player p)
        {
            if (!IsCool)
            {
                return false;
            }

            float cooldown = Evaluate(p);

            if (cooldown != EVAL_FAILED)
            {
                this.CoolDownTimer = cooldown;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Any phase outside the three cases gets weight 0.
        /// </summary>
        public float Weight(GamePhase phase)
        {
            switch (phase)
            {
                case GamePhase.EARLY:
                    return WeightEarlyGame();
                case GamePhase.MID:
                    return WeightMidGame();
                case GamePhase.LATE:
                    return WeightLateGame();
            }
            return 0;
        }

        public abstract float WeightEarlyGame();
        public abstract float WeightMidGame();
        public abstract float WeightLateGame();

        public abstract float Evaluate(Player p);

        public enum GamePhase
        {
            EARLY,
            MID,
            LATE
        };

        public virtual void GameStarted()
        {

        }

        /// <summary>
        /// Timers count down only while positive, so they can end slightly below zero; IsCool
        /// treats anything at or below zero as ready.
        /// </summary>
        public static void Update(Player p)
        {
            foreach (AIRule r in p.Rules)
            {
                if (r.CoolDownTimer > 0)
                {
                    r.CoolDownTimer -= DeltaT;
                }
            }

            foreach (Player.MenuItemId id in p.CooldownTrackers.Keys)
            {
                Player.CooldownTracker c = p.CooldownTrackers[id];
                if (c.SecondsLeft > 0)
                {
                    c.SecondsLeft -= DeltaT;
                }
            }
        }

        public static bool PathGoesAllTheWayToTargetSide(Player p, LinkedList<PathPoint> path)
        {
            // An empty path never reaches the target side; otherwise only its final point is
            // tested against the owner's target edge.
            if (path.Count == 0) return false;
            PathPoint pt = path.Last();
            return path.Count > 0 && p.PlayerTargetProcessor.IsOnTargetEdge(pt.X, pt.Y);
        }

        public bool IsExcludedAction(Player.MenuItemId menuItemId)
        {
            // Exclusions come from the local network player, not from the rule's owner; with no
            // local player nothing is excluded.
            Player lcl = Gm.FindALocalNetworkPlayer();
            if (lcl == null)
            {
                return false;
            }
            return lcl.ExcludedActions.Contains(menuItemId);
        }

        public static bool IsWorthBombing(Player p, Tile tt)
        {
            // Cities always qualify; roads and bridges qualify only when virtually owned by
            // someone other than p's virtual position.
            return tt.IsCity || (tt.IsOwnedByVirtualOther(p.VirtualPosition) && (tt.IsRoadway || tt.IsBridge));
        }

        public void StartCooldown()
        {
            this.CoolDownTimer = DefaultCoolDownTime;
        }

        public bool IsCool { get { return CoolDownTimer <= 0; } }

        /// <summary>
        /// SHOULD ONLY BE CALLED AFTER A RULE HAS already assessed it is possible and 
        /// plans to perform the action.  Calling otherwise will leak time.
        /// </summary>
        /// <param name="p"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public bool TestAndSetButtonCooldown(Player p, Player.MenuItemId id)
        {
            // Trackers are created on first use for each menu item; a tracker that is still
            // running makes the call return false without changing it, otherwise it is reset to
            // the full CooldownTable time for that item.
            Player.CooldownTracker c = null;
            if (!p.CooldownTrackers.ContainsKey(id))
            {
                p.CooldownTrackers[id] = new Player.CooldownTracker();
            }

            c = p.CooldownTrackers[id];
            if (c.SecondsLeft > 0)
            {
                return false;
            }

            c.SecondsLeft = Player.CooldownTable[id];
            return true;
        }

        /// <summary>
        /// Counts only vehicles whose type is Truck or derives from it.
        /// </summary>
        public int OwnerTruckCount()
        {
            int cnt = 0;
            foreach (Vehicle v in Owner.Vehicles)
            {
                if (v is Truck)
                {
                    cnt++;
                }
            }
            return cnt;
        }

        /// <summary>
        /// AI Logging facillity to record the reasoning behind AI actions taken.
        /// </summary>
        public static bool AILoggingFlag = false;
        /// <summary>
        /// Opened on the first logged message and then kept open; each line is flushed as soon as
        /// it is written.
        /// </summary>
        public static StreamWriter AILogWriter = null;

        public static void LogAIStatusMessage(AIRule r, string mess)
        {
            if (!AILoggingFlag)
            {
                return;
            }

            if (AILogWriter == null)
            {
                // DetourAI.txt is created relative to the current working directory, replacing any
                // earlier file of that name.
                AILogWriter = File.CreateText("DetourAI.txt");
            }

            StringBuilder sb = new StringBuilder(100);
            string ruleText = "no rule";
            if (r != null)
            {
                ruleText = r.ToString();
            }
            sb.Append(Detour.Gt.ElapsedRealTime.TotalSeconds);
            sb.Append(" ");
            // Keeps only the text after the last '.', so a ToString of
            // Detour.AIRules.BribePoliceRule logs as BribePoliceRule; with no '.', LastIndexOf
            // gives -1 and the whole string is kept.
            sb.Append(r == null ? "no rule" : ruleText.Substring(ruleText.LastIndexOf('.')+1));
            sb.Append(" ");
            sb.Append(r == null ? "-" : r.Owner.GamerTagSanitized);
            sb.Append(" ");
            sb.Append(mess);
            AILogStrings.AddLast(sb.ToString());
            // Drops the oldest entry once the history exceeds 20 lines.
            if (AILogStrings.Count > 20)
            {
                AILogStrings.RemoveFirst();
            }

            AILogWriter.WriteLine(sb.ToString());
            AILogWriter.Flush();
        }
    }
}
