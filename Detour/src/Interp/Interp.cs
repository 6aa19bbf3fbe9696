/*
 * Tweens a float from StartV to EndV over Duration seconds and hands out instances from a shared
 * pool to cut allocations. Callers take an instance from GetInstance, call Update each frame to
 * count TimeLeft down, read V for the eased value, and give the instance back with Dispose. The
 * pool is a static array used as a stack, so every instance shares it. When a tween is a rotation,
 * both ends are wrapped into [-π, π] and EndV may be moved by a full turn so the value takes the
 * shorter way round.
 */
namespace Detour.Interp {
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using Microsoft.Xna.Framework;

    public class Interp : DetourBase {
        #region Fields
        /// <summary>
        /// Selects the curve V uses. LOGN and LOG10 have no branch of their own in V and use the
        /// linear formula.
        /// </summary>
        public enum InterpStyle { LINEAR, SQUARED, ROOT, LOGN, LOG10 }
        public InterpStyle TheStyle = InterpStyle.LINEAR;

        /// <summary>
        /// Setting this to true normalizes the current StartV and EndV at once, which can shift
        /// EndV by 2π. Setting it to false leaves both values as they are.
        /// </summary>
        public bool IsRotation {
            get { return _isRotation; }
            set {
                _isRotation = value;
                if (value) {
                    this.NormalizeForRotation();
                }
            }
        }

        public float StartV;
        public float EndV;
        public float Duration;
        /// <summary>
        /// Counts down from Duration toward 0 in Update, so the elapsed time is Duration minus
        /// TimeLeft.
        /// </summary>
        public float TimeLeft;
        private bool _isRotation = false;
        #endregion

        #region Cache
        public void Dispose() {
            Interp.Dispose(this);
        }
        public static Interp SafeNew(Interp i) {
            if (i == null) {
                return null;
            }
            return GetInstance(i);
        }

        /// <summary>
        /// Stack of released instances shared by all callers. InterpCacheTop is the index of the
        /// top filled slot and is -1 when the stack is empty, so at most 400 instances are held.
        /// </summary>
        private static Interp[] InterpCache = new Interp[400];
        private static int InterpCacheTop = -1;

        // Cache objects to reduce memory thrash, this is done a lot.
        public static Interp GetInstance() {
            // Pops the top instance, clears its slot and resets it to defaults so no state from
            // its last use carries over. A new instance is built only when the stack is empty.
            Interp T = null;
            if (InterpCacheTop >= 0) {
                T = InterpCache[InterpCacheTop];
                InterpCache[InterpCacheTop] = null;
                InterpCacheTop--;
                T.ResetToDefaults();
            } else {
                T = new Interp();
            }
            return T;
        }
        /// <summary>
        /// Pushes the instance back for reuse. A null instance is ignored, and once all 400 slots
        /// are full the instance is simply not kept.
        /// </summary>
        internal static void Dispose(Interp i) {
            if (i != null && (InterpCacheTop + 1 < InterpCache.Length)) {
                InterpCacheTop++;
                InterpCache[InterpCacheTop] = i;
            }
        }

        /// <summary>
        /// Pops a pooled instance and copies c into it through ResetTo, or builds a new copy when
        /// the pool is empty.
        /// </summary>
        public static Interp GetInstance(Interp c) {
            Interp T = null;
            if (InterpCacheTop >= 0) {
                T = InterpCache[InterpCacheTop];
                InterpCacheTop--;
                T.ResetTo(c);
            } else {
                T = new Interp(c);
            }
            return T;
        }


        public static Interp GetInstance(float startV, float endV, float duration) {
            Interp T = null;
            if (InterpCacheTop >= 0) {
                T = InterpCache[InterpCacheTop];
                InterpCacheTop--;
                T.ResetTo(startV, endV, duration, false);
            } else {
                T = new Interp(startV, endV, duration);
            }
            return T;
        }

