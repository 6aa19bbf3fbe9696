/*
 * Builds tutorial script 24 with the same frame as Tutorial13 but Hard AI and no action list or AI
 * rule set nodes. After one opening speech it unfreezes credits, waits for a winner and 1.7
 * seconds, then plays a win or angry loss line and a win-only extra line inside a freeze.
 */
using AIRules = Detour.AIRules;
using Node = Detour.Tutorial.Node;
using Microsoft.Xna.Framework;


namespace Detour.Tutorial
{
    public class Tutorial24 : Script
    {
        public Tutorial24()
            : base()
        {
            AddNode(new ExcludedActionNode());
            AddNode(new SetFreezeCreditNode(true));
            AddNode(new AIDifficultyNode(Player.AIDifficultyFlags.Hard));
            AddNode(new ShowFocusNode(true));

            AddFreeze();
            AddNode(new SpeechNode("crease_24_01", 100.0f));
            AddThaw();
            AddNode(new SetFreezeCreditNode(false));
            AddNode(new WaitForWinner());
            AddNode(new WaitTimeNode(1.7f));
            AddFreeze();
            // make choice
            AddNode(new IfNode(new PlayerWonCondition(), new SpeechNode("crease_24_02a", 100.0f), new SpeechNode("crease_24_02b", 100.0f, EmotionType.Angry)));
            // Second check on the same outcome: an extra line on a win, nothing on a loss.
            AddNode(new IfNode(new PlayerWonCondition(),
                    new SpeechNode("crease_24_02aa", 100.0f),
                    new NoOpNode()));
            AddThaw();
        }
    }
}
