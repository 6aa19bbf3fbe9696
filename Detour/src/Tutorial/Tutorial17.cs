/*
 * Builds the tutorial 17 script as a fixed chain of nodes added in its constructor. The chain
 * first locks the menu, sets the AI to medium and plays an opening speech between a freeze and a
 * thaw. It then swaps in a second exclusion node that reopens a chosen set of menu items, clears
 * the freeze credit and turns the AI on with an ordered rule set. It ends by waiting for a winner,
 * pausing, and playing one of two closing speeches between another freeze and thaw.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;
using Detour.AIRules;

namespace Detour.Tutorial
{
    /// <summary>
    /// Tutorial 17 script
    /// </summary>
    public class Tutorial17 : Script
    {
        #region Constructor

        /// <summary>
        /// Default tutorial 17 script.
        /// </summary>
        public Tutorial17()
        {
            //
            // Lock all menu items, except the ones removed from the exclusion list below
            //
            AddNode(new ExcludedActionNode());
            AddNode(new SetFreezeCreditNode(true));
            AddNode(new AIDifficultyNode(Player.AIDifficultyFlags.Medium));
            AddNode(new ShowFocusNode(true));
            // The opening speech is wrapped in AddFreeze and AddThaw, the same pattern used for
            // the closing speech.
            AddFreeze();
            AddNode(new SpeechNode("crease_17_01", 100.0f));
            AddThaw();

            // ExcludeAll runs first, so only the menu items passed to RemoveExclusion below stay
            // open, and any item not listed remains locked.
            ExcludedActionNode secondPage = new ExcludedActionNode();
            secondPage.ExcludeAll();
            secondPage.RemoveExclusion(Player.MenuItemId.BuildRoad);
            secondPage.RemoveExclusion(Player.MenuItemId.BuildBridge);
            secondPage.RemoveExclusion(Player.MenuItemId.BuildTunnel);
            secondPage.RemoveExclusion(Player.MenuItemId.Bulldoze);

            secondPage.RemoveExclusion(Player.MenuItemId.Scan);
            secondPage.RemoveExclusion(Player.MenuItemId.LaunchTruck);

            secondPage.RemoveExclusion(Player.MenuItemId.FasterSpeed);
            secondPage.RemoveExclusion(Player.MenuItemId.FasterSpeed2);
            secondPage.RemoveExclusion(Player.MenuItemId.FasterSpeed3);
            secondPage.RemoveExclusion(Player.MenuItemId.SmallBomb);
            secondPage.RemoveExclusion(Player.MenuItemId.Nails);

            secondPage.RemoveExclusion(Player.MenuItemId.BuildScannerTower);
            secondPage.RemoveExclusion(Player.MenuItemId.BuildGroundTurret);
            secondPage.RemoveExclusion(Player.MenuItemId.BuildAirTurret);
            secondPage.RemoveExclusion(Player.MenuItemId.EmpBomb);

            secondPage.RemoveExclusion(Player.MenuItemId.DonateToCharity);
            secondPage.RemoveExclusion(Player.MenuItemId.ShieldTruck);
            secondPage.RemoveExclusion(Player.MenuItemId.Bribe);
            secondPage.RemoveExclusion(Player.MenuItemId.LargeBomb);
            secondPage.RemoveExclusion(Player.MenuItemId.StreetSweeper);
            secondPage.RemoveExclusion(Player.MenuItemId.BuildDonutShop);
            AddNode(secondPage);

            // This undoes the SetFreezeCreditNode(true) added before the opening speech, once the
            // second page of menu items is in place.
            AddNode(new SetFreezeCreditNode(false));
            AddNode(new AIActiveNode(true));

            //
            // Build road first, then the rest in the rules order
            //
            AIRuleSetNode ruleSet = new AIRuleSetNode(new BuildRoadRule());
            // BuildRoadRule is passed to the constructor, so it comes ahead of every rule appended
            // here, and the rest keep the order of their AddRule calls.
            ruleSet.AddRule(new LaunchTruckRule());
            ruleSet.AddRule(new NailsRule());
            ruleSet.AddRule(new ScannerTowerRule());
            ruleSet.AddRule(new GroundTurretRule());
            ruleSet.AddRule(new AirTurretRule());

            ruleSet.AddRule(new UpgradeTruckRule(3));
            ruleSet.AddRule(new DonateRule());
            ruleSet.AddRule(new ShieldTruckRule());
            ruleSet.AddRule(new BribePoliceRule());
            ruleSet.AddRule(new LargeBombRule());
            ruleSet.AddRule(new DestroyTurretRule());
            ruleSet.AddRule(new StreetSweeperRule());
            ruleSet.AddRule(new DonutShopRule());

            AddNode(ruleSet);

            AddNode(new WaitForWinner());          //Wait until someone wins
            // The 1.7 second wait falls after a winner is found and before the freeze that
            // precedes the closing speech.
            AddNode(new WaitTimeNode(1.7f));         //wait 1.7 seconds
            AddFreeze();
            // PlayerWonCondition picks which of the two closing speech nodes is used.
            AddNode(new IfNode(new PlayerWonCondition(), new SpeechNode("crease_17_02a", 100.0f), new SpeechNode("crease_17_02b", 100.0f)));
            AddThaw();
        }
        #endregion
    }
}
