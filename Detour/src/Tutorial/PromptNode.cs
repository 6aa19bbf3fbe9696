/*
 * A tutorial node that resolves a localized prompt once, at construction, and on entry stores it
 * in Script.TutorialPrompt; Predicate is always true.
 */
using Detour.Properties;

namespace Detour.Tutorial {
    public class PromptNode : Node
    {
        private string ThePrompt;

        public PromptNode(string resourceTag) {
            ThePrompt = Resources.ResourceManager.GetString(resourceTag, Resources.Culture);
            if (ThePrompt == null) {
                ThePrompt = "Missing resource " + resourceTag;
            }
        }

        /// <summary>
        /// Detour.UseKeyboard is read only here, so the chosen variant is fixed when the node is
        /// built. The fallback text names resourceTag even when resourceTagIfKeyboard was the tag
        /// looked up.
        /// </summary>
        public PromptNode(string resourceTag, string resourceTagIfKeyboard) {
            if (Detour.UseKeyboard) {
                ThePrompt = Resources.ResourceManager.GetString(resourceTagIfKeyboard, Resources.Culture);
            } else {
                ThePrompt = Resources.ResourceManager.GetString(resourceTag, Resources.Culture);
            }
            if (ThePrompt == null) {
                ThePrompt = "Missing resource " + resourceTag;
            }
        }

        public override bool Predicate() {
            return true;
        }

        public override void OnEnter() {
            Script.TutorialPrompt = ThePrompt;
        }

        public override void OnExit() {
        }

        public override void Reset() {
            base.Reset();
        }
    }
}
