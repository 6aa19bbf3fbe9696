/*
 * Builds challenge 7 as a chain of nodes: easy AI, frozen credits during a single intro line, then
 * a small allow list and a basic AI rule set before the match is waited out.
 */
using Detour.AIRules;

namespace Detour.Tutorial
{
    /// <summary>
    /// Challenge 7: one line from Crease, then a match against an easy AI with the actions taught
    /// so far. No closing dialogue.
    /// </summary>
    public class Tutorial7 : Script
    {
        public Tutorial7()
        {
            // An empty exclusion goes first; the real allow list is added after the speech.
            AddNode(new ExcludedActionNode());
            AddNode(new SetFreezeCreditNode(true));
            AddNode(new AIDifficultyNode(Player.AIDifficultyFlags.Easy));
            AddNode(new ShowFocusNode(true));
            AddFreeze();
            AddNode(new SpeechNode("crease_07_01", 100.0f));
            AddThaw();

            ExcludedActionNode eaNode = new ExcludedActionNode();
            // Everything is excluded, then the listed actions are allowed again. FasterSpeed2,
            // LargeBomb and both turrets stay blocked, unlike in challenges 8 and 16.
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
            // The AI only builds roads, launches trucks, lays nails, places scanner towers and
            // donates. No AIColorNode is added here.
            AIRuleSetNode nodeAIRules = new AIRuleSetNode(new BuildRoadRule());
            nodeAIRules.AddRule(new LaunchTruckRule());
            nodeAIRules.AddRule(new NailsRule());
            nodeAIRules.AddRule(new ScannerTowerRule());
            nodeAIRules.AddRule(new DonateRule());
            AddNode(nodeAIRules);

            AddNode(new WaitForWinner());
            // The script ends on this pause once the winner is known.
            AddNode(new WaitTimeNode(1.7f));
        }
    }
}
