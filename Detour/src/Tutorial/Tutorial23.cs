/*
 * Builds tutorial 23: a hard AI with no custom rule set or extra exclusions, and one nervous intro
 * line while frozen. Play then runs until a winner, followed by a 1.7 second pause and a closing
 * line chosen by PlayerWonCondition.
 */
using Detour;

namespace Detour.Tutorial
{
    public class Tutorial23 : Script
    {
        public Tutorial23()
            : base()
        {
            AddNode(new ExcludedActionNode());
            AddNode(new SetFreezeCreditNode(true));

            AddNode(new AIDifficultyNode(Player.AIDifficultyFlags.Hard));
            AddNode(new ShowFocusNode(true));
            AddFreeze();
            AddNode(new SpeechNode("crease_23_01", 100, EmotionType.Nervous));
            AddThaw();
            AddNode(new SetFreezeCreditNode(false));
            AddNode(new WaitForWinner());
            AddNode(new WaitTimeNode(1.7f));

            AddFreeze();
            AddNode(new IfNode(new PlayerWonCondition(), new SpeechNode("crease_23_02a", 100), new SpeechNode("crease_23_02b", 100, EmotionType.Nervous)));
            AddThaw();
        }
    }
}