        /// <summary>
        /// Same pop-or-construct pattern, with the rotation flag passed through. With isRotation
        /// set, both ends are normalized and put on the short path before the caller sees the
        /// instance.
        /// </summary>
        public static Interp GetInstance(float startV, float endV, float duration, bool isRotation) {
            Interp T = null;
            if (InterpCacheTop >= 0) {
                T = InterpCache[InterpCacheTop];
                InterpCacheTop--;
                T.ResetTo(startV, endV, duration, isRotation);
            } else {
                T = new Interp(startV, endV, duration, isRotation);
            }
            return T;
        }




        #endregion

        #region Resetters

        /// <summary>
        /// Matches the parameterless constructor and also sets LINEAR style and no rotation.
        /// _isRotation is written directly, so no normalization runs here.
        /// </summary>
        public void ResetToDefaults() {
            this.StartV = 0;
            this.EndV = 0;
            this.Duration = 1;
            this.TimeLeft = 1;
            this.TheStyle = InterpStyle.LINEAR;
            this._isRotation = false;
        }

        /// <summary>
        /// Copies i but restarts TimeLeft at the full Duration, so the copy starts from StartV
        /// whatever progress i had made.
        /// </summary>
        public void ResetTo(Interp i) {
            if (i.IsRotation) {
                this.StartV = Interp.NormalizeAngle(i.StartV);
                this.EndV = Interp.NormalizeAngle(i.EndV);
            } else {
                this.StartV = i.StartV;
                this.EndV = i.EndV;
            }
            this.Duration = i.Duration;
            this.TimeLeft = i.Duration;

            this.TheStyle = i.TheStyle;
            this.IsRotation = i.IsRotation;
        }

        /// <summary>
        /// Sets the style to LINEAR before the duration check, so a negative duration throws after
        /// the style has changed. The rotation flag keeps its previous value.
        /// </summary>
        public void ResetTo(float startV, float endV, float duration) {
            this.TheStyle = InterpStyle.LINEAR;
            if (duration < 0) {
                throw new Exception("Invalid duration.");
            }
            this.StartV = startV;
            this.EndV = endV;
            this.Duration = duration;
            this.TimeLeft = duration;
        }
        /// <summary>
        /// The IsRotation setter runs last, after both ends are assigned, so its short-path
        /// adjustment works on the new values.
        /// </summary>
        public void ResetTo(float startV, float endV, float duration, bool isRotation) {
            this.TheStyle = InterpStyle.LINEAR;
            if (duration < 0) {
                throw new Exception("Invalid duration.");
            }
            if (isRotation) {
                this.StartV = Interp.NormalizeAngle(startV);
                this.EndV = Interp.NormalizeAngle(endV);
            } else {
                this.StartV = startV;
                this.EndV = endV;
            }
            this.Duration = duration;
            this.TimeLeft = duration;

            this.IsRotation = isRotation;
        }

        #endregion
        #region Constructors
        /// <summary>
        /// The constructors are private, so outside code gets instances through GetInstance. A
        /// duration of zero is accepted, and V then returns EndV.
        /// </summary>
        private Interp() {
            StartV = 0;
            EndV = 0;
            Duration = 1;
            TimeLeft = 1;
        }
        private Interp(Interp i) {
            if (i.IsRotation) {
                this.StartV = Interp.NormalizeAngle(i.StartV);
                this.EndV = Interp.NormalizeAngle(i.EndV);
            } else {
                this.StartV = i.StartV;
                this.EndV = i.EndV;
            }
            this.Duration = i.Duration;
            this.TimeLeft = i.Duration;

            this.TheStyle = i.TheStyle;
            this.IsRotation = i.IsRotation;
        }

        private Interp(float startV, float endV, float duration) {
            if (duration < 0) {
                throw new Exception("Invalid duration.");
            }
            this.StartV = startV;
            this.EndV = endV;
            this.Duration = duration;
            this.TimeLeft = duration;
        }

        private Interp(float startV, float endV, float duration, bool isRotation) {
            if (duration < 0) {
                throw new Exception("Invalid duration.");
            }
            if (isRotation) {
                this.StartV = Interp.NormalizeAngle(startV);
                this.EndV = Interp.NormalizeAngle(endV);
            } else {
                this.StartV = startV;
                this.EndV = endV;
            }
            this.Duration = duration;
            this.TimeLeft = duration;

            this.IsRotation = isRotation;
        }

