/*
 * Builds the fifth tutorial as an ordered list of script nodes. It first sets up the match: freeze
 * credit on, an easy purple AI and a visible focus. Frozen dialogue follows, then the player's
 * menu is limited to a fixed set of items and the EMP bomb unlock is shown. After that the freeze
 * credit is released and the AI is activated with its rule set. The script then waits for a
 * winner, pauses briefly, and plays a frozen closing line chosen by the outcome.
 */
namespace Detour.Tutorial
{
    using Microsoft.Xna.Framework;

    public class Tutorial5 : Script
    {
        public Tutorial5()
        {
            base.AddNode(new ExcludedActionNode());
            base.AddNode(new SetFreezeCreditNode(true));
            base.AddNode(new AIDifficultyNode(Player.AIDifficultyFlags.Easy));
            base.AddNode(new AIColorNode(1, Player.PlayerColor.Purple));
            base.AddNode(new ShowFocusNode(true));

            // AddFreeze and AddThaw bracket the dialogue nodes between them; the same pairing is
            // used for the closing line.
            base.AddFreeze();
            base.AddNode(new SpeechNode("crease_05_01", 100f));
            base.AddNode(new SpeechRightNode("captain_05_01", 100f, Script.Actor.Captain, Script.EmotionType.Angry));
            base.AddNode(new SpeechNode("crease_05_02", 100f, Script.EmotionType.Nervous));
            base.AddNode(new SpeechRightNode("captain_05_02", 100f, Script.Actor.Captain, Script.EmotionType.Angry));
            base.AddNode(new SpeechNode("crease_05_03", 100f, Script.EmotionType.Nervous));
            base.AddNode(new SpeechRightNode("captain_05_03", 100f, Script.Actor.Captain, Script.EmotionType.Angry));
            base.AddNode(new SpeechNode("crease_05_04", 100f, Script.EmotionType.Nervous));
            base.AddThaw();
            ExcludedActionNode n5 = new ExcludedActionNode();
            // Excludes everything, then allows back only the items removed from the exclusion
            // below, so the player can use just these eleven actions.
            n5.ExcludeAll();
            n5.RemoveExclusion(Player.MenuItemId.BuildRoad);
            n5.RemoveExclusion(Player.MenuItemId.BuildBridge);
            n5.RemoveExclusion(Player.MenuItemId.BuildTunnel);
            n5.RemoveExclusion(Player.MenuItemId.Bulldoze);
            n5.RemoveExclusion(Player.MenuItemId.Scan);
            n5.RemoveExclusion(Player.MenuItemId.LaunchTruck);
            n5.RemoveExclusion(Player.MenuItemId.FasterSpeed);
            n5.RemoveExclusion(Player.MenuItemId.SmallBomb);
            n5.RemoveExclusion(Player.MenuItemId.Nails);
            n5.RemoveExclusion(Player.MenuItemId.BuildScannerTower);
            n5.RemoveExclusion(Player.MenuItemId.EmpBomb);
            base.AddNode(n5);
            // Shows the EMP bomb unlock using its model at a scale of 1.9.
            base.AddNode(new ItemUnlockedNode("stip_empbomb", global::Detour.Graphics.DetourModel.EmpBombModel.ModelId, Matrix.CreateScale(1.9f)));
            base.AddNode(new SetFreezeCreditNode(false));
            base.AddNode(new AIActiveNode(true));
            // The AI's rule set starts with BuildRoadRule and then adds truck launching, nails and
            // scanner tower rules in that order.
            AIRuleSetNode n6 = new AIRuleSetNode(new global::Detour.AIRules.BuildRoadRule());
            n6.AddRule(new global::Detour.AIRules.LaunchTruckRule());
            n6.AddRule(new global::Detour.AIRules.NailsRule());
            n6.AddRule(new global::Detour.AIRules.ScannerTowerRule());
            base.AddNode(n6);
            base.AddNode(new WaitForWinner());
            // Waits 1.7 seconds after a winner is decided, before the closing dialogue freeze.
            base.AddNode(new WaitTimeNode(1.7f));
            base.AddFreeze();
            // PlayerWonCondition decides which of the two captain lines is played.
            base.AddNode(new IfNode(new PlayerWonCondition(), new SpeechRightNode("captain_05_04a", 100f, Script.Actor.Captain), new SpeechRightNode("captain_05_04b", 100f, Script.Actor.Captain)));
            base.AddThaw();
        }
    }
}
