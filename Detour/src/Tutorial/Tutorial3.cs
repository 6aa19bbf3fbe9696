/*
 * Builds the node sequence for tutorial level 3 at construction. Game settings, one easy cyan AI
 * and the opening speeches run between freezes and thaws. Most menu actions are then excluded, the
 * small bomb unlock is shown, and the AI is held inactive with a road and truck rule set. Triggers
 * drive short interludes on the player's truck launch and on connecting to a gold mine and a
 * garage. The script ends by waiting for a winner and playing win or loss lines.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Input;
using Detour.ScreenComponents;
using Microsoft.Xna.Framework;
using Detour.AIRules;
using static Detour.Graphics.DetourModel;

namespace Detour.Tutorial
{
    public class Tutorial3 : Script
    {

        public Tutorial3()
            : base()
        {
            AddNode(new GameSettingsNode(0, 3, 0.8f, 50));
            AddNode(new AIDifficultyNode(Player.AIDifficultyFlags.Easy));
            AddNode(new AIColorNode(1, Player.PlayerColor.Cyan));
            AddNode(new ExcludedActionNode());
            AddNode(new SetFreezeCreditNode(true));
            AddNode(new ShowFocusNode(true));
            // Each AddFreeze in this script is paired with an AddThaw around its group of speech
            // nodes.
            AddFreeze();
            AddNode(new SpeechNode("crease_03_01", 100.0f));
            AddThaw();

            AddFreeze();
            AddNode(new SetTargetNode(Gm.CoinsOdoLocation));
            AddNode(new SpeechNode("crease_03_02", 100.0f));
            AddThaw();
            AddNode(new ClearTargetNode());

            // Explain gameplay objective.
            AddFreeze();
            AddNode(new SetFreezeCreditNode(false));
            AddNode(new SpeechNode("crease_03_03", "pc_crease_03_03", 100.0f));
            SetBackup(15.0f, 1);
            AddNode(new SetFreezeCreditNode(false));
            AddNode(new SpeechNode("crease_03_04", 100.0f));
            AddNode(new SpeechNode("Crease_03_0A", 100.0f));
            AddNode(new SpeechRightNode("rush_03_01", 100.0f, Script.Actor.Rush, Script.EmotionType.Nervous));
            AddNode(new PromptNode("announce_objective_03_05"));
            AddThaw();

            // Disable menu options
            ExcludedActionNode excluded = new ExcludedActionNode();
            // Everything is excluded first, and then only eight actions are allowed back: road,
            // bridge, tunnel, bulldoze, scan, launch truck, faster speed and small bomb.
            excluded.ExcludeAll();
            excluded.RemoveExclusion(Player.MenuItemId.BuildRoad);
            excluded.RemoveExclusion(Player.MenuItemId.BuildBridge);
            excluded.RemoveExclusion(Player.MenuItemId.BuildTunnel);
            excluded.RemoveExclusion(Player.MenuItemId.Bulldoze);
            excluded.RemoveExclusion(Player.MenuItemId.Scan);
            excluded.RemoveExclusion(Player.MenuItemId.LaunchTruck);
            excluded.RemoveExclusion(Player.MenuItemId.FasterSpeed);
            excluded.RemoveExclusion(Player.MenuItemId.SmallBomb);
            AddNode(excluded);

            AddNode(new ItemUnlockedNode("stip_smallbomb", DynamiteModel.ModelId,
                Matrix.CreateTranslation(0, -30, 0) * Matrix.CreateScale(4)));
            
            // Disable the AI for now.  Let the player make progress first.
            AddNode(new SetFreezeCreditNode(false));
            // The AI stays inactive until the launch interlude below turns it back on.
            AddNode(new AIActiveNode(false));

            // The AI is given only the road-building and truck-launching rules for this level.
            AIRuleSetNode ruleSet = new AIRuleSetNode(new AIRules.BuildRoadRule());
            ruleSet.AddRule(new AIRules.LaunchTruckRule());
            AddNode(ruleSet);

            // Triggers are switched on before any interlude is registered.
            AddNode(new EnableTriggersNode(true));

            // The first of the trigger-driven mini-interludes.  This lets the player explore the level in peace and quiet.
            List<Node> nodesWhenPlayerLaunches = new List<Node>();
            // The list is handed over before it is filled, and the nodes added afterwards still
            // belong to the trigger because the same list object is shared.
            AddNode(new AddTriggersNode(Script.TriggerId.PlayerLaunchedTruck, nodesWhenPlayerLaunches));
            nodesWhenPlayerLaunches.Add(new PromptNode("announce_objective_01_04"));
            nodesWhenPlayerLaunches.Add(new AIActiveNode(true));
            // Each interlude ends by removing its own trigger, so it plays only the first time.
            nodesWhenPlayerLaunches.Add(new RemoveTriggerNode(Script.TriggerId.PlayerLaunchedTruck));

            // Add 2 more trigger-driven mini-interludes.
            List<Node> nodesWhenConnectMine = new List<Node>();
            AddNode(new AddTriggersNode(Script.TriggerId.PlayerConnectToGoldMine, nodesWhenConnectMine));
            nodesWhenConnectMine.Add(new SpeechNode("crease_03_goldmine", 100.0f));
            nodesWhenConnectMine.Add(new RemoveTriggerNode(Script.TriggerId.PlayerConnectToGoldMine));

            List<Node> nodesWhenConnectGarage = new List<Node>();
            AddNode(new AddTriggersNode(Script.TriggerId.PlayerConnectToGarage, nodesWhenConnectGarage));
            nodesWhenConnectGarage.Add(new SpeechNode("crease_03_garage", 100.0f));
            nodesWhenConnectGarage.Add(new RemoveTriggerNode(Script.TriggerId.PlayerConnectToGarage));

            // Test to see when the player has won or lost.
            AddNode(new WaitForWinner());
            // Once a winner exists, a 1.7 second pause comes before the closing speeches.
            AddNode(new WaitTimeNode(1.7f));

            AddFreeze();
            // Both IfNodes test PlayerWonCondition, so Rush's and Crease's win lines play
            // together, and so do their loss lines.
            AddNode(new IfNode(new PlayerWonCondition(),
                new SpeechRightNode("rush_03_02a", 100.0f, Script.Actor.Rush, Script.EmotionType.Nervous),
                new SpeechRightNode("rush_03_03b", 100.0f, Script.Actor.Rush)));
            AddNode(new IfNode(new PlayerWonCondition(),
                new SpeechNode("crease_03_05a", 100.0f),
                new SpeechNode("crease_03_05b", 100.0f, Script.EmotionType.Nervous)));
            AddThaw();
        }
    }
}
