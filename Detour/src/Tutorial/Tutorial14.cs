/*
 * Holds a tutorial step that flashes a menu icon and the tutorial 14 script. The step clears
 * earlier flashes, flashes both the lower and upper icon for one menu item, can move focus to it,
 * and may wait for that item to be clicked. The script plays an intro speech, then limits the
 * player to a listed set of actions. It starts a medium AI with matching rules, waits for a
 * winner, and ends with a win or loss line.
 */
using System;
using Detour.AIRules;
using Microsoft.Xna.Framework;

namespace Detour.Tutorial
{
    public class FlashMenuItemNode : Node
    {
        Player.MenuItemId ItemId;
        bool WaitTillClickedOn;
        bool JumpToIcon;
        public FlashMenuItemNode(bool jumpToIcon, Player.MenuItemId itemId, bool waitTilClickedOn)
        {
            ItemId = itemId;
            WaitTillClickedOn = waitTilClickedOn;
            JumpToIcon = jumpToIcon;
        }

        public override bool Predicate()
        {
            // Without WaitTillClickedOn the step completes at once; otherwise it waits until
            // LastClickedOnAction equals ItemId.
            return !WaitTillClickedOn || p.LastClickedOnAction == ItemId;
        }

        public override void OnEnter()
        {
            // The local gamer's last clicked action is set back to None before flashing, so a wait
            // on a click starts fresh.
            DetourBase.Gm.ALocalGamer.LastClickedOnAction = Player.MenuItemId.None;
            p.ClearMenuIconFlashes();
            // Both lookups are used without null checks, so ItemId must have both a lower and an
            // upper icon button.
            var item = p.GetIconButtonItemById(ItemId);
            item.FlashMe = true;
            var upperItem = p.GetUpperIconButtonItemById(ItemId);
            upperItem.FlashMe = true;
            if (JumpToIcon)
                upperItem.TakeFocus();
        }
        public override void OnExit()
        {
        }
        public override void Reset()
        {
            base.Reset();
        }
    }

    public class Tutorial14 : Script
    {
        public Tutorial14()
        {
            AddNode(new ExcludedActionNode());

            AddNode(new SetFreezeCreditNode(true));
            AddNode(new AIDifficultyNode(Player.AIDifficultyFlags.Medium));
            AddNode(new ShowFocusNode(true));
            // The opening speech sits between AddFreeze and AddThaw, and credits stay frozen until
            // after it.
            AddFreeze();
            AddNode(new SpeechNode("crease_14_01", 100));
            AddThaw();

            // Deny-all, then allow the listed actions; any menu item not listed here stays
            // excluded for the rest of the script.
            ExcludedActionNode an = new ExcludedActionNode();
            an.ExcludeAll();
            an.RemoveExclusion(Player.MenuItemId.BuildRoad);
            an.RemoveExclusion(Player.MenuItemId.BuildBridge);
            an.RemoveExclusion(Player.MenuItemId.BuildTunnel);
            an.RemoveExclusion(Player.MenuItemId.Bulldoze);
            an.RemoveExclusion(Player.MenuItemId.Scan);
            an.RemoveExclusion(Player.MenuItemId.LaunchTruck);
            an.RemoveExclusion(Player.MenuItemId.FasterSpeed);
            an.RemoveExclusion(Player.MenuItemId.FasterSpeed2);
            an.RemoveExclusion(Player.MenuItemId.SmallBomb);
            an.RemoveExclusion(Player.MenuItemId.Nails);
            an.RemoveExclusion(Player.MenuItemId.BuildScannerTower);
            an.RemoveExclusion(Player.MenuItemId.BuildGroundTurret);
            an.RemoveExclusion(Player.MenuItemId.BuildAirTurret);
            an.RemoveExclusion(Player.MenuItemId.EmpBomb);
            an.RemoveExclusion(Player.MenuItemId.DonateToCharity);
            an.RemoveExclusion(Player.MenuItemId.ShieldTruck);
            an.RemoveExclusion(Player.MenuItemId.Bribe);
            an.RemoveExclusion(Player.MenuItemId.LargeBomb);
            an.RemoveExclusion(Player.MenuItemId.StreetSweeper);
            AddNode(an);

            AddNode(new SetFreezeCreditNode(false));
            AddNode(new AIActiveNode(true));
            // The AI's rules follow the actions allowed to the player, from road building and
            // truck launches to the large bomb and street sweeper, with truck upgrades capped by
            // the argument 2.
            var ruleSet = new AIRuleSetNode(new BuildRoadRule());
            ruleSet.AddRule(new LaunchTruckRule());
            ruleSet.AddRule(new NailsRule());
            ruleSet.AddRule(new ScannerTowerRule());
            ruleSet.AddRule(new GroundTurretRule());
            ruleSet.AddRule(new AirTurretRule());
            ruleSet.AddRule(new UpgradeTruckRule(2));
            ruleSet.AddRule(new DonateRule());
            ruleSet.AddRule(new ShieldTruckRule());
            ruleSet.AddRule(new BribePoliceRule());
            ruleSet.AddRule(new LargeBombRule());
            ruleSet.AddRule(new DestroyTurretRule());
            ruleSet.AddRule(new StreetSweeperRule());

            AddNode(ruleSet);
            AddNode(new WaitForWinner());
            // A 1.7 second pause after the winner is known, before the closing speech.
            AddNode(new WaitTimeNode(1.7f));

            AddFreeze();
            // Speech 02a plays when the player won; otherwise 02b plays with the Nervous emotion.
            AddNode(new IfNode(new PlayerWonCondition(),
                new SpeechNode("crease_14_02a", 100),
                new SpeechNode("crease_14_02b", 100, EmotionType.Nervous)));
            AddThaw();
        }
    }
}
