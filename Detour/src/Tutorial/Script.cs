/*
 * Runs single-player scenarios as a linear list of nodes, plus an optional trigger script driven
 * by queued game events. Building a scenario means appending nodes in its constructor; the base
 * constructor always puts a GameSettingsNode first. Each frame, Update advances the trigger script
 * and then the main sequence. A node is Reset and entered, updated every frame until its Predicate
 * holds, then exited, and the next node is entered. When the last main node exits, the winning
 * human player's completed and unlocked level counts are raised and saved. Scripts are registered
 * once in AllScripts, and a script's level number is its key there.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using PalmEngine;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Detour.Achievements;
using Detour.AIRules;

#pragma warning disable 642

namespace Detour.Tutorial
{
    // Name is now historical; this class includes all of the Single Player scenarios.

    public class Script : DetourBase
    {
        public Player.AIDifficultyFlags AIDifficultyLevel = Player.AIDifficultyFlags.Easy;
        public string Name;

        // For Composing a scenario
        public Node LastNodeAdded;

        // The trigger script needs to be interruptable by the 'standard' sequence script.
        // The IsTriggerEnabled flag controls this interaction.
        bool IsTriggerEnabled = false; 
        public enum TriggerId
        {
            None,
            AILaunchedATruck,
            AITruckStoppedByNails,
            AITruckStoppedByPolice,
            AITruckBlownUp,
            PlayerPlacedNails,
            PlayerLaunchedTruck,
            PlayerPlacesDonutShop,
            PlayerDonatesToCharity,
            PlayerConnectToGarage,
            PlayerConnectToGoldMine,
            PlayerUpgradedEngine,
        };
        TriggerId ActiveTrigger = TriggerId.None;
        List<Node> TriggerScript;
        int TriggerIdx;

        public static void SetupAllScripts()
        {
            // Registers levels 1 through 27. A second call makes Dictionary.Add throw on key 1,
            // and the empty catch swallows that, leaving the table as it was.
            try
            {
                AllScripts.Add(1, new Tutorial1());
                AllScripts.Add(2, new Tutorial2());
                AllScripts.Add(3, new Tutorial3());
                AllScripts.Add(4, new Tutorial4());
                AllScripts.Add(5, new Tutorial5());
                AllScripts.Add(6, new Tutorial6());
                AllScripts.Add(7, new Tutorial7());
                AllScripts.Add(8, new Tutorial8());
                AllScripts.Add(9, new Tutorial9());
                AllScripts.Add(10, new Tutorial10());
                AllScripts.Add(11, new Tutorial11());
                AllScripts.Add(12, new Tutorial12());
                AllScripts.Add(13, new Tutorial13());
                AllScripts.Add(14, new Tutorial14());
                AllScripts.Add(15, new Tutorial15());
                AllScripts.Add(16, new Tutorial16());
                AllScripts.Add(17, new Tutorial17());
                AllScripts.Add(18, new Tutorial18());
                AllScripts.Add(19, new Tutorial19());
                AllScripts.Add(20, new Tutorial20());
                AllScripts.Add(21, new Tutorial21());
                AllScripts.Add(22, new Tutorial22());
                AllScripts.Add(23, new Tutorial23());
                AllScripts.Add(24, new Tutorial24());
                AllScripts.Add(25, new Tutorial25());
                AllScripts.Add(26, new Tutorial26());
                AllScripts.Add(27, new Tutorial27());

            }
            catch { }
        }
        public static string creaseSanta = "Crease\\crease\\blanksanta";
        public static string TutorialPrompt = null;

        /// <summary>
        /// Maps level number to script instance. ScriptIdx finds a script's number by searching
        /// this table, so each instance must be added under one key only.
        /// </summary>
        public static Dictionary<int, Script> AllScripts = new Dictionary<int, Script>(32);
        // Provides a place for the 'simple' action predicates to live.
        // These are the 'canned' scenarios that we can create quickly.
        public Player p {  get { return Gm.ALocalGamer; } }

        /// <summary>
        /// Clears any previous script, talking-head manager and right-hand actor before choosing a
        /// new one. TheScript stays null when SingleplayerIdx is 0 or less, or when the index has
        /// no registered script.
        /// </summary>
        public static void SetupTutorial()
        {
            Sc.TheScript = null;
            Sc.TheCrease = null;
            Sc.TheRightActor = null;

            Gm.ALocalGamer.PositionColor = Player.PlayerColor.Yellow;
            // Every player, AI included, starts with the scenario's current StartCredits value.
            for (int i = 0; i < Gm.Players.Count; i++)
            {
                Gm.Players[i].Coins = Sc.StartCredits;
            }

            if (Sc.SingleplayerIdx > 0)
            {
                Sc.TheCrease = new TalkingHeadManager(false);
                if (AllScripts.ContainsKey(Sc.SingleplayerIdx))
                {
                    Sc.TheScript = AllScripts[Sc.SingleplayerIdx];
                    // Reset rewinds the shared instance, so replaying a level reuses the same node
                    // objects from the start.
                    Sc.TheScript.Reset();
                    // Levels 26 and 27 show the talking head in its hippie form.
                    if (Sc.TheScript.ScriptIdx == 26 || Sc.TheScript.ScriptIdx == 27) Sc.TheCrease.AsHippie = true;
                }
            }
        }

        // Sequencing class
    
        int Idx = 0;
        List<Node> Sequence = new List<Node>();
        /// <summary>
        /// Keyed by trigger event; each list is played node by node, like the main sequence, when
        /// its event is taken off TriggerStack.
        /// </summary>
        public Dictionary<TriggerId, List<Node>> Triggers = new Dictionary<TriggerId, List<Node>>();
        // The trigger stack is a list of triggers that
        // will play back in a first-in-first-out order,
        // but only if the trigger script is more or less idle.
        List<TriggerId> TriggerStack = new List<TriggerId>();
        /// <summary>
        /// Linear search by reference through AllScripts, returning -1 for a script that was never
        /// registered.
        /// </summary>
        public int ScriptIdx
        {
            get
            {
                foreach (int v in AllScripts.Keys) if (AllScripts[v] == this) return v;
                return -1;
            }
        }

        public bool FirstTime = true;

        /// <summary>
        /// Every subclass's nodes are appended after this settings node, so it is always the first
        /// node run.
        /// </summary>
        public Script()
        {
            AddNode(new GameSettingsNode(0, 3, 0.8f, 10));
        }

        public override string ToString()
        {
            return Name;
        }

        // Event Handler like interface
        public static void EnableTriggers(bool enabled)
        {
            if ( Sc != null && Gm.IsTutorial)
            {
                if ( Sc.TheScript.IsTriggerEnabled == enabled) return;
                if ( Sc.TheScript.IsTriggerEnabled )
                    Sc.TheScript.IsTriggerEnabled = false;
                else 
                {
                    Sc.TheScript.IsTriggerEnabled = true;
                    Sc.TheScript.TriggerStack.Clear();
                }
            }
            
        }

        public static void FireTrigger(TriggerId triggerId)
        {
            // Events fired while triggers are disabled, or outside tutorial mode, are dropped
            // rather than queued.
            if ( Gm.IsTutorial && Sc.TheScript.IsTriggerEnabled )
                Sc.TheScript.FireTriggerInternal(triggerId);
        }
        public void FireTriggerInternal(TriggerId triggerId)
        {
            if (!IsTriggerEnabled) return;
            TriggerStack.Add(triggerId);
        }

        // Just Pull the Next Trigger off the Stack, but only if the TriggerScript ins't busy elsewhere.
        public bool NextTriggerFromTriggerStack()
        {
            if (!IsTriggerEnabled || TriggerStack.Count == 0) return false;
            TriggerId id = TriggerStack[0];
            TriggerStack.RemoveAt(0);
            if (Triggers.ContainsKey(id))
            {   // Else unrecognized triggers are simply ignored/discarded.
                ActiveTrigger = id;
                TriggerScript = Triggers[id];
                TriggerIdx = 0;
                TriggerScript[TriggerIdx].Reset();
                TriggerScript[TriggerIdx].OnEnter();
            }
            return true;
        }
        // Call in replacement for the 'Standard' Update script.
        public virtual void Update()
        {
            UpdateTriggerScript();

            // Once Idx has passed the last node, only the trigger script keeps running.
            if (Idx >= Sequence.Count) return;
            
            // The first node is entered here, on the first frame, rather than in Reset. That is
            // also when gamepad lockouts are cleared.
            if (FirstTime)
            {
                Sequence[Idx].Reset();
                Sequence[Idx].OnEnter();
                FirstTime = false;
                Player.ClearAllGamePadLockouts();
               
            }
            Sequence[Idx].Update();
            if (Sequence[Idx].Predicate())
            {
                Sequence[Idx].OnExit();
                Idx++;
                // Passing the final node finishes the scenario. Progress is recorded only for a
                // non-AI player whose gamertag matches the recorded winner.
                if (Idx >= Sequence.Count)
                {
                    int skillLevel = ScriptIdx;
                    if (skillLevel >= 0)
                    {
                        for (int i = 0; i < Gm.Players.Count; i++)
                        {
                            Player p = Gm.Players[i];
                            if (!p.IsAI)
                            {
                                if ( Gm.WinnerGamertag == p.GamerTag)
                                {
                                    DetourBase.AMgr.GameEnded();
                                    // Saves only when something would change. For example, winning
                                    // level 11 with completed 9 and unlocked 10 stores completed
                                    // 11 and unlocked 12. Replaying level 5 with completed 11 and
                                    // unlocked 12 changes nothing.
                                    if (p.SinglePlayerMaxCompletedNumber < skillLevel || p.SinglePlayerMaxUnlockedNumber < (skillLevel + 1))
                                    {
                                        p.SinglePlayerMaxCompletedNumber = skillLevel;
                                        if (p.SinglePlayerMaxUnlockedNumber < skillLevel + 1) p.SinglePlayerMaxUnlockedNumber = skillLevel + 1;
                                        p.StoreGamerPrefs();
                                    }
                                }
                            }
                        }
                    }
                    // Game scenario has ended.
                }
                else
                {
                    Sequence[Idx].Reset();
                    Sequence[Idx].OnEnter();
                }
            }
        }
        // Call in replacement for the 'Standard' Update script.
        public bool UpdateTriggerScript()
        {
            // Returns false only while triggers are disabled. When no trigger is active it tries
            // to start the next queued one, and otherwise it steps the active trigger's current
            // node.
            if ( ! IsTriggerEnabled ) return false;

            if (ActiveTrigger == TriggerId.None) return NextTriggerFromTriggerStack();

            TriggerScript[TriggerIdx].Update();
            if ( TriggerScript[TriggerIdx].Predicate() )
            {
                TriggerScript[TriggerIdx].OnExit();
                TriggerIdx++;
                // After the last node, the trigger slot is cleared so the next queued event can
                // start on a later frame.
                if (TriggerIdx >= TriggerScript.Count)
                {
                    TriggerScript = null;
                    ActiveTrigger = TriggerId.None;
                    TriggerIdx = 0;
                }
                else
                {
                    TriggerScript[TriggerIdx].Reset();
                    TriggerScript[TriggerIdx].OnEnter();
                }
            }
            return true;
        }            
        public void Draw()
        {
            // Only the current main-sequence node draws; trigger-script nodes are never drawn.
            if (Idx >= Sequence.Count) return;
            Sequence[Idx].Draw();
        }

        /// <summary>
        /// Puts the per-scenario tuning back to its defaults: Easy AI, a 0.9 second gap between AI
        /// moves, 5 starting credits and 0.8 coins per second. Setting FirstTime makes the next
        /// Update enter node 0.
        /// </summary>
        public virtual void Reset()
        {
            Idx = 0;
            FirstTime = true;
            AIDifficultyLevel = Player.AIDifficultyFlags.Easy;
            TutorialPrompt = null;
            for (int i = 0; i < Gm.Players.Count; i++)
            {
                Gm.Players[i].TimeBetweenAIMovesSeconds = 0.9f;
            }
            Sc.StartCredits = 5f;
            Sc.CoinsPerSecond = 0.8f;
            Player.ClearAllGamePadLockouts();
        }

        // Buildup helper routines
        public void AddNode(Node n)
        {
            LastNodeAdded = n;
            Sequence.Add(n);
        }

        public void AddFreeze()
        {
            AddNode(new FreezeNode());
        }

        public void AddThaw()
        {
            // The right-hand actor is put off screen before the ThawNode runs.
            AddNode(new PutRightOffScreen());
            AddNode(new ThawNode());

        }

        public void EnableAction(Player.MenuItemId itemId)
        {
            IncludedActionNode n = new IncludedActionNode(itemId);
            AddNode(n);
        }

        /// <summary>
        /// Excludes every action and then lifts the exclusion for one, leaving only that action
        /// available.
        /// </summary>
        public void EnableOnlyAction(Player.MenuItemId itemId)
        {
            ExcludedActionNode n = new ExcludedActionNode();
            n.ExcludeAll();
            n.RemoveExclusion(itemId);
            AddNode(n);
        }
        /// <summary>
        /// Waits for the action on each tile of row BoardY with x from 0 to 35, which is 36 tiles,
        /// after a prompt node.
        /// </summary>
        public void WaitForRowBuild(Player.MenuItemId actionId, int BoardY)
        {
            AddNode(new PromptNode("announce_objective_01_07b"));
            WaitForActionsOnTilesNode n = new WaitForActionsOnTilesNode(actionId, 0, BoardY);
            for (int i = 1; i <= 35; i++) n.AddPoint(i, BoardY);
            AddNode(n);
        }
        /// <summary>
        /// Covers x from startX to endXInclusive. For example, startX 3 and endXInclusive 6 require
        /// tiles 3, 4, 5 and 6.
        /// </summary>
        public void WaitForRowBuild(Player.MenuItemId actionId, int BoardY, int startX, int endXInclusive)
        {
            AddNode(new PromptNode("announce_objective_01_07b"));
            WaitForActionsOnTilesNode n = new WaitForActionsOnTilesNode(actionId, startX, BoardY);
            for (int i = startX + 1; i <= endXInclusive; i++) n.AddPoint(i, BoardY);
            AddNode(n);
        }
        public void WaitForRowBuild(Player.MenuItemId actionId, int BoardY, bool noPrompt )
        {
            // With noPrompt set, the prompt node is not added and only the wait node is appended.
            if (!noPrompt) AddNode(new PromptNode("announce_objective_01_07b"));
            WaitForActionsOnTilesNode n = new WaitForActionsOnTilesNode(actionId, 0, BoardY);
            for (int i = 1; i <= 35; i++) n.AddPoint(i, BoardY);
            AddNode(n);
        }
        public void WaitForRowBuild(Player.MenuItemId actionId, int BoardY, bool noPrompt, int startX, int endXInclusive)
        {
            if (!noPrompt) AddNode(new PromptNode("announce_objective_01_07b"));
            WaitForActionsOnTilesNode n = new WaitForActionsOnTilesNode(actionId, startX, BoardY);
            for (int i = startX + 1; i <= endXInclusive; i++) n.AddPoint(i, BoardY);
            AddNode(n);
        }

        /// <summary>
        /// Applies to the most recently added node. It sets the backup time and the running timer
        /// to the same value, and stores one more step than requested.
        /// </summary>
        public void SetBackup(float time, int steps)
        {
            LastNodeAdded.BackupTime = time;
            LastNodeAdded.BackupTimer = time;
            LastNodeAdded.NSteps = steps + 1;
        }
        /// <summary>
        /// Exits the current node, moves back NSteps (clamped at 0; Idx 5 with 3 steps lands on 2),
        /// and enters the earlier node without calling Reset on it.
        /// </summary>
        internal void Backup(int NSteps)
        {
            Sequence[Idx].OnExit();
            Idx -= NSteps;
            if (Idx < 0) Idx = 0;
            Sequence[Idx].OnEnter();
        }

        internal void ResetBackupTimer()
        {
            // The range check makes this a no-op once the sequence has finished.
            if (Idx >= 0 && Idx < Sequence.Count)
                Sequence[Idx].BackupTimer = Sequence[Idx].BackupTime;
        }

        public enum Actor
        {
            Crease, CreaseHippie, CreaseSanta, Officer, Edison, Tranny, Tewlep, Bridget, Rush, Captain
        }
        public enum EmotionType
        {
            Default, Angry, Nervous
        }

        /// <summary>
        /// Holds a head asset and two expression names for one actor and emotion pair.
        /// </summary>
        public class EmotionFactor
        {
            public Actor TheActor;
            public EmotionType TheEmotion;
            public string Head, Expression1, Expression2;

            public EmotionFactor(Actor a, EmotionType t, string head, string expr1, string expr2)
            {
                TheActor = a; TheEmotion = t;
                Head = head; Expression1 = expr1; Expression2 = expr2;
            }
        }
    }

}
