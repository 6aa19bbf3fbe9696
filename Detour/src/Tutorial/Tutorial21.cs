/*
 * Builds a shorter tutorial script. It sets up hard AI and focus display, plays two frozen
 * speeches and unfreezes credit. It then waits for a winner and pauses 1.7 s. Finally, while
 * frozen, it gives a win or loss speech and an extra angry line that plays only on a win.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;

namespace Detour.Tutorial
{
    /// <summary>
    /// Crease tutorial 2-1
    /// Longest game explaining game play
    /// </summary>
    public class Tutorial21 : Script
    {
        public Tutorial21()
        {
            AddNode(new ExcludedActionNode());
            AddNode(new SetFreezeCreditNode(true));
            AddNode(new AIDifficultyNode(Player.AIDifficultyFlags.Hard));
            AddNode(new ShowFocusNode(true));
            AddFreeze();
            AddNode(new SpeechNode("crease_21_01", 100f));
            // The second opening line uses the Nervous emotion.
            AddNode(new SpeechNode("crease_21_02", 100f, Script.EmotionType.Nervous));
            AddThaw();
            AddNode(new SetFreezeCreditNode(false));
            AddNode(new WaitForWinner());
            AddNode(new WaitTimeNode(1.7f));
            AddFreeze();
            AddNode(new IfNode(
                        new PlayerWonCondition(),
                        new SpeechNode("crease_21_03a", 100f),
                        new SpeechNode("crease_21_03b", 100f, Script.EmotionType.Nervous)));
            // PlayerWonCondition is checked a second time here. On a loss, the NoOpNode fills the
            // else branch, so nothing extra plays.
            AddNode(new IfNode(
                        new PlayerWonCondition(),
                        new SpeechNode("crease_21_03aa", 100f, Script.EmotionType.Angry),
                        new NoOpNode()));
            AddThaw();
        }
    }
}
