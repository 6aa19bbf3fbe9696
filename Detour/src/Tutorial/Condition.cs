namespace Detour.Tutorial {
    /// <summary>
    /// The simplest Condition; fire when the predicate is satisfied
    /// </summary>
    public abstract class Condition : DetourBase
    {
        /// <summary>
        /// Conditions are only tested for truth, as the IfNode calls in the tutorial scripts use
        /// them.
        /// </summary>
        public abstract bool Predicate();
    }
}