        #endregion

        /// <summary>
        /// Wraps both ends, then moves EndV by a full turn when the gap exceeds π. Example: StartV
        /// 3.0 and EndV -3.0 differ by 6. StartV is the larger, so EndV becomes -3.0 + 2π ≈ 3.283,
        /// and the turn covers about 0.283 radians instead of 6.
        /// </summary>
        public void NormalizeForRotation() {
            this.StartV = Interp.NormalizeAngle(this.StartV);
            this.EndV = Interp.NormalizeAngle(this.EndV);
            if (Math.Abs(this.StartV - this.EndV) > MathHelper.Pi) {
                if (this.StartV < this.EndV) {
                    this.EndV = this.EndV - MathHelper.TwoPi;
                } else {
                    this.EndV = this.EndV + MathHelper.TwoPi;
                }
            }
        }

        public float V {
            get {
                // A tween of no time is already at its end.
                if (Duration == 0) {
                    return EndV;
                }
                // Example with StartV 0, EndV 10, Duration 2 and TimeLeft 0.5, so elapsed is 1.5:
                // LINEAR gives 7.5, ROOT gives 10·√1.5/√2 ≈ 8.66, and SQUARED gives 10·2.25/4 =
                // 5.625.
                if (this.TheStyle == InterpStyle.LINEAR) {
                    return (StartV + (EndV - StartV) * (Duration - TimeLeft) / Duration);
                } else if (this.TheStyle == InterpStyle.ROOT) {
                    return StartV + (EndV - StartV) * (float)Math.Sqrt(Duration - TimeLeft) / (float)Math.Sqrt(Duration);
                } else if (this.TheStyle == InterpStyle.SQUARED) {
                    return StartV + (EndV - StartV) * (float)Math.Pow(Duration - TimeLeft, 2) / (float)Math.Pow(Duration, 2);
                } else {
                    return (StartV + (EndV - StartV) * (Duration - TimeLeft) / Duration);
                }
            }
        }

        public void Update(float timeFactor) {
            // Clamping at 0 keeps elapsed from passing Duration, so V stops exactly at EndV
            // instead of overshooting.
            TimeLeft -= DetourBase.DeltaT * timeFactor;
            if (TimeLeft < 0) {
                TimeLeft = 0;
            }
        }

        /// <summary>
        /// Returns a value in [-π, π] by stepping a full turn at a time. Example: 7 becomes 7 − 2π
        /// ≈ 0.717. Large inputs loop once per turn.
        /// </summary>
        public static float NormalizeAngle(float a) {
            while (a > MathHelper.Pi) {
                a -= MathHelper.TwoPi;
            }
            while (a < -MathHelper.Pi) {
                a += MathHelper.TwoPi;
            }
            return a;
        }

        // This feels heavy handed but until I can prove how much it's used
        // Making a modifyable List<Interp> class doesn't make any sense.
        internal void Scroll() {
            // Shifts both ends by one tile spacing and leaves TimeLeft alone, so the tween keeps
            // its progress but moves in space.
            StartV += Scenario.TileSpacing;
            EndV += Scenario.TileSpacing;
        }

        internal float GetWorldVelocity() {
            // Change per unit of time. A zero Duration divides by 1, so the whole change is
            // returned.
            return (this.EndV - this.StartV) / (this.Duration == 0 ? 1 : this.Duration);
        }

        /// <summary>
        /// Scales both times by the same ratio, so the fraction remaining is kept. Example:
        /// Duration 1 and TimeLeft 0.25 with ratio 2 become 2 and 0.5.
        /// </summary>
        internal void ScaleDuration(float ratio) {
            this.Duration *= ratio;
            this.TimeLeft *= ratio;
        }

        internal float FracToGo {
            get {
                if(float.IsNaN(TimeLeft) || float.IsNaN(Duration)) {
                    Debugger.Break();
                }
                // Runs from 1 at the start to 0 when finished. A zero or negative Duration counts
                // as finished.
                return (Duration <= 0 ? 0 : TimeLeft / Duration);
            }
        }
    }



}
