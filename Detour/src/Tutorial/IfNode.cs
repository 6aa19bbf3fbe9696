/*
 * Tutorial node that picks one of two child nodes by evaluating a Condition once, in OnEnter, and
 * caching the answer; Predicate, OnExit and Update then forward to the chosen child. Reset resets
 * both children and marks the cache invalid, so the condition is evaluated afresh on the next
 * OnEnter.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Detour.Tutorial
{
    public class IfNode : Node
    {
        public Condition Condition;
        public Node IfTrue;
        public Node IfFalse;
        /// <summary>
        /// Holds its last value after Reset; only cachedConditionResultIsValid is cleared.
        /// </summary>
        public bool cachedConditionResult = false;
        public bool cachedConditionResultIsValid = false;
        
        public IfNode(Condition condition, Node ifTrue, Node ifFalse)
            : base()
        {
            Condition = condition;
            IfTrue = ifTrue;
            IfFalse = ifFalse;
        }

        public override bool Predicate()
          {
            // Throws if called before OnEnter has filled the cache, for example right after
            // construction or after Reset.
            if (!cachedConditionResultIsValid)
            {
                throw (new Exception("Node Predicate called before condition checked in OnEnter."));
            }

            if (cachedConditionResult)
            {
                return (IfTrue.Predicate());
            }
            else
            {
                return (IfFalse.Predicate());
            }
        }

        public override void OnEnter()
        {
            // Entering again without a Reset keeps the earlier result, so the same child runs even
            // if the condition would now give another answer.
            if (!cachedConditionResultIsValid)
            {
                cachedConditionResult = Condition.Predicate();
                cachedConditionResultIsValid = true;
            }

            if (cachedConditionResult)
            {
                IfTrue.OnEnter();
            }
            else
            {
                IfFalse.OnEnter();
            }

        }

        /// <summary>
        /// OnExit and Update do not check validity; they follow whatever cachedConditionResult
        /// holds, which is false before the first OnEnter.
        /// </summary>
        public override void OnExit()
        {
            if (cachedConditionResult)
            {
                IfTrue.OnExit();
            }
            else
            {
                IfFalse.OnExit();
            }
        }

        public override void Update()
        {
            base.Update();

            if (cachedConditionResult)
            {
                IfTrue.Update();
            }
            else
            {
                IfFalse.Update();
            }
        }

        public override void Reset()
        {
            base.Reset();

            // Both children are reset, not only the one that ran.
            IfTrue.Reset();
            IfFalse.Reset();

            cachedConditionResultIsValid = false;
        }
    }
}
