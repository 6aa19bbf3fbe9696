/*
 * Builds tutorial 12 as a sequence of nodes. It opens with a fresh ExcludedActionNode, frozen
 * credits, a medium AI and focus display, then plays two speech lines between AddFreeze and
 * AddThaw. Next it limits the player's actions, releases credits and turns on an AI driven by a
 * custom rule set. After a winner is known and a 1.7 second pause, one of two closing lines plays
 * depending on whether the player won.
 */
namespace Detour.Tutorial
{
    public class Tutorial12 : Script
    {
        public Tutorial12()
            : base()
        {
            AddNode(new ExcludedActionNode());
            AddNode(new SetFreezeCreditNode(true));
            AddNode(new AIDifficultyNode(Player.AIDifficultyFlags.Medium));
            AddNode(new ShowFocusNode(true));

            AddFreeze();
            AddNode(new SpeechNode("crease_12_01", 100));
            AddNode(new SpeechNode("crease_12_02", 100, EmotionType.Angry));
            AddThaw();

            // ExcludeAll followed by RemoveExclusion excludes everything, then lifts the exclusion
            // on the nineteen actions listed; any item not listed, such as BuildDonutShop, stays
            // excluded.
            ExcludedActionNode exclNode = new ExcludedActionNode();
            exclNode.ExcludeAll();
            exclNode.RemoveExclusion(Player.MenuItemId.BuildRoad);
            exclNode.RemoveExclusion(Player.MenuItemId.BuildBridge);
            exclNode.RemoveExclusion(Player.MenuItemId.BuildTunnel);
            exclNode.RemoveExclusion(Player.MenuItemId.Bulldoze);
            exclNode.RemoveExclusion(Player.MenuItemId.Scan);
            exclNode.RemoveExclusion(Player.MenuItemId.LaunchTruck);
            exclNode.RemoveExclusion(Player.MenuItemId.FasterSpeed);
            exclNode.RemoveExclusion(Player.MenuItemId.FasterSpeed2);
            exclNode.RemoveExclusion(Player.MenuItemId.SmallBomb);
            exclNode.RemoveExclusion(Player.MenuItemId.Nails);
            exclNode.RemoveExclusion(Player.MenuItemId.BuildScannerTower);
            exclNode.RemoveExclusion(Player.MenuItemId.BuildGroundTurret);
            exclNode.RemoveExclusion(Player.MenuItemId.BuildAirTurret);
            exclNode.RemoveExclusion(Player.MenuItemId.EmpBomb);
            exclNode.RemoveExclusion(Player.MenuItemId.LargeBomb);
            exclNode.RemoveExclusion(Player.MenuItemId.DonateToCharity);
            exclNode.RemoveExclusion(Player.MenuItemId.ShieldTruck);
            exclNode.RemoveExclusion(Player.MenuItemId.Bribe);
            exclNode.RemoveExclusion(Player.MenuItemId.StreetSweeper);
            AddNode(exclNode);

            AddNode(new SetFreezeCreditNode(false));
            AddNode(new AIActiveNode(true));
            // The AI gets its first rule through the constructor and eleven more through AddRule,
            // twelve in all; UpgradeTruckRule takes 2 as its argument.
            AIRuleSetNode aiFrame = new AIRuleSetNode(new global::Detour.AIRules.BuildRoadRule());
            aiFrame.AddRule(new global::Detour.AIRules.LaunchTruckRule());
            aiFrame.AddRule(new global::Detour.AIRules.NailsRule());
            aiFrame.AddRule(new global::Detour.AIRules.ScannerTowerRule());
            aiFrame.AddRule(new global::Detour.AIRules.GroundTurretRule());
            aiFrame.AddRule(new global::Detour.AIRules.LargeBombRule());
            aiFrame.AddRule(new global::Detour.AIRules.DestroyTurretRule());
            aiFrame.AddRule(new global::Detour.AIRules.AirTurretRule());
            aiFrame.AddRule(new global::Detour.AIRules.UpgradeTruckRule(2));
            aiFrame.AddRule(new global::Detour.AIRules.DonateRule());
            aiFrame.AddRule(new global::Detour.AIRules.ShieldTruckRule());
            aiFrame.AddRule(new global::Detour.AIRules.BribePoliceRule());
            AddNode(aiFrame);

            AddNode(new WaitForWinner());
            AddNode(new WaitTimeNode(1.7f));

            AddFreeze();
            // PlayerWonCondition picks the line: crease_12_03a when it holds, otherwise the
            // nervous crease_12_03b.
            AddNode(new IfNode(new PlayerWonCondition(), new SpeechNode("crease_12_03a", 100), new SpeechNode("crease_12_03b", 100, EmotionType.Nervous)));
            AddThaw();
        }
    }
}
