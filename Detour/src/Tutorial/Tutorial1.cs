/*
 * Builds the first tutorial as an ordered list of script nodes added in the constructor. It locks
 * the game down, asks the player to build road, then asks them to launch a truck, and waits for a
 * winner. The launch stage listens for the PlayerLaunchedTruck trigger, which
 * LaunchTruck.ReceiveImpl fires when a human launches a truck during a tutorial.
 */
using System;
using System.Collections.Generic;

namespace Detour.Tutorial
{
    public class Tutorial1 : Script
    {
        public Tutorial1()
        {
            // This will have two main stages: Convert building into road. Wait for Truck. Ask them to launch truck.
            AddNode(new SetGoArrowNode(false));
            AddNode(new ControllerDisableNode(false, false));
            // Every action starts excluded; later stages open actions again with EnableOnlyAction
            // and IncludedActionNode.
            AddNode(new ExcludedActionNode().ExcludeAll());
            AddNode(new GameSettingsNode(0/*ai2d*/, 1/*speed*/, 0.8f/*ailevel*/, 50/*burn rate*/));
            AddNode(new AIDifficultyNode(Player.AIDifficultyFlags.Easy));
            AddFreeze();
            // AI rules are switched off here, and AIActiveNode(true) near the end switches them
            // back on.
            AddNode(new AIActiveNode(false));
            AddNode(new SetFreezeCreditNode(true));
            AddNode(new ShowFocusNode(true));
            AddNode(new ControllerDisableNode(true, false));
            AddNode(new SpeechNode("crease_01_01", "pc_crease_01_01", 100));
            AddNode(new PromptNode("announce_objective_01_01", "pc_announce_objective_01_01"));
            // Show the hot spot
            AddThaw();
            // wait for the viewpoint to move to the hotspot
            AddNode(new WaitForViewMovesNode());


            // ok, now failure condition
            SetBackup(15, 4);
            // stop all work now, and give us some time to think
            AddFreeze();
            AddNode(new SetViewLockNode(true));
            AddNode(new ChangePlayerFocusNode(5, 0, 1500f, false));
            AddNode(new SpeechNode("crease_01_02", "pc_crease_01_02", 100));
            AddNode(new SpeechNode("crease_01_03", 100));
            AddNode(new SetTargetNode(500));
            AddNode(new SpeechNode("crease_01_04", 100));
            AddNode(new ClearTargetNode());
            AddNode(new SetFreezeCreditNode(false));
            AddNode(new SpeechNode("crease_01_06", "pc_crease_01_06", 100));
            AddNode(new PromptNode("announce_objective_01_02", "pc_announce_objective_01_02"));
            AddNode(new SetGoArrowNode(true));
            AddThaw();
            // In this stage BuildRoad is the only enabled action, and it is flashed in the menu.
            EnableOnlyAction(Player.MenuItemId.BuildRoad);
            AddNode(new FlashMenuItemNode(false, Player.MenuItemId.BuildRoad, false));
            AddNode(new HighlightTilesNode(5, 1));
            AddNode(new SetViewLockNode(false));

            // wait for a success or a failure!
            AddThaw(); // slide the camera up the column and wait for roadbuild
            // This HighlightTilesNode has its point list emptied after construction, so it carries
            // no tiles.
            HighlightTilesNode htn = new HighlightTilesNode(0, 0); // sorry for this litte hack here
            htn.MyPts.Clear();
            AddNode(htn);
            WaitForRowBuild(Player.MenuItemId.BuildRoad, 9, true);

            SetBackup(15, 11);
            AddFreeze();
            AddNode(new SetViewLockNode(true));
            AddNode(new SpeechNode("crease_01_07", 100));
            AddNode(new SpeechNode("crease_01_08", "pc_crease_01_08", 100));
            AddNode(new PromptNode("announce_objective_01_03", "pc_announce_objective_01_03"));
            AddNode(new ControllerDisableNode(true, true));
            // LaunchTruck becomes the only enabled action, and then BuildRoad and FasterSpeed are
            // let back in.
            EnableOnlyAction(Player.MenuItemId.LaunchTruck);
            AddNode(new IncludedActionNode(Player.MenuItemId.BuildRoad));
            AddNode(new IncludedActionNode(Player.MenuItemId.FasterSpeed));            
            AddNode(new FlashMenuItemNode(false, Player.MenuItemId.LaunchTruck, false));
            AddNode(new EnableTriggersNode(true));
            // The node list is filled after it is handed to AddTriggersNode; its nodes are a
            // prompt followed by a RemoveTriggerNode for PlayerLaunchedTruck.
            List<Node> onPlayerLaunchTruck = new List<Node>();
            AddNode(new AddTriggersNode(TriggerId.PlayerLaunchedTruck, onPlayerLaunchTruck));
            onPlayerLaunchTruck.Add(new PromptNode("announce_objective_01_04"));           
            onPlayerLaunchTruck.Add(new RemoveTriggerNode(TriggerId.PlayerLaunchedTruck));
            AddNode(new SetViewLockNode(false));
            AddThaw();

            // Once a winner is decided, the game is frozen for the closing line and then thawed.
            AddNode(new WaitForWinner());
            AddNode(new FreezeNode());
            AddNode(new SpeechNode("crease_01_09", 100));
            AddNode(new ThawNode());

            AddNode(new AIActiveNode(true));
            // A plain ExcludedActionNode, built without ExcludeAll, ends the script, in contrast
            // to the ExcludeAll node at the start.
            AddNode(new ExcludedActionNode());
        }
    }
}
