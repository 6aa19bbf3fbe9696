/*
 * Builds tutorial 2 as an ordered node list. During a frozen intro, the easy AI is inactive and
 * its credit is adjusted. Every action is excluded, then road building and a few other actions are
 * turned back on, new items are announced, and the AI gets road-building and truck-launching
 * rules. After the thaw, the script waits for player one to own a row of ten tiles and registers a
 * trigger that activates the AI when the player launches a truck. It then plays until a winner
 * exists and closes with a win or loss line. The private Setup methods each register a trigger
 * whose nodes speak one line and then remove that trigger.
 */
using static Detour.Graphics.DetourModel;
using Detour.AIRules;
namespace Detour.Tutorial {
    using Microsoft.Xna.Framework;
    using System.Collections.Generic;

    /// <summary>
    /// Tutorial 2
    /// </summary>
    public class Tutorial2 : Script {

        public Tutorial2()  {
            AddNode(new GameSettingsNode(0, 1, .8f, 50));

            AddNode(new AIDifficultyNode(Player.AIDifficultyFlags.Easy));
            AddNode(new AIActiveNode(false));
            AddNode(new ExcludedActionNode().ExcludeAll());
            AddNode(new SetFreezeCreditNode(true));
            AddNode(new AIAdjustCreditNode(1000));
            AddNode(new AdjustCreditNode(20));          
            AddNode(new ShowFocusNode(true));
            this.AddFreeze();
            AddNode(new SpeechNode("crease_02_01", 100));
            AddNode(new SpeechNode("Crease_02_0B", 100));           
            AddNode(new SpeechNode("Crease_02_0A", "pc_crease_02_0a", 100));
            AddNode(new PromptNode("announce_objective_02_01"));
	        // Everything was excluded by ExcludeAll above; road building is enabled first, and the
	        // IncludedActionNodes below add truck launch, faster speed, scan, bridge and tunnel.
	        EnableOnlyAction(Player.MenuItemId.BuildRoad);
            AddNode(new IncludedActionNode(Player.MenuItemId.LaunchTruck));
            AddNode(new IncludedActionNode(Player.MenuItemId.FasterSpeed));
            AddNode(new IncludedActionNode(Player.MenuItemId.Scan));

            AddNode(new IncludedActionNode(Player.MenuItemId.BuildBridge));
            AddNode(new IncludedActionNode(Player.MenuItemId.BuildTunnel));
            // XNA composes row-vector matrices left to right, so the translation is scaled too:
            // the bridge model ends up 1.7 tile spacings to the left, at 1.7 times its size.
            AddNode(new ItemUnlockedNode("stip_bridge", BridgeModel.ModelId, Matrix.CreateTranslation(-Scenario.TileSpacing, 0, 0) * Matrix.CreateScale(1.7f)));
            AddNode(new ItemUnlockedNode("stip_tunnel", TunnelModel.ModelId, Matrix.CreateScale(1.9f)));
            AddNode(new ItemUnlockedNode("stip_scan", "GUI\\scan_icon"));

            var aiRuleSet = new AIRuleSetNode(new BuildRoadRule());
            aiRuleSet.AddRule(new LaunchTruckRule());
            AddNode(aiRuleSet);            
            AddThaw();
            AddNode(new SetFreezeCreditNode(false));
            var h1 = new HighlightTilesNode(0,0);
            h1.MyPts.Clear();
            AddNode(h1);
            // The node starts at (0,0) and the loop adds (1,0) through (9,0), so its point list is
            // the ten tiles x = 0 to 9 on row 0.
            var wait = new WaitForTileOwnershipNode(0, 0, Player.PlayerPositionType.One);
            for (var i = 1; i < 10; i++) {
                wait.AddPoint(i, 0);
            }
            AddNode(wait);
            AddNode(new EnableTriggersNode(true));
            List<Node> nodes;
            nodes = new List<Node>();
            // nodes is filled after being passed in; List<Node> is a reference type, so the
            // trigger node holds the same object that these Add calls change.
            AddNode(new AddTriggersNode(TriggerId.PlayerLaunchedTruck, nodes));
            nodes.Add(new PromptNode("announce_objective_01_04"));
            nodes.Add(new AIActiveNode(true));
            // The trigger removes itself as its last step, so the prompt and AI activation run on
            // the first player truck launch.
            nodes.Add(new RemoveTriggerNode(TriggerId.PlayerLaunchedTruck));
            AddNode(new SpeechNode("crease_02_02", 100));

            AddNode(new PromptNode("announce_objective_02_01"));
            SetBackup(15, 1);
            
            AddNode(new WaitForWinner());
            // Sets the AI active again once a winner exists, whether or not the launch trigger
            // already did so.
            AddNode(new AIActiveNode(true));
            AddNode(new WaitTimeNode(1.7f));
            AddFreeze();
            AddNode(new IfNode(new PlayerWonCondition(),
                new SpeechNode("crease_02_03a", 100),
                new SpeechNode("crease_02_03b", 100)
                ));
            AddThaw();
        }

