/*
 * Holds the challenge 8 script and the speech and credit nodes that scripts build from. Tutorial8
 * chains setup nodes and an exchange of lines between the left speaker and the right-side actor.
 * It then adds an allow list, an unlock display for the large bomb and an AI rule set, and ends
 * with a closing line chosen by the result. SpeechNode drives the shared TheCrease head, while
 * SpeechRightNode creates a new TheRightActor head for each line. Each speech node's Predicate
 * turns true once its head's SpeechText is null.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Detour.Graphics;
using Detour;
using Detour.Screens;
using Detour.GamePlay;
using Detour.ScreenComponents;
using static Detour.Graphics.DetourModel;

using Detour.AIRules;

#pragma warning disable 162 //Eschew paranoid unreachable code warnings

namespace Detour.Tutorial
{
    public class Tutorial8 : Script
    {
        public Tutorial8()
            : base()
        {
            AddNode(new ExcludedActionNode());
            AddNode(new SetFreezeCreditNode(true));

            AddNode(new AIDifficultyNode(Player.AIDifficultyFlags.Easy));
            AddNode(new AIColorNode(1, Player.PlayerColor.Pink));
            AddNode(new ShowFocusNode(true));

            AddFreeze();

            // Lines alternate between SpeechNode for the left head and SpeechRightNode for the
            // right head; each line brings up its own head.
            AddNode(new SpeechNode("crease_08_01", 100.0f, EmotionType.Nervous));
            AddNode(new SpeechRightNode("tranny_08_01", 100.0f, Actor.Tranny));
            AddNode(new SpeechNode("crease_08_02", 100.0f, EmotionType.Nervous));
            AddNode(new SpeechRightNode("tranny_08_02", 100.0f, Actor.Tranny));
            AddNode(new SpeechNode("crease_08_03", 100.0f, EmotionType.Nervous));
            AddNode(new SpeechRightNode("tranny_08_03", 100.0f, Actor.Tranny));
            AddNode(new SpeechNode("crease_08_04", 100.0f, EmotionType.Nervous));

            AddThaw();

            ExcludedActionNode item = new ExcludedActionNode();
            // Same allow-list pattern as the other challenges; this one adds FasterSpeed2,
            // LargeBomb, DonateToCharity and both turrets to challenge 7's set.
            item.ExcludeAll();

            item.RemoveExclusion(Player.MenuItemId.BuildRoad);
            item.RemoveExclusion(Player.MenuItemId.BuildBridge);
            item.RemoveExclusion(Player.MenuItemId.BuildTunnel);
            item.RemoveExclusion(Player.MenuItemId.Bulldoze);
            item.RemoveExclusion(Player.MenuItemId.Scan);
            item.RemoveExclusion(Player.MenuItemId.LaunchTruck);
            item.RemoveExclusion(Player.MenuItemId.FasterSpeed);
            item.RemoveExclusion(Player.MenuItemId.FasterSpeed2);
            item.RemoveExclusion(Player.MenuItemId.SmallBomb);
            item.RemoveExclusion(Player.MenuItemId.LargeBomb);
            item.RemoveExclusion(Player.MenuItemId.BuildAirTurret);
            item.RemoveExclusion(Player.MenuItemId.Nails);
            item.RemoveExclusion(Player.MenuItemId.BuildScannerTower);
            item.RemoveExclusion(Player.MenuItemId.EmpBomb);
            item.RemoveExclusion(Player.MenuItemId.DonateToCharity);
            item.RemoveExclusion(Player.MenuItemId.BuildGroundTurret);

            AddNode(item);
            // Added right after the allow list that re-allows LargeBomb, with the missile model
            // scaled by 1.9.
            AddNode(new ItemUnlockedNode("stip_largebomb", MissileModel.ModelId, Matrix.CreateScale(1.9f)));

            AddNode(new SetFreezeCreditNode(false));

            AddNode(new AIActiveNode(true));
            // There is no AirTurretRule here even though the player may build air turrets; the AI
            // gets ground turrets and UpgradeTruckRule(1).
            var rule = new AIRuleSetNode(new BuildRoadRule());
            rule.AddRule(new LaunchTruckRule());
            rule.AddRule(new NailsRule());
            rule.AddRule(new ScannerTowerRule());
            rule.AddRule(new GroundTurretRule());
            rule.AddRule(new UpgradeTruckRule(1));
            rule.AddRule(new DonateRule());
            AddNode(rule);

            AddNode(new WaitForWinner());
            AddNode(new WaitTimeNode(1.7f));

            AddFreeze();
            // PlayerWonCondition chooses between the two closing lines; the right-side actor
            // speaks both.
            AddNode(new IfNode(new PlayerWonCondition(), new SpeechRightNode("tranny_08_04a", 100.0f, Actor.Tranny) , new SpeechRightNode("tranny_08_04b", 100.0f, Actor.Tranny))); 
            AddThaw();
            AddNode(new WaitForWinner());
        }
    }

    /// <summary>
    /// Speaks one line through the right-side head. It replaces the head with a fresh
    /// TalkingHeadManager on every entry and puts it away on exit.
    /// </summary>
    public class SpeechRightNode : Node
    {
        string ResourceTag;
        float Duration;
        public Script.Actor TheActor;        
        public Script.EmotionType TheEmotion;
        float TimeToGo;

        /// <summary>
        /// Speech node for the right side only
        /// </summary>
        public SpeechRightNode(String textResourceTag, float duration, Script.Actor act, Script.EmotionType emo)
        {
            ResourceTag = textResourceTag;
            Duration = duration;
            TheEmotion = emo;
            TheActor = act;
        }

        /// <summary>
        /// Same as the four-argument form, with EmotionType.Default.
        /// </summary>
        public SpeechRightNode(String textResourceTag, float duration, Script.Actor act)
        {
            ResourceTag = textResourceTag;
            Duration = duration;
            TheEmotion = Script.EmotionType.Default;
            TheActor = act;
        }

        public override bool Predicate()
        {
            // The node is done once the right head has no text left to show.
            return (DetourBase.Sc.TheRightActor.SpeechText == null);
        }

        public override void OnEnter()
		{
            // A new manager is created for each line, so no state carries over from the previous
            // right-side speech.
            DetourBase.Sc.TheRightActor = new TalkingHeadManager(true);
            DetourBase.Sc.TheRightActor.TakeOut();
			DetourBase.Sc.TheRightActor.Speak(ResourceTag, Duration, TheEmotion, TheActor);
            Script.TutorialPrompt = null;
		}

        public override void OnExit()
        {
            // Unlike SpeechNode, the right head is put away as soon as this node exits.
            DetourBase.Sc.TheRightActor.PutAway();
        }

        public override void Reset()
        {
            TimeToGo = Duration;
            base.Reset();
        }

    }

    /// <summary>
    /// Speaks one line through the scenario's single TheCrease head. The head is reused and never
    /// put away here, so nothing hides it between consecutive lines.
    /// </summary>
    public class SpeechNode : Node
    {
        string ResourceTag;
        float Duration;
        string BackFace;
        string Expression;
        string Expression2;
        Script.EmotionType TheEmotion;
        Script.Actor TheActor;
        float TimeToGo;

        /// <summary>
        /// The face-string form stores BackFace and both expressions but leaves TheEmotion and
        /// TheActor at their enum zero values.
        /// </summary>
        public SpeechNode(String textResourceTag, float duration, String backFace, String expression, String expression2)
        {
            ResourceTag = textResourceTag;
            Duration = duration;
            BackFace = backFace;
            Expression = expression;
            Expression2 = expression2;
        }
                
         /// <summary>
         /// Keyboard variants choose the tag once, when the node is built, from Detour.UseKeyboard.
         /// Changing input later does not switch a node that already exists.
         /// </summary>
         public SpeechNode(String textResourceTag, String textResourceTagIfKeyboard, float duration, String backFace, String expression, String expression2)
        {
            if ( Detour.UseKeyboard)
            {
                ResourceTag = textResourceTagIfKeyboard;
            }
            else
            {
                ResourceTag = textResourceTag;
            }
            Duration = duration;
            BackFace = backFace;
            Expression = expression;
            Expression2 = expression2;
        }

        public SpeechNode(String textResourceTag, float duration, Script.Actor act, Script.EmotionType emo)
        {
            ResourceTag = textResourceTag;
            Duration = duration;
            TheEmotion = emo;
            TheActor = act;
        }

        public SpeechNode(String textResourceTag, String textResourceTagIfKeyboard, float duration, Script.Actor act, Script.EmotionType emo)
        {
            if ( Detour.UseKeyboard)
            {
                ResourceTag = textResourceTagIfKeyboard;
            }
            else
            {
                ResourceTag = textResourceTag;
            }
            Duration = duration;
            TheEmotion = emo;
            TheActor = act;
        }
        
        /// <summary>
        /// The emotion-only forms always speak as Script.Actor.Crease.
        /// </summary>
        public SpeechNode(String textResourceTag, float duration, Script.EmotionType emo)
        {
            ResourceTag = textResourceTag;
            Duration = duration;
            TheEmotion = emo;
            TheActor = Script.Actor.Crease;
        }

        public SpeechNode(String textResourceTag, String textResourceTagIfKeyboard, float duration, Script.EmotionType emo)
        {            
            if ( Detour.UseKeyboard)
            {
                ResourceTag = textResourceTagIfKeyboard;
            }
            else
            {
                ResourceTag = textResourceTag;
            }
            Duration = duration;
            TheEmotion = emo;
            TheActor = Script.Actor.Crease;
        }

        /// <summary>
        /// The plainest form: Crease speaking with EmotionType.Default.
        /// </summary>
        public SpeechNode(String textResourceTag, float duration)
        {
            ResourceTag = textResourceTag;
            Duration = duration;
            TheEmotion = Script.EmotionType.Default;
            TheActor = Script.Actor.Crease;
        }

        public SpeechNode(String textResourceTag, String textResourceTagIfKeyboard, float duration)
        {
            if ( Detour.UseKeyboard)
            {
                ResourceTag = textResourceTagIfKeyboard;
            }
            else
            {
                ResourceTag = textResourceTag;
            }            
            Duration = duration;
            TheEmotion = Script.EmotionType.Default;
            TheActor = Script.Actor.Crease;
        }

        public override bool Predicate()
        {
            // The node is done once the left head's SpeechText is null.
            return ( DetourBase.Sc.TheCrease.SpeechText == null);
        }

		public override void OnEnter()
		{            
			DetourBase.Sc.TheCrease.TakeOut();
			DetourBase.Sc.TheCrease.Speak(ResourceTag, Duration, TheEmotion, TheActor);
            Script.TutorialPrompt = null;
		}

		public override void OnExit()
		{
		}

        public override void Reset()
        {
            TimeToGo = Duration;
            base.Reset();
        }

    }

    /// <summary>
    /// Changes ai.Coins once on entry, and its Predicate lets the script move on at once.
    /// </summary>
    public class AIAdjustCreditNode : Node
    {
        public float Amount;

        public AIAdjustCreditNode(float amount)
        {
            Amount = amount;
        }

        public override bool Predicate()
        {
            return true;
        }

		public override void OnEnter()
		{
            // Zero is a special case meaning empty: Amount 0 sets ai.Coins to 0. Other amounts are
            // added, so Amount 5 on 12 coins gives 17 and Amount -5 gives 7.
            if (Amount == 0)
            {
                ai.Coins = 0;
            }
            else
            {
                ai.Coins += Amount;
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
