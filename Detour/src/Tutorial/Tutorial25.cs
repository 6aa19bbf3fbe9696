/*
 * Tutorial 25 script: against a hard AI, three intro speech lines play between a freeze and a
 * thaw, with credits frozen. Credits are then unfrozen, and the script waits for a winner plus 1.7
 * seconds. It adds no action limits of its own.
 */
using Detour.AIRules;
using Microsoft.Xna.Framework;

namespace Detour.Tutorial
{
    public class Tutorial25 : Script
    {
        public Tutorial25()
        {
            AddNode(new ExcludedActionNode());

            AddNode(new SetFreezeCreditNode(true));
            AddNode(new AIDifficultyNode(Player.AIDifficultyFlags.Hard));
            AddNode(new ShowFocusNode(true));
            AddFreeze();
            AddNode(new SpeechNode("crease_25_01", 100, EmotionType.Default));
            AddNode(new SpeechNode("crease_25_02", 100));
            AddNode(new SpeechNode("crease_25_03", 100, EmotionType.Default));
            AddThaw();

            // Credits unfreeze only after the intro speeches have been thawed.
            AddNode(new SetFreezeCreditNode(false));
            AddNode(new WaitForWinner());
            AddNode(new WaitTimeNode(1.7f));
        }
    }
}
