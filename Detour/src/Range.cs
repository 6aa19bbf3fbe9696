/*
 * An inclusive integer interval with clamping, wrap-around stepping, random picks and text load
 * and store. The constructor swaps reversed bounds so that Low never exceeds Hi, but Load assigns
 * the two bounds exactly as they are read.
 */
using System;

namespace Detour {
    public class Range : LoadStoreI {
        public int Hi;
        public int Low;

        public Range(int low, int hi) {
            Low = low;
            Hi = hi;
            if (Low > Hi) {
                int tmp = Low;
                Low = Hi;
                Hi = tmp;
            }
        }

        public int Limit(int n) {
            if (n < Low) return Low;
            if (n > Hi) return Hi;

            return n;
        }

        public int Inc(int n) {
            n++;
            if (n > Hi) return Low;
            return n;
        }

        public int Dec(int n) {
            n--;
            if (n < Low) return Hi;
            return n;
        }

        /// <summary>
        /// Steps one unit at a time with wrap-around, so with Low 1 and Hi 3, Add(3, 2) goes 3→1→2
        /// and returns 2; the cost grows with the size of amnt.
        /// </summary>
        public int Add(int n, int amnt) {
            if (amnt > 0) {
                for (; amnt > 0; amnt--) n = Inc(n);
            }
            else {
                for (; amnt < 0; amnt++) n = Dec(n);
            }
            return n;
        }

        public void Load(ScenarioLoadState st) {
            Low = st.ParseInt(1);
            Hi = st.ParseInt(2);
        }

        public void Load(ScenarioLoadState st, bool ignored) {
            Load(st);
        }

        public void Store(System.IO.TextWriter w) {
            w.WriteLine("  range " + Low + " " + Hi);
        }

        public int RandomIdx() {
            // The upper bound of Random.Next is exclusive, so Hi+1 lets Hi itself be picked.
            return Detour.Rand.Next(Low, Hi+1);
        }
    }
}
