/*
 * Builds tutorial script 13 as an ordered list of nodes. It sets Medium AI difficulty with credits
 * frozen, plays an angry opening speech between freeze and thaw, then limits the menu to a chosen
 * set of actions, unfreezes credits, turns the AI on with a twelve-rule set, waits for a winner
 * and a further 1.7 seconds, and plays win or loss speeches inside a final freeze.
 */
using AIRules = Detour.AIRules;
using Node = Detour.Tutorial.Node;
using Microsoft.Xna.Framework;

namespace Detour.Tutorial
{
    public class Tutorial13 : Script
    {
        public Tutorial13()
            : base()
        {
            AddNode(new ExcludedActionNode());
            // Credits stay frozen through the opening speech and the action setup, and are
            // released by the false node after the choices node.
            AddNode(new SetFreezeCreditNode(true));
            AddNode(new AIDifficultyNode(Player.AIDifficultyFlags.Medium));
            AddNode(new ShowFocusNode(true));

            AddFreeze();
            AddNode(new SpeechNode("crease_13_01", 100.0f, EmotionType.Angry));
            AddThaw();

            // create actions
            ExcludedActionNode choices = new ExcludedActionNode();
            // Excludes every action and then removes the exclusion for nineteen menu items; any
            // item not listed here stays excluded.
            choices.ExcludeAll();
            choices.RemoveExclusion(Player.MenuItemId.BuildRoad);
            choices.RemoveExclusion(Player.MenuItemId.BuildBridge);
            choices.RemoveExclusion(Player.MenuItemId.BuildTunnel);
            choices.RemoveExclusion(Player.MenuItemId.Bulldoze);
            choices.RemoveExclusion(Player.MenuItemId.Scan);
            choices.RemoveExclusion(Player.MenuItemId.LaunchTruck);
            choices.RemoveExclusion(Player.MenuItemId.FasterSpeed);
            choices.RemoveExclusion(Player.MenuItemId.FasterSpeed2);
            choices.RemoveExclusion(Player.MenuItemId.SmallBomb);
            choices.RemoveExclusion(Player.MenuItemId.Nails);
            choices.RemoveExclusion(Player.MenuItemId.BuildScannerTower);
            choices.RemoveExclusion(Player.MenuItemId.BuildGroundTurret);
            choices.RemoveExclusion(Player.MenuItemId.BuildAirTurret);
            choices.RemoveExclusion(Player.MenuItemId.EmpBomb);
            choices.RemoveExclusion(Player.MenuItemId.DonateToCharity);
            choices.RemoveExclusion(Player.MenuItemId.ShieldTruck);
            choices.RemoveExclusion(Player.MenuItemId.Bribe);
            choices.RemoveExclusion(Player.MenuItemId.LargeBomb);
            choices.RemoveExclusion(Player.MenuItemId.StreetSweeper);
            AddNode(choices);
            AddNode(new SetFreezeCreditNode(false));

            AddNode(new AIActiveNode(true));

            // The rule set starts with BuildRoadRule and gets eleven more; UpgradeTruckRule is
            // given 2.
            AIRuleSetNode rules = new AIRuleSetNode(new AIRules.BuildRoadRule());
            rules.AddRule(new AIRules.LaunchTruckRule());
            rules.AddRule(new AIRules.NailsRule());
            rules.AddRule(new AIRules.ScannerTowerRule());
            rules.AddRule(new AIRules.GroundTurretRule());
            rules.AddRule(new AIRules.AirTurretRule());
            rules.AddRule(new AIRules.DestroyTurretRule());
            rules.AddRule(new AIRules.UpgradeTruckRule(2));
            rules.AddRule(new AIRules.DonateRule());
            rules.AddRule(new AIRules.ShieldTruckRule());
            rules.AddRule(new AIRules.BribePoliceRule());
            rules.AddRule(new AIRules.LargeBombRule());
            AddNode(rules);

            // Speeches come only after a winner exists plus a 1.7 second pause.
            AddNode(new WaitForWinner());
            AddNode(new WaitTimeNode(1.7f));
            AddFreeze();
            // make choice
            AddNode(new IfNode(new PlayerWonCondition(), 
                    new SpeechNode("crease_13_02a", 100.0f),
                    new SpeechNode("crease_13_02b", 100.0f, EmotionType.Nervous)));
            // Each IfNode has its own PlayerWonCondition and cache. The first plays the win or
            // loss line; the second adds a nervous extra line only on a win and does nothing
            // through NoOpNode on a loss.
            AddNode(new IfNode(new PlayerWonCondition(),
                    new SpeechNode("crease_13_02aa", 100.0f, EmotionType.Nervous),
                    new NoOpNode()));

            AddThaw();
        }
    }
}
