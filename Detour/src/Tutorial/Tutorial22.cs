/*
 * Sets up a Hard-AI level that plays a frozen intro speech, releases credits, and then only waits
 * for a winner.
 */
using Microsoft.Xna.Framework;
using PalmEngine;

namespace Detour.Tutorial
{
    public class Tutorial22 : Script
    {
        // Head-On
        public Tutorial22()
        {
            AddNode(new ExcludedActionNode());
            AddNode(new SetFreezeCreditNode(true));
            AddNode(new AIDifficultyNode(Player.AIDifficultyFlags.Hard));
            AddNode(new ShowFocusNode(true));
            AddFreeze();
            AddNode(new SpeechNode("crease_22_01", 100));
            AddThaw();
            // Unlike level 11, this level adds no action restrictions, AI rule set or closing
            // speech.
            AddNode(new SetFreezeCreditNode(false));
            AddNode(new WaitForWinner());
            AddNode(new WaitTimeNode(1.7f));
        }
    }
}