        /// <summary>
        /// Same pattern as the trigger in the constructor: on an AI truck launch, the node list
        /// plays crease_02_11 and then removes that trigger, so the line is spoken once.
        /// </summary>
        void SetupTruckLaunchTrigger() {
            List<Node> nodes;
            nodes = new List<Node>();
            AddNode(new AddTriggersNode(TriggerId.AILaunchedATruck, nodes));
            nodes.Add(new SpeechNode("crease_02_11", 100));
            nodes.Add(new RemoveTriggerNode(TriggerId.AILaunchedATruck));
        }

        void SetupProtestorsTrigger() {
            List<Node> nodes;
            nodes = new List<Node>();
            AddNode(new AddTriggersNode(TriggerId.PlayerDonatesToCharity, nodes));
            nodes.Add(new SpeechNode("crease_02_06", 100));
            nodes.Add(new RemoveTriggerNode(TriggerId.PlayerDonatesToCharity));
        }

        void SetupStoppedByNailsTrigger() {
            List<Node> nodes;
            nodes = new List<Node>();
            AddNode(new AddTriggersNode(TriggerId.AITruckStoppedByNails, nodes));
            nodes.Add(new SpeechNode("crease_02_10", 100));
            nodes.Add(new RemoveTriggerNode(TriggerId.AITruckStoppedByNails));
        }

        void SetupPlayerConnectToGarageTrigger() {
            List<Node> nodes;
            nodes = new List<Node>();
            AddNode(new AddTriggersNode(TriggerId.PlayerConnectToGarage, nodes));
            nodes.Add(new SpeechNode("crease_02_07", 100));
            nodes.Add(new RemoveTriggerNode(TriggerId.PlayerConnectToGarage));
        }

        void SetupStoppedByPolice() {
            List<Node> nodes;
            nodes = new List<Node>();
            AddNode(new AddTriggersNode(TriggerId.AITruckStoppedByPolice, nodes));
            nodes.Add(new SpeechNode("crease_02_12", 100));
            nodes.Add(new RemoveTriggerNode(TriggerId.AITruckStoppedByPolice));
        }

        void SetupStoppedByBomb() {
            List<Node> nodes;
            nodes = new List<Node>();
            AddNode(new AddTriggersNode(TriggerId.AITruckBlownUp, nodes));
            nodes.Add(new SpeechNode("crease_02_13", 100));
            nodes.Add(new RemoveTriggerNode(TriggerId.AITruckBlownUp));
        }

        void SetupPlayerTruckLaunched() {
            List<Node> nodes;
            nodes = new List<Node>();
            AddNode(new AddTriggersNode(TriggerId.PlayerLaunchedTruck, nodes));
            nodes.Add(new SpeechNode("crease_02_14", 100));
            nodes.Add(new RemoveTriggerNode(TriggerId.PlayerLaunchedTruck));
        }

        void SetupPlayerPlacedDonutShop() {
            List<Node> nodes;
            nodes = new List<Node>();
            AddNode(new AddTriggersNode(TriggerId.PlayerPlacesDonutShop, nodes));
            nodes.Add(new SpeechNode("crease_02_15", 100));
            nodes.Add(new RemoveTriggerNode(TriggerId.PlayerPlacesDonutShop));
        }

    }
}
