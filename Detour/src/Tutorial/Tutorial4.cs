/*
 * Builds the fourth tutorial as an ordered list of script nodes. It sets up exclusions, an Easy
 * red AI and the focus marker, plays a frozen opening dialogue, then thaws and limits the player's
 * actions to a fixed set while showing the scanner tower and nails unlocks. Next it activates the
 * AI with road, truck launch and nails rules, waits for a winner plus 1.7 s, and freezes for a
 * closing line chosen by whether the player won.
 */
using Detour.AIRules;
using Detour.GamePlay;
using static Detour.Graphics.DetourModel;
namespace Detour.Tutorial
{

    public class Tutorial4 : Script
    {
        public Tutorial4()
        {
            this.AddNode(new ExcludedActionNode());
            this.AddNode(new SetFreezeCreditNode(true));
            this.AddNode(new AIDifficultyNode(Player.AIDifficultyFlags.Easy));
            this.AddNode(new AIColorNode(1, Player.PlayerColor.Red));
            this.AddNode(new ShowFocusNode(true));
            // The three speech nodes run between this freeze and the thaw below.
            this.AddFreeze();
            this.AddNode(new SpeechNode("crease_04_01", 100));
            this.AddNode(new SpeechRightNode("edison_04_01", 100, Actor.Edison, EmotionType.Angry));
            this.AddNode(new SpeechNode("crease_04_02", 100, EmotionType.Angry));

            this.AddThaw();
            this.AddNode(new SetFreezeCreditNode(false));
            this.AddNode(new MoveRightHeadOffscreenNode());
            // ExcludeAll followed by RemoveExclusion leaves only the ten listed actions open,
            // scanner tower and nails included.
            ExcludedActionNode exNode = new ExcludedActionNode();
            exNode.ExcludeAll();
            exNode.RemoveExclusion(Player.MenuItemId.BuildRoad);
            exNode.RemoveExclusion(Player.MenuItemId.BuildBridge);
            exNode.RemoveExclusion(Player.MenuItemId.BuildTunnel);
            exNode.RemoveExclusion(Player.MenuItemId.Bulldoze);
            exNode.RemoveExclusion(Player.MenuItemId.Scan);
            exNode.RemoveExclusion(Player.MenuItemId.LaunchTruck);
            exNode.RemoveExclusion(Player.MenuItemId.FasterSpeed);
            exNode.RemoveExclusion(Player.MenuItemId.SmallBomb);
            exNode.RemoveExclusion(Player.MenuItemId.Nails);
            exNode.RemoveExclusion(Player.MenuItemId.BuildScannerTower);
            this.AddNode(exNode);
            // Unlock popups for the two newly opened items, each with its own model offset and
            // scale.
            this.AddNode(
                new ItemUnlockedNode(
                    "stip_scannertower", ScannerTowerModel.ModelId, Microsoft.Xna.Framework.Matrix.CreateTranslation(0, -100, 0) * Microsoft.Xna.Framework.Matrix.CreateScale(3.0f)));
            this.AddNode(
                new ItemUnlockedNode("stip_nails", "pc_stip_nails", NailsModel.ModelId, Microsoft.Xna.Framework.Matrix.CreateTranslation(0, -20, 0) * Microsoft.Xna.Framework.Matrix.CreateScale(5.0f)));

            this.AddNode(new SetFreezeCreditNode(false));
            this.AddNode(new AIActiveNode(true));
            // The AI draws on road building, truck launching and the owner-less NailsRule.
            AIRuleSetNode setNode = new AIRuleSetNode(new BuildRoadRule());
            setNode.AddRule(new LaunchTruckRule());
            setNode.AddRule(new NailsRule());
            this.AddNode(setNode);

            this.AddNode(new WaitForWinner());
            this.AddNode(new WaitTimeNode(1.7f));
            this.AddFreeze();
            // PlayerWonCondition picks between the two speech nodes for the closing line, which
            // plays while frozen until the final thaw.
            this.AddNode(
                new IfNode(
                    new PlayerWonCondition(),
                    new SpeechNode("crease_04_03", 100),
                    new SpeechRightNode("edison_04_02", 100, Actor.Edison)));

            this.AddThaw();
        }
    }
}
