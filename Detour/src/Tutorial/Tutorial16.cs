/*
 * Builds this challenge as a chain of nodes: setup, an intro dialogue with frozen credits, an
 * allow list of player actions, and the AI's rule set. It then waits for a winner and plays a
 * closing line chosen by the result. Each setting node is added before the steps it should cover.
 */
using Detour.AIRules;

namespace Detour.Tutorial
{
    /// <summary>
    /// Challenge 16: a river map against Bridgit (the orange AI, medium), who answers the result.
    /// </summary>
    public class Tutorial16 : Script
    {
        public Tutorial16()
        {
            // An ExcludedActionNode with nothing excluded comes first; the real allow list is
            // added only after the dialogue.
            AddNode(new ExcludedActionNode());
            // Credits stay frozen from here until SetFreezeCreditNode(false), which comes after
            // the allow list.
            AddNode(new SetFreezeCreditNode(true));
            AddNode(new AIDifficultyNode(Player.AIDifficultyFlags.Medium));
            AddNode(new AIColorNode(1, Player.PlayerColor.Orange));
            AddNode(new ShowFocusNode(true));
            // The intro lines sit between AddFreeze and AddThaw, like the closing line at the end.
            AddFreeze();
            AddNode(new SpeechNode("crease_16_01", 100.0f));
            AddNode(new SpeechNode("crease_16_02", 100.0f, EmotionType.Nervous));
            AddNode(new SpeechRightNode("bridgit_16_01", 100.0f, Actor.Bridget));
            AddNode(new SpeechNode("crease_16_03", 100.0f));
            AddThaw();

            ExcludedActionNode eaNode = new ExcludedActionNode();
            // ExcludeAll followed by RemoveExclusion turns the node into an allow list: any menu
            // action not named below stays blocked.
            eaNode.ExcludeAll();
            eaNode.RemoveExclusion(Player.MenuItemId.BuildRoad);
            eaNode.RemoveExclusion(Player.MenuItemId.BuildBridge);
            eaNode.RemoveExclusion(Player.MenuItemId.BuildTunnel);
            eaNode.RemoveExclusion(Player.MenuItemId.Bulldoze);
            eaNode.RemoveExclusion(Player.MenuItemId.Scan);
            eaNode.RemoveExclusion(Player.MenuItemId.LaunchTruck);
            eaNode.RemoveExclusion(Player.MenuItemId.FasterSpeed);
            eaNode.RemoveExclusion(Player.MenuItemId.FasterSpeed2);
            eaNode.RemoveExclusion(Player.MenuItemId.SmallBomb);
            eaNode.RemoveExclusion(Player.MenuItemId.Nails);
            eaNode.RemoveExclusion(Player.MenuItemId.BuildScannerTower);
            eaNode.RemoveExclusion(Player.MenuItemId.BuildGroundTurret);
            eaNode.RemoveExclusion(Player.MenuItemId.BuildAirTurret);
            eaNode.RemoveExclusion(Player.MenuItemId.EmpBomb);
            eaNode.RemoveExclusion(Player.MenuItemId.DonateToCharity);
            eaNode.RemoveExclusion(Player.MenuItemId.ShieldTruck);
            eaNode.RemoveExclusion(Player.MenuItemId.Bribe);
            eaNode.RemoveExclusion(Player.MenuItemId.LargeBomb);
            eaNode.RemoveExclusion(Player.MenuItemId.StreetSweeper);
            eaNode.RemoveExclusion(Player.MenuItemId.BuildDonutShop);
            AddNode(eaNode);

            AddNode(new SetFreezeCreditNode(false));
            AddNode(new AIActiveNode(true));
            // The set starts from BuildRoadRule and gains the others one by one. It covers most of
            // the player's allowed actions, including turrets, bribes, the large bomb and the
            // donut shop.
            AIRuleSetNode rules = new AIRuleSetNode(new BuildRoadRule());
            rules.AddRule(new LaunchTruckRule());
            rules.AddRule(new NailsRule());
            rules.AddRule(new ScannerTowerRule());
            rules.AddRule(new GroundTurretRule());
            rules.AddRule(new AirTurretRule());
            // UpgradeTruckRule takes 2 here, where challenge 8 passes 1.
            rules.AddRule(new UpgradeTruckRule(2));
            rules.AddRule(new DonateRule());
            rules.AddRule(new ShieldTruckRule());
            rules.AddRule(new BribePoliceRule());
            rules.AddRule(new LargeBombRule());
            rules.AddRule(new StreetSweeperRule());
            rules.AddRule(new DestroyTurretRule());
            rules.AddRule(new DonutShopRule());
            AddNode(rules);

            // The match ends at WaitForWinner; the 1.7 second wait leaves a pause before the
            // closing speech.
            AddNode(new WaitForWinner());
            AddNode(new WaitTimeNode(1.7f));
            AddFreeze();
            // Bridgit gives in when the player won and gloats otherwise.
            AddNode(new IfNode(new PlayerWonCondition(),
                new SpeechRightNode("bridgit_16_02a", 100.0f, Actor.Bridget, EmotionType.Nervous),
                new SpeechRightNode("bridgit_16_02b", 100.0f, Actor.Bridget)));
            AddThaw();
        }
    }
}
