/*
 * Builds an offensive-play level against a Medium AI. The level opens with a frozen intro speech,
 * then opens most build, attack and defence actions to both sides, and turns on an AI with eleven
 * rules. It waits for a winner and ends with one of two speeches depending on whether the player
 * won. Node order is the run order, so each setting takes effect only when its node is reached.
 */
using Microsoft.Xna.Framework;
using PalmEngine;
using Detour.AIRules;

namespace Detour.Tutorial
{
    public class Tutorial11 : Script
    {
        // 'offensive' play.
        public Tutorial11()
        {
            AddNode(new ExcludedActionNode());
            // Credits are held while the intro speech plays and released only after the action
            // menu has been set up.
            AddNode(new SetFreezeCreditNode(true));
            AddNode(new AIDifficultyNode(Player.AIDifficultyFlags.Medium));
            AddNode(new ShowFocusNode(true));
            AddFreeze();
            AddNode(new SpeechNode("crease_11_01", 100));
            AddThaw();
            
            // Excludes every action and then reopens 18 of them, covering roads, bridges, tunnels,
            // bulldozing, scanning, trucks and their upgrades, bombs, nails, towers, turrets,
            // charity, shields and the street sweeper.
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
            an.RemoveExclusion(Player.MenuItemId.LargeBomb);
            an.RemoveExclusion(Player.MenuItemId.SmallBomb);
            an.RemoveExclusion(Player.MenuItemId.Nails); 
            an.RemoveExclusion(Player.MenuItemId.BuildScannerTower);
            an.RemoveExclusion(Player.MenuItemId.BuildGroundTurret);
            an.RemoveExclusion(Player.MenuItemId.BuildAirTurret);
            an.RemoveExclusion(Player.MenuItemId.EmpBomb);
            an.RemoveExclusion(Player.MenuItemId.DonateToCharity);
            an.RemoveExclusion(Player.MenuItemId.ShieldTruck);
            an.RemoveExclusion(Player.MenuItemId.StreetSweeper);
            AddNode(an);

            AddNode(new SetFreezeCreditNode(false));
            AddNode(new AIActiveNode(true));
            // The AI's rule set starts with road building and adds ten more rules, covering
            // trucks, nails, towers, turrets, bombs, truck upgrades, donations and shields.
            AIRuleSetNode ar = new AIRuleSetNode(new BuildRoadRule());
            ar.AddRule(new LaunchTruckRule());
            ar.AddRule(new NailsRule());
            ar.AddRule(new ScannerTowerRule());
            ar.AddRule(new GroundTurretRule());
            ar.AddRule(new LargeBombRule());
            ar.AddRule(new DestroyTurretRule());
            ar.AddRule(new AirTurretRule());
            ar.AddRule(new UpgradeTruckRule(2));
            ar.AddRule(new DonateRule());
            ar.AddRule(new ShieldTruckRule());

            AddNode(ar);

            AddNode( new WaitForWinner());
            // Waits 1.7 seconds after a winner is known before freezing play for the closing
            // speech.
            AddNode(new WaitTimeNode(1.7f));
            AddFreeze();
            // Plays speech 11_02a if the player won, and otherwise plays speech 11_02b with the
            // Angry emotion.
            AddNode(new IfNode(new PlayerWonCondition(),
                new SpeechNode("crease_11_02a", 100),
                new SpeechNode("crease_11_02b", 100, Script.EmotionType.Angry)));
            AddThaw();

        }
    }
}
