/*
 * Builds tutorial 15 as one ordered list of nodes. It opens with a medium AI and dialogue between
 * AddFreeze and AddThaw, then lifts exclusions on twenty menu items and installs a fourteen-rule
 * AI set. It then waits for a winner and closes with dialogue chosen by who won.
 */
using System.Xml.Serialization;
using Detour.AIRules;

namespace Detour.Tutorial
{
    [XmlRoot("Tutorial15"), XmlInclude(typeof(IfNode)), XmlInclude(typeof(Script))]
    public class Tutorial15 : Script
    {
        public Tutorial15()
        {
            // This first ExcludedActionNode is added unchanged; exclusions are only configured on
            // clearExclusion below.
            AddNode(new ExcludedActionNode());
            // Freeze credit is switched on here and off again right after the opening dialogue.
            AddNode(new SetFreezeCreditNode(true));
            AddNode(new AIDifficultyNode(Player.AIDifficultyFlags.Medium));
            AddNode(new ShowFocusNode(true));
            AddFreeze();
            AddNode(new SpeechNode("crease_15_01", 100.0f));
            AddNode(new SpeechNode("crease_15_02", 100.0f, EmotionType.Nervous));
            AddNode(new SpeechRightNode("tewlep_15_01", 100.0f, Actor.Tewlep));
            AddNode(new SpeechRightNode("tewlep_15_02", 100.0f, Actor.Tewlep));
            AddNode(new SpeechNode("crease_15_03", 100.0f));
            AddThaw();
            var clearExclusion = new ExcludedActionNode();
            // Starts from ExcludeAll and lifts twenty menu items, so any MenuItemId not listed
            // stays excluded.
            clearExclusion.ExcludeAll();
            clearExclusion.RemoveExclusion(Player.MenuItemId.BuildRoad);
            clearExclusion.RemoveExclusion(Player.MenuItemId.BuildBridge);
            clearExclusion.RemoveExclusion(Player.MenuItemId.BuildTunnel);
            clearExclusion.RemoveExclusion(Player.MenuItemId.Bulldoze);
            clearExclusion.RemoveExclusion(Player.MenuItemId.Scan);
            clearExclusion.RemoveExclusion(Player.MenuItemId.LaunchTruck);
            clearExclusion.RemoveExclusion(Player.MenuItemId.FasterSpeed);
            clearExclusion.RemoveExclusion(Player.MenuItemId.FasterSpeed2);
            clearExclusion.RemoveExclusion(Player.MenuItemId.SmallBomb);
            clearExclusion.RemoveExclusion(Player.MenuItemId.Nails);
            clearExclusion.RemoveExclusion(Player.MenuItemId.BuildScannerTower);
            clearExclusion.RemoveExclusion(Player.MenuItemId.BuildGroundTurret);
            clearExclusion.RemoveExclusion(Player.MenuItemId.BuildAirTurret);
            clearExclusion.RemoveExclusion(Player.MenuItemId.EmpBomb);
            clearExclusion.RemoveExclusion(Player.MenuItemId.DonateToCharity);
            clearExclusion.RemoveExclusion(Player.MenuItemId.ShieldTruck);
            clearExclusion.RemoveExclusion(Player.MenuItemId.Bribe);
            clearExclusion.RemoveExclusion(Player.MenuItemId.LargeBomb);
            clearExclusion.RemoveExclusion(Player.MenuItemId.StreetSweeper);
            clearExclusion.RemoveExclusion(Player.MenuItemId.BuildDonutShop);
            AddNode(clearExclusion);
            AddNode(new SetFreezeCreditNode(false));
            AddNode(new AIActiveNode(true));
            // These fourteen rules go in together, and UpgradeTruckRule is built with 2.
            // AIRuleSetNode.OnEnter clears ai.Rules before installing them, so rules from earlier
            // nodes do not carry over.
            var ruleset0 = new AIRuleSetNode(new BuildRoadRule());
            ruleset0.AddRule(new LaunchTruckRule());
            ruleset0.AddRule(new NailsRule());
            ruleset0.AddRule(new ScannerTowerRule());
            ruleset0.AddRule(new GroundTurretRule());
            ruleset0.AddRule(new AirTurretRule());
            ruleset0.AddRule(new UpgradeTruckRule(2));
            ruleset0.AddRule(new DonateRule());
            ruleset0.AddRule(new ShieldTruckRule());
            ruleset0.AddRule(new BribePoliceRule());
            ruleset0.AddRule(new LargeBombRule());
            ruleset0.AddRule(new StreetSweeperRule());
            ruleset0.AddRule(new DestroyTurretRule());
            ruleset0.AddRule(new DonutShopRule());
            AddNode(ruleset0);
            
            AddNode(new WaitForWinner());
            // After a winner appears there is a 1.7-second wait before the closing dialogue's
            // freeze.
            AddNode(new WaitTimeNode(1.7f));
            AddFreeze();
            // PlayerWonCondition picks the nervous tewlep_15_03a line when a human won, and
            // tewlep_15_03b when the winner is AI or not found.
            AddNode(new IfNode(new PlayerWonCondition(),
                new SpeechRightNode("tewlep_15_03a", 100.0f, Actor.Tewlep, EmotionType.Nervous),
                new SpeechRightNode("tewlep_15_03b", 100.0f, Actor.Tewlep)));
            AddNode(new SpeechNode("crease_15_04", 100.0f, EmotionType.Nervous));
            AddThaw();

        }
    }
}
