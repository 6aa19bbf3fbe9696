/*
 * Builds a tutorial script from nodes run in the order added: it clears exclusions, sets medium
 * AI, plays two speech lines between AddFreeze and AddThaw, then waits for a winner and 1.7
 * seconds.
 */
namespace Detour.Tutorial
{
    public class Tutorial18 : Script
    {
        public Tutorial18()
        {
            AddNode(new ExcludedActionNode());
            AddNode(new SetFreezeCreditNode(true));
            // This constructor changes players' move intervals as soon as the script is built.
            AddNode(new AIDifficultyNode(Player.AIDifficultyFlags.Medium));
            AddNode(new ShowFocusNode(true));
            AddFreeze();
            AddNode(new SpeechNode("crease_18_01", 100));
            AddNode(new SpeechNode("crease_18_02", 100, EmotionType.Angry));
            AddThaw();
            AddNode(new SetFreezeCreditNode(false));
            AddNode(new WaitForWinner());
            AddNode(new WaitTimeNode(1.7f));
        }
    }

}
