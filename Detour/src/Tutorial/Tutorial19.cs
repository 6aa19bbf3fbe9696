/*
 * Builds tutorial 19 as an ordered node list: a hard, purple AI, then a frozen dialogue between
 * Crease and the Captain while credit is held frozen, then normal play until a winner exists, a
 * 1.7 second pause, and a closing exchange chosen by the result.
 */
namespace Detour.Tutorial {
    public class Tutorial19 : Script {

        public Tutorial19()  {
            AddNode(new ExcludedActionNode());
            // Credit freezing covers the intro dialogue and is lifted by the
            // SetFreezeCreditNode(false) after AddThaw.
            AddNode(new SetFreezeCreditNode(true));
            AddNode(new AIDifficultyNode(Player.AIDifficultyFlags.Hard));

            AddNode(new AIColorNode(1, Player.PlayerColor.Purple));
            AddNode(new ShowFocusNode(true));

            AddFreeze();
            AddNode(new SpeechNode("crease_19_01", 100));
            AddNode(new SpeechRightNode("captain_19_01", 100, Actor.Captain));
            AddNode(new SpeechNode("crease_19_02", 100, EmotionType.Nervous));
            AddNode(new SpeechRightNode("captain_19_02", 100, Actor.Captain));
            AddNode(new SpeechNode("crease_19_03", 100));
            AddNode(new SpeechRightNode("captain_19_03", 100, Actor.Captain, EmotionType.Nervous));
            AddNode(new PutRightOffScreen());

            AddThaw();
            AddNode(new SetFreezeCreditNode(false));
            AddNode(new WaitForWinner());
            AddNode(new WaitTimeNode(1.7f));

            AddFreeze();
            // Both IfNodes test PlayerWonCondition separately. On a win, Crease speaks and the
            // Captain answers angrily; on a loss, the Captain speaks and a nervous Crease answers.
            AddNode(new IfNode(new PlayerWonCondition(),
                                new SpeechNode("crease_19_04a", 100),
                                new SpeechRightNode("captain_19_04b", 100, Actor.Captain)
                                ));
            AddNode(new IfNode(new PlayerWonCondition(),
                                new SpeechRightNode("captain_19_04a", 100, Actor.Captain, EmotionType.Angry),
                                new SpeechNode("crease_19_04b", 100, EmotionType.Nervous)
                                ));
            AddNode(new PutRightOffScreen());
            AddThaw();
        }
    }
}
