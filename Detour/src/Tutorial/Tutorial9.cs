/*
 * Tutorial script against three easy AI opponents in red, green and blue. It freezes play for two
 * intro speeches, then limits the player's actions to a fixed allow-list and turns on the AI with
 * a chosen set of rules. After a winner is found and a 1.7 second pause, play freezes again for a
 * speech that depends on whether the player won.
 */
using Microsoft.Xna.Framework.Input;
using Detour.ScreenComponents;
using Detour.Screens;
using Detour.AIRules;

namespace Detour.Tutorial
{
    public class Tutorial9 : Script
    {
        public Tutorial9()
            : base()
        {
            AddNode(new ExcludedActionNode());
            // Credit stays frozen during the intro and is unfrozen just before play starts.
            AddNode(new SetFreezeCreditNode(true));

            AddNode(new AIDifficultyNode(Player.AIDifficultyFlags.Easy));
            // The first number is the AI slot, so slots 1 to 3 get Red, Green and Blue.
            AddNode(new AIColorNode(1, Player.PlayerColor.Red));
            AddNode(new AIColorNode(2, Player.PlayerColor.Green));
            AddNode(new AIColorNode(3, Player.PlayerColor.Blue));
            AddNode(new ShowFocusNode(true));
            // The speeches between AddFreeze and AddThaw play while the game is frozen.
            AddFreeze();
            AddNode(new SpeechNode("crease_09_01", 100f));
            AddNode(new SpeechNode("crease_09_02", 100f, EmotionType.Nervous));
            AddThaw();

            // Fairly easy exclusions, too much info just leads to a jumble
            ExcludedActionNode excluded = new ExcludedActionNode();
            // Every action is excluded first and then re-enabled one by one, which makes this an
            // allow-list. Any menu item not removed here stays unavailable in this tutorial.
            excluded.ExcludeAll();
            excluded.RemoveExclusion(Player.MenuItemId.BuildRoad);
            excluded.RemoveExclusion(Player.MenuItemId.BuildBridge);
            excluded.RemoveExclusion(Player.MenuItemId.BuildTunnel);
            excluded.RemoveExclusion(Player.MenuItemId.Bulldoze);
            excluded.RemoveExclusion(Player.MenuItemId.Scan);

            excluded.RemoveExclusion(Player.MenuItemId.LaunchTruck);
            excluded.RemoveExclusion(Player.MenuItemId.FasterSpeed);
            excluded.RemoveExclusion(Player.MenuItemId.FasterSpeed2);
            excluded.RemoveExclusion(Player.MenuItemId.SmallBomb);
            excluded.RemoveExclusion(Player.MenuItemId.LargeBomb);
            excluded.RemoveExclusion(Player.MenuItemId.Nails);
            excluded.RemoveExclusion(Player.MenuItemId.BuildScannerTower);
            excluded.RemoveExclusion(Player.MenuItemId.BuildGroundTurret);
            excluded.RemoveExclusion(Player.MenuItemId.BuildAirTurret);
            excluded.RemoveExclusion(Player.MenuItemId.EmpBomb);
            excluded.RemoveExclusion(Player.MenuItemId.DonateToCharity);

            AddNode(excluded);

            AddNode(new SetFreezeCreditNode(false));
            AddNode(new AIActiveNode(true));

            // The first rule goes to the constructor and the others are added with AddRule.
            AIRuleSetNode rule = new AIRuleSetNode(new global::Detour.AIRules.BuildRoadRule());
            rule.AddRule(new global::Detour.AIRules.LaunchTruckRule());
            rule.AddRule(new global::Detour.AIRules.NailsRule());
            rule.AddRule(new global::Detour.AIRules.ScannerTowerRule());
            rule.AddRule(new global::Detour.AIRules.GroundTurretRule());
            rule.AddRule(new global::Detour.AIRules.AirTurretRule());
            rule.AddRule(new global::Detour.AIRules.LargeBombRule());
            rule.AddRule(new global::Detour.AIRules.DestroyTurretRule());
            rule.AddRule(new global::Detour.AIRules.UpgradeTruckRule(2));
            rule.AddRule(new global::Detour.AIRules.DonateRule());

            AddNode(rule);

            // The ending waits for a winner, then pauses 1.7 seconds before freezing for the
            // result speech.
            AddNode(new WaitForWinner());
            AddNode(new WaitTimeNode(1.7f));
            AddFreeze();
            // The first speech plays when PlayerWonCondition holds. Otherwise the angry second
            // speech plays.
            AddNode(new IfNode(
                new PlayerWonCondition(),
                new SpeechNode("crease_09_03a", 100f),
                new SpeechNode("crease_09_03b", 100f, EmotionType.Angry)));

            AddThaw();
        }
    } // end class Tutorial9 : Script
} // end namespace Detour.Tutorial
