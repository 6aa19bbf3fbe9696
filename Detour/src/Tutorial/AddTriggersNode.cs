/*
 * A script node that collects trigger scripts keyed by trigger id and installs them into the
 * running script's trigger table when entered. The constructors and the chainable Add fill a
 * private dictionary. OnEnter copies each entry across and replaces any entry already there with
 * the same id, so the most recently entered node's triggers win.
 */
using System.Collections.Generic;
using Detour;

namespace Detour.Tutorial
{
    /// <summary>
    /// Add triggers during a node
    /// </summary>
    public class AddTriggersNode : Node
    {
        private Dictionary<Script.TriggerId, List<Node>> Trigs = new Dictionary<Script.TriggerId, List<Node>>();

        public AddTriggersNode(Script.TriggerId id, List<Node> script)
            : base()
        {
            Add(id, script);
        }

        public AddTriggersNode(Script.TriggerId id, List<Node> script, Script.TriggerId id2, List<Node> script2)
            : base()
        {
            Add(id, script);
            Add(id2, script2);
        }

        public AddTriggersNode(Script.TriggerId id, List<Node> script, Script.TriggerId id2, List<Node> script2, Script.TriggerId id3, List<Node> script3)
            : base()
        {
            Add(id, script);
            Add(id2, script2);
            Add(id3, script3);
        }

        public AddTriggersNode Add(Script.TriggerId id, List<Node> script)
        {
            // Removing first makes Add overwrite rather than throw, because Dictionary.Add rejects
            // a duplicate key, so adding one id twice keeps the last list.
            if (Trigs.ContainsKey(id))
            {
                Trigs.Remove(id);
            }
            Trigs.Add(id, script);
            return this;
        }

        public override void Update()
        {
            base.Update();
        }

        public override bool Predicate()
        {
            return true;
        }

        public override void OnEnter()
        {
            foreach (Script.TriggerId id in Trigs.Keys)
            {
                // The same replace-then-add step runs on the script's table, which receives the
                // node's own list references, not copies.
                if (Sc.TheScript.Triggers.ContainsKey(id))
                {
                    Sc.TheScript.Triggers.Remove(id);
                }
                Sc.TheScript.Triggers.Add(id, Trigs[id]);
            }
        }

        public override void OnExit()
        {
        }

        public override void Reset()
        {
            base.Reset();
        }

    }
}
