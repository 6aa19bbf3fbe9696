/*
 * Holds a list of AI rules. When the node is entered, it clears ai.Rules and installs these rules,
 * setting each rule's Owner to ai.
 */
using PalmEngine;
using System;
using System.Collections.Generic;
using Detour.AIRules;
using Detour.Tutorial;

namespace Detour.Tutorial
{
    public class AIRuleSetNode : Node
    {
        /// <summary>
        /// The rules are kept across entries; because ai.Rules is cleared first, entering again
        /// installs the same instances without duplicates.
        /// </summary>
        List<AIRule> RuleSet = new List<AIRule>();

        public AIRuleSetNode(AIRule rule)
        {
            RuleSet.Add(rule);
        }

        public void AddRule(AIRule rule)
        {
            RuleSet.Add(rule);
        }

        public static void ClearFreeze()
        {
        }

        public override bool Predicate()
        {
            return true;
        }

        public override void OnEnter()
        {
            ai.Rules.Clear();
            
            // Install RuleSet
            foreach (var rule in RuleSet)
            {
                rule.Owner = ai;
                ai.Rules.Add(rule);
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
