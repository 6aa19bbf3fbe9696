namespace Detour.Tutorial
{
    /// <summary>
    /// Challenge 27, the last: hippie Crease, hard AI, no action limits and no rule set (like
    /// Tutorial26); a win earns a second closing line.
    /// </summary>
    public class Tutorial27 : Script
    {
        public Tutorial27()
        {
            AddNode(new ExcludedActionNode());
            AddNode(new SetFreezeCreditNode(true));
            AddNode(new CreaseHippieNode(true));
            AddNode(new AIDifficultyNode(Player.AIDifficultyFlags.Hard));
            AddNode(new ShowFocusNode(true));
            AddFreeze();
            AddNode(new SpeechNode("crease_27_01", 100.0f));
            AddThaw();

            AddNode(new SetFreezeCreditNode(false));
            AddNode(new WaitForWinner());
            AddNode(new WaitTimeNode(1.7f));
            AddFreeze();
            AddNode(new IfNode(new PlayerWonCondition(),
                new SpeechNode("crease_27_02a", 100.0f),
                new SpeechNode("crease_27_02b", 100.0f, EmotionType.Nervous)));
            AddNode(new IfNode(new PlayerWonCondition(),
                new SpeechNode("crease_27_02aa", 100.0f),
                new NoOpNode()));
            AddThaw();
            AddNode(new WaitTimeNode(1.0f));
            AddNode(new CreaseHippieNode(false));
        }
    }
}
