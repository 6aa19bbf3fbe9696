/*
 * Tutorial script with a hard AI. It freezes play for one speech, thaws, then waits for a winner
 * and pauses 1.7 seconds. Credit stays frozen until the speech is over.
 */
using Microsoft.Xna.Framework.Input;
using Detour.ScreenComponents;
using Detour.Screens;

namespace Detour.Tutorial
{
    public class Tutorial20 : Script
    {
        public Tutorial20()
            : base()
        {
            AddNode(new ExcludedActionNode());
            AddNode(new SetFreezeCreditNode(true));

            AddNode(new AIDifficultyNode(Player.AIDifficultyFlags.Hard));
            AddNode(new ShowFocusNode(true));
            AddFreeze();
            AddNode(new SpeechNode("crease_20_01", 100f));
            AddThaw();

            AddNode(new SetFreezeCreditNode(false));
            AddNode(new WaitForWinner());
            AddNode(new WaitTimeNode(1.7f));
        }
    } // end class Tutorial20 : Script
} // end namespace Detour.Tutorial
