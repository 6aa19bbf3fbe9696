/*
 * Tutorial script built as an ordered node sequence. It configures an easy blue AI and plays a
 * frozen dialogue between the speaker and the officer. It then thaws, allows only a set list of
 * actions, and activates an AI with five rules. After a winner and a 1.7 s pause it freezes again,
 * and the officer says one of two lines depending on whether the player won.
 */
using Detour.AIRules;

namespace Detour.Tutorial
{
    public class Tutorial6 : Script
    {
        public Tutorial6()
        {
            AddNode(new ExcludedActionNode());
            // Credit stays frozen through the opening dialogue and is released at the start of
            // play.
            AddNode(new SetFreezeCreditNode(true));
            AddNode(new AIDifficultyNode(Player.AIDifficultyFlags.Easy));
            AddNode(new AIColorNode(1, Player.PlayerColor.Blue));
            AddNode(new ShowFocusNode(true));
            AddFreeze();
            AddNode(new SpeechNode("crease_06_01", 100.0f, Script.EmotionType.Nervous));
            AddNode(new SpeechRightNode("officer_06_01", 100.0f, Script.Actor.Officer));
            AddNode(new SpeechNode("crease_06_02", 100.0f));
            AddNode(new SpeechRightNode("officer_06_02", 100.0f, Script.Actor.Officer));
            AddNode(new SpeechNode("crease_06_03", 100.0f, Script.EmotionType.Nervous));
            AddNode(new SpeechRightNode("officer_06_03", 100.0f, Script.Actor.Officer));
            AddNode(new PutRightOffScreen());
            AddThaw();
            // Every action is excluded except the eleven removed below. DonateToCharity is not
            // among them.
            ExcludedActionNode eaNode = new ExcludedActionNode();
            eaNode.ExcludeAll();
            eaNode.RemoveExclusion(Player.MenuItemId.BuildRoad);
            eaNode.RemoveExclusion(Player.MenuItemId.BuildBridge);
            eaNode.RemoveExclusion(Player.MenuItemId.BuildTunnel);
            eaNode.RemoveExclusion(Player.MenuItemId.Bulldoze);
            eaNode.RemoveExclusion(Player.MenuItemId.Scan);
            eaNode.RemoveExclusion(Player.MenuItemId.LaunchTruck);
            eaNode.RemoveExclusion(Player.MenuItemId.FasterSpeed);
            eaNode.RemoveExclusion(Player.MenuItemId.SmallBomb);
            eaNode.RemoveExclusion(Player.MenuItemId.Nails);
            eaNode.RemoveExclusion(Player.MenuItemId.BuildScannerTower);
            eaNode.RemoveExclusion(Player.MenuItemId.EmpBomb);
           
            AddNode(eaNode);
            AddNode(new SetFreezeCreditNode(false));
            AddNode(new AIActiveNode(true));
            // The AI plays with these five rules. DonateRule weighs in only on maps with swamps.
            AIRuleSetNode nodeAIRules = new AIRuleSetNode(new BuildRoadRule());
            nodeAIRules.AddRule(new LaunchTruckRule());
            nodeAIRules.AddRule(new NailsRule());
            nodeAIRules.AddRule(new ScannerTowerRule());
            nodeAIRules.AddRule(new DonateRule());
            AddNode(nodeAIRules);
            AddNode(new WaitForWinner());
            // A 1.7 s pause after a winner is decided, before the closing freeze.
            AddNode(new WaitTimeNode(1.7f));
            AddFreeze();
            // If the player won, the officer says the first line, nervous. Otherwise he says the
            // second line, angry.
            AddNode(new IfNode(      
                new PlayerWonCondition(),
                new SpeechRightNode("officer_06_04a", 100.0f, Script.Actor.Officer, Script.EmotionType.Nervous),
                new SpeechRightNode("officer_06_04b", 100.0f, Script.Actor.Officer, Script.EmotionType.Angry)
                ));
            AddNode(new PutRightOffScreen());
            AddThaw();
        }
    }
}
