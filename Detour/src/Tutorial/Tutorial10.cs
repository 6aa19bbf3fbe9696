/*
 * Builds the script for this tutorial as a sequence of nodes. It starts with setup nodes: default
 * exclusions, frozen credit, medium AI and focus display. Next come a frozen speech, then a
 * whitelist of allowed actions, and then the AI is switched on with its rule set. After a winner
 * is decided and a 1.7 s pause, a closing speech is picked by whether the player won.
 */
using System.Security.Cryptography.X509Certificates;
using Detour.NetFacade;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

namespace Detour.Tutorial
{
    /// <summary>
    /// Crease tutorial 1
    /// Learn how to show focus and how to donate
    /// </summary>
    public class Tutorial10 : Script
    {
        public Tutorial10()
        {
            AddNode(new ExcludedActionNode());
            AddNode(new SetFreezeCreditNode(true));
            AddNode(new AIDifficultyNode(Player.AIDifficultyFlags.Medium));
            AddNode(new ShowFocusNode(true));

            // AddFreeze and AddThaw wrap the opening speech, so the game is frozen while it plays.
            AddFreeze();
            AddNode(new SpeechNode("crease_10_01", 100f));
            AddThaw();

            // ExcludeAll followed by RemoveExclusion works as a whitelist: these 17 menu items
            // stay usable and every other excluded action stays excluded.
            ExcludedActionNode en = new ExcludedActionNode();
            en.ExcludeAll();
            en.RemoveExclusion(Player.MenuItemId.BuildRoad);
            en.RemoveExclusion(Player.MenuItemId.BuildBridge);
            en.RemoveExclusion(Player.MenuItemId.BuildTunnel);
            en.RemoveExclusion(Player.MenuItemId.Bulldoze);
            en.RemoveExclusion(Player.MenuItemId.Scan);
            en.RemoveExclusion(Player.MenuItemId.LaunchTruck);
            en.RemoveExclusion(Player.MenuItemId.FasterSpeed);
            en.RemoveExclusion(Player.MenuItemId.FasterSpeed2);
            en.RemoveExclusion(Player.MenuItemId.SmallBomb);
            en.RemoveExclusion(Player.MenuItemId.LargeBomb);
            en.RemoveExclusion(Player.MenuItemId.Nails);
            en.RemoveExclusion(Player.MenuItemId.BuildScannerTower);
            en.RemoveExclusion(Player.MenuItemId.BuildGroundTurret);
            en.RemoveExclusion(Player.MenuItemId.BuildAirTurret);
            en.RemoveExclusion(Player.MenuItemId.EmpBomb);
            en.RemoveExclusion(Player.MenuItemId.DonateToCharity);
            en.RemoveExclusion(Player.MenuItemId.StreetSweeper);
            AddNode(en);

            // Credit is unfrozen only after the opening speech and the whitelist are in place.
            AddNode(new SetFreezeCreditNode(false));
            AddNode(new AIActiveNode(true));
            // The rule set starts with the road-building rule passed to the constructor and gains
            // nine more, ten rules in all.
            AIRuleSetNode rset = new AIRuleSetNode(new AIRules.BuildRoadRule());
            rset.AddRule(new AIRules.LaunchTruckRule());
            rset.AddRule(new AIRules.NailsRule());
            rset.AddRule(new AIRules.ScannerTowerRule());
            rset.AddRule(new AIRules.GroundTurretRule());
            rset.AddRule(new AIRules.AirTurretRule());
            rset.AddRule(new AIRules.LargeBombRule());
            rset.AddRule(new AIRules.DestroyTurretRule());
            rset.AddRule(new AIRules.UpgradeTruckRule(2));
            rset.AddRule(new AIRules.DonateRule());
            AddNode(rset);
            // The script waits for a winner, then pauses 1.7 s before freezing for the closing
            // speech.
            AddNode(new WaitForWinner());
            AddNode(new WaitTimeNode(1.7f));
            AddFreeze();
            // The first speech plays when PlayerWonCondition holds; otherwise the second one
            // plays.
            AddNode(new IfNode(new PlayerWonCondition(),
                new SpeechNode("crease_10_02a", 100f), new SpeechNode("crease_10_02b", 100f)));
            AddThaw();
        }
    }
}
