/*
 * Builds tutorial 26: CreaseHippieNode is turned on at the start, a hard AI is set, and one
 * opening line plays between AddFreeze and AddThaw. After a winner and a 1.7-second wait, the
 * closing line is crease_26_02a if a human won and crease_26_02b otherwise.
 */
using System.Xml.Serialization;
using PalmEngine;
using Microsoft.Xna.Framework;
using Detour.AIRules;
using Microsoft.Xna.Framework.Input;

namespace Detour.Tutorial
{
    [XmlRoot("Tutorial26"), XmlInclude(typeof(Script))]
    public class Tutorial26 : Script
    {
        public Tutorial26()
        {
            AddNode(new ExcludedActionNode());
            AddNode(new SetFreezeCreditNode(true));
            AddNode(new CreaseHippieNode(true));
            AddNode(new AIDifficultyNode(Player.AIDifficultyFlags.Hard));
            AddNode(new ShowFocusNode(true));
            AddFreeze();
            AddNode(new SpeechNode("crease_26_01", 100.0f));
           
            AddThaw();
            AddNode(new SetFreezeCreditNode(false));

            AddNode(new WaitForWinner());
            AddNode(new WaitTimeNode(1.7f));
            AddFreeze();
            AddNode(new IfNode(new PlayerWonCondition(),
                new SpeechNode("crease_26_02a", 100.0f),
                new SpeechNode("crease_26_02b", 100.0f)));
            AddThaw();
            AddNode(new WaitTimeNode(1.0f));
            // One second after the thaw, CreaseHippieNode is turned off as the script's last node.
            AddNode(new CreaseHippieNode(false));

        }
    }
}
