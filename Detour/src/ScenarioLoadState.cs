/*
 * Reads and writes a line-based, space-separated scenario text format. A reader wraps a
 * TextReader, and Next advances to the next line that is neither blank nor a '#' comment,
 * splitting it into Words. Callers test Words[0] with Iz, AtAnEnd or NotEnd to pick a block or
 * key, then call a Parse method to read the values after it. The static Write methods emit the
 * same 'key value...' lines and escape strings with SmartEscape so that SmartSplit restores them.
 * The Write overloads that take a default skip the line when the value equals it, and running out
 * of input throws, so the format depends on an explicit 'end' marker.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Globalization;

namespace Detour
{
    /// <summary>
    /// Class to contain a ton of state data so that the code reading the file
    /// (which is now split into multiple functions for readability) can pass
    /// these around.  Contains basic functions for incrementally reading from
    /// the scenario file.  THIS SHOULD DO ALL DATA FILE PARSING for either the
    /// level reader or the level writer.
    /// </summary>
    public class ScenarioLoadState
    {
        /// <summary>
        /// The current raw line and its unescaped words. Words[0] is the key, and later indexes
        /// hold the values that the Parse methods read.
        /// </summary>
        public string Line;
        public string[] Words;
        public TextReader Rd;
        public bool PreserveOwnership;
        public int ScenarioVersion;

        /// <summary>
        /// Reads the first meaningful line at once, so Words is filled before any caller looks at
        /// it. Input with no such line throws here.
        /// </summary>
        public ScenarioLoadState(TextReader tr)
        {
            this.Rd = tr;
            Next();
        }

        public void Close()
        {
            Rd.Close();
        }

        /// <summary>
        /// Skips each line whose first word starts with '#'. Both '#note' and '# note' are comment
        /// lines, but 'key #x' is an ordinary line.
        /// </summary>
        public void Next()
        {
            NextLine();
            while (Words[0].StartsWith("#"))
            {
                NextLine();
            }
        }

        /// <summary>
        /// Reads lines until one splits into at least one word, so blank and all-space lines are
        /// skipped. An exception from the first read is swallowed and leaves Line null, which then
        /// raises the same end-of-file error.
        /// </summary>
        private void NextLine()
        {
            Line = null;
            try
            {
                Line = Rd.ReadLine();
            }
            catch (Exception)
            {
            }
            if (Line == null) { throw new Exception("Read off end of file.  Missing 'end'?"); }
            Split();
            while (Words.Length == 0)
            {
                Line = Rd.ReadLine();
                if (Line == null) { throw new Exception("Read off end of file.  Missing 'end'?"); }
                Split();
            }
        }

        public void Split()
        {
            Words = SmartSplit(Line);
        }

        /// <summary>
        /// Split a string, but then remove any additional leading or trailing whitespace.
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static string[] SmartSplit(string s)
        {
            return SmartSplit(s, ' ', '\\');
        }

        /// <summary>
        /// Split a string, but then remove any additional leading or trailing seps.
        /// e.g.  "This is a test" -> "This", "is", "a", "test"
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static string[] SmartSplit(string s, char sep, char esc)
        {
            // Scans one character at a time. An unescaped sep ends the current token, and a run of
            // seps yields no empty tokens. An esc makes the next character literal, except that
            // 'n' and 'r' after it become a newline and a carriage return. Example: the text name,
            // two spaces, big, backslash, space, tree splits into 'name' and 'big tree'. An esc as
            // the very last character is dropped.
            List<String> tokens = new List<String>();
            bool escaped = false;
            string s2 = string.Empty;
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == esc && !escaped)
                {
                    escaped = true;
                }
                else if (s[i] == sep && !escaped)
                {
                    if (s2.Length > 0)
                    {
                        tokens.Add(s2);
                    }
                    s2 = string.Empty;
                }
                else if (escaped && s[i] != 'n' && s[i] != 'r')
                {
                    s2 = s2 + s[i];
                    escaped = false;
                }
                else if (escaped && s[i] == 'n')
                {
                    s2 = s2 + '\n';
                    escaped = false;
                }
                else if (escaped && s[i] == 'r')
                {
                    s2 = s2 + '\r';
                    escaped = false;
                }
                else
                {
                    s2 = s2 + s[i];
                    escaped = false;
                }
            }
            // Flushes the last token, because the string need not end with a separator.
            if (s2.Length > 0)
            {
                tokens.Add(s2);
            }
            for (int i = 0; i < tokens.Count; i++)
            {
                if (tokens[i].Length == 0)
                {
                    tokens.RemoveAt(i);
                    --i;
                }
            }
            string[] res = new string[tokens.Count];
            for (int i = 0; i < res.Length; i++) { res[i] = tokens[i]; }
            return res;
        }

        /// <summary>
        /// Inverse of SmartSplit for one token. Escape characters are doubled first, so the escapes
        /// added by the later replacements are not doubled again. Example: 'a b' followed by a
        /// newline becomes a, backslash, space, b, backslash, n, and SmartSplit reads that back as
        /// the single word 'a b' plus a newline.
        /// </summary>
        public static string SmartEscape(string s, char sep, char esc)
        {
            s = s.Replace("" + esc, "" + esc + esc);
            s = s.Replace("" + sep, "" + esc + sep);
            s = s.Replace("\n", "" + esc + "n");
            s = s.Replace("\r", "" + esc + "r");
            return s;
        }

        public static string SmartEscape(string s)
        {
            return SmartEscape(s, ' ', '\\');
        }

        /// <summary>
        /// First-word comparison
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public bool Iz(string s)
        {
            // Exact, case-sensitive match on the key word.
            return Words[0] == s;
        }

        /// <summary>
        /// Check for end.
        /// </summary>
        /// <returns></returns>
        public bool AtAnEnd()
        {
            return Words[0] == "end";
        }

        /// <summary>
        /// Check we're at a block.  Basically just a duplicate of easier-to-read
        /// negation on Iz("end").
        /// </summary>
        /// <returns></returns>
        public bool NotEnd()
        {
            return Words[0] != "end";
        }

        #region Writes

        /// <summary>
        /// Don't write, if we have the default settings.
        /// </summary>
        /// <param name="w"></param>
        /// <param name="key"></param>
        /// <param name="s"></param>
        /// <param name="defaultValue"></param>
        public static void WriteString(TextWriter w, string key, string s, string defaultValue)
        {
            // When the line is skipped, a reader finds the key absent. The reader must then fall
            // back to this same default for the value to round-trip.
            if (s == defaultValue)
            {
                return;
            }
            w.WriteLine(key + " " + SmartEscape(s, ' ', '\\'));
        }

        public static void WriteString(TextWriter w, string key, string s)
        {
            w.WriteLine(key + " " + SmartEscape(s, ' ', '\\'));
        }

        #endregion

        #region Parses (only read)

        /// <summary>
        /// gets everything after the initial key
        /// e.g., "this is a test string" for "string this is a test string"
        /// </summary>
        /// <returns></returns>
        public string ParseStringToEOL()
        {
            // When only the key is present, this returns a single space, not an empty string.
            if (Words.Length < 2)
            {
                return " ";
            }
            // Rejoins the already unescaped words with single spaces. Runs of separators in the
            // file therefore collapse to one space, while escaped spaces survive inside a word.
            string res = Words[1];
            for (int i = 2; i < Words.Length; i++)
            {
                res = res + " " + Words[i];
            }
            return res;
        }

        public int ParseInt(int wordsIdx)
        {
            // Invariant culture keeps parsing independent of the machine's locale. A non-numeric
            // or overflowing word makes int.Parse throw.
            return int.Parse(Words[wordsIdx], CultureInfo.InvariantCulture);
        }

        public int ParseInt(int wordsIdx, int min, int max)
        {
            int i = int.Parse(Words[wordsIdx], CultureInfo.InvariantCulture);
            // Both bounds are inclusive: with min 0 and max 10, both 0 and 10 pass and 11 throws.
            if (i < min || i > max)
            {
                throw new IOException("Integer[" + wordsIdx + "] out of range (" + min + " to " + max + "), " + Detour.Sc.Name + ": line " + Line + " " + Words);
            }
            return i;
        }

        /// <summary>
        /// Index 1 is the first value after the key.
        /// </summary>
        public int ParseInt()
        {
            return ParseInt(1);
        }

        public int ParseInt(int min, int max)
        {
            return ParseInt(1, min, max);
        }

        public float ParseFloat(int wordsIdx)
        {
            return float.Parse(Words[wordsIdx], CultureInfo.InvariantCulture);
        }

        public float ParseFloat(int wordsIdx, float min, float max)
        {
            float f = ParseFloat(wordsIdx);
            // Bounds are inclusive, as for integers.
            if (f < min || f > max)
            {
                throw new IOException("Float[" + wordsIdx + "] out of range (" + min + " to " + max + "), " + Detour.Sc.Name + ": line " + Line + " " + Words);
            }
            return f;
        }

        public float ParseFloat()
        {
            return ParseFloat(1);
        }

        public float ParseFloat(float min, float max)
        {
            return ParseFloat(1, min, max);
        }

        public static void WritePoint(TextWriter w, string key, Point p)
        {
            w.WriteLine(key + " " + p.X.ToString(CultureInfo.InvariantCulture) + " " + p.Y.ToString(CultureInfo.InvariantCulture));
        }

        public static void WritePoint(TextWriter w, string key, Point p, int defaultX, int defaultY)
        {
            // The line is skipped only when both coordinates match their defaults.
            if (p.X == defaultX && p.Y == defaultY)
            {
                return;
            }
            WritePoint(w, key, p);
        }

        public Point ParsePoint(int wordsIdx)
        {
            // Reads two consecutive words, X then Y, so 'spawn 3 7' gives (3, 7).
            Int32 x = ParseInt(wordsIdx);
            Int32 y = ParseInt(wordsIdx + 1);
            return new Point(x, y);
        }

        public Point ParsePoint()
        {
            return ParsePoint(1);
        }

        public static void WriteVector2(TextWriter w, string key, Vector2 p)
        {
            w.WriteLine(key + " " + p.X.ToString(CultureInfo.InvariantCulture) + " " + p.Y.ToString(CultureInfo.InvariantCulture));
        }

        public static void WriteVector2(TextWriter w, string key, Vector2 p, float defaultX, float defaultY)
        {
            if (p.X == defaultX && p.Y == defaultY)
            {
                return;
            }
            WriteVector2(w, key, p);
        }

        public Vector2 ParseVector2(int wordsIdx)
        {
            float x = (float)ParseFloat(wordsIdx);
            float y = (float)ParseFloat(wordsIdx + 1);
            return new Vector2(x, y);
        }

        public Vector2 ParseVector2()
        {
            return ParseVector2(1);
        }

        public static void WriteBoolean(TextWriter w, string key, bool b)
        {
            // Writes the literal words true or false, both of which ParseBoolean reads back
            // correctly.
            if (b) { w.WriteLine(key + " true"); }
            else { w.WriteLine(key + " false"); }
        }

        public static void WriteBoolean(TextWriter w, string key, bool b, bool defaultValue)
        {
            if (b == defaultValue) { return; }
            WriteBoolean(w, key, b);
        }

        public bool ParseBoolean(int wordsIdx)
        {
            // Any word not in this list reads as false, including 'false', '0', misspellings and
            // mixed forms such as 'tRue'.
            return (Words[wordsIdx] == "true" || Words[wordsIdx] == "t" ||
                Words[wordsIdx] == "T" || Words[wordsIdx] == "yes" ||
                Words[wordsIdx] == "TRUE" || Words[wordsIdx] == "True" ||
                Words[wordsIdx] == "Yes" || Words[wordsIdx] == "YES" ||
                Words[wordsIdx] == "on" || Words[wordsIdx] == "ON" ||
                Words[wordsIdx] == "On" || Words[wordsIdx] == "1");
        }

        public bool ParseBoolean()
        {
            return ParseBoolean(1);
        }

        public static void WriteInt(TextWriter w, string key, int i)
        {
            w.WriteLine(key + " " + i.ToString(CultureInfo.InvariantCulture));
        }

        public static void WriteInt(TextWriter w, string key, int i, int defaultValue)
        {
            if (i == defaultValue) { return; }
            WriteInt(w, key, i);
        }

        public static void WriteFloat(TextWriter w, string key, float d)
        {
            w.WriteLine(key + " " + d.ToString(CultureInfo.InvariantCulture));
        }
        public static void WriteFloat(TextWriter w, string key, double d)
        {
            w.WriteLine(key + " " + d.ToString(CultureInfo.InvariantCulture));
        }

        public static void WriteFloat(TextWriter w, string key, float d, float defaultValue)
        {
            if (d == defaultValue) { return; }
            WriteFloat(w, key, d);
        }

        /// <summary>
        /// The float is widened to double before the comparison. A default of 0.5 therefore matches
        /// 0.5f, but a default of 0.1 does not match 0.1f, because the widened value differs.
        /// </summary>
        public static void WriteFloat(TextWriter w, string key, float d, double defaultValue)
        {
            if (d == defaultValue) { return; }
            WriteFloat(w, key, d);
        }

        public static void WriteFloat(TextWriter w, string key, double d, double defaultValue)
        {
            if (d == defaultValue) { return; }
            WriteFloat(w, key, d);
        }

        public static void WriteSpriteEffects(TextWriter w, string key, SpriteEffects eff)
        {
            // No flip writes nothing, so a reader must treat an absent key as no flip. Both flips
            // together write 'HV'.
            if (eff == SpriteEffects.None) { return; }
            string s = string.Empty;
            if ((eff & SpriteEffects.FlipHorizontally) == SpriteEffects.FlipHorizontally) { s += 'H'; }
            if ((eff & SpriteEffects.FlipVertically) == SpriteEffects.FlipVertically) { s += 'V'; }
            w.WriteLine(key + " " + s);
        }

        public SpriteEffects ParseSpriteEffects()
        {
            return ParseSpriteEffects(1);
        }

        public SpriteEffects ParseSpriteEffects(int wordsIdx)
        {
            SpriteEffects se = SpriteEffects.None;
            // Looks for the letters anywhere in the word, so 'HV', 'VH' and 'H' all parse, and any
            // other letters are ignored.
            if (Words[wordsIdx].IndexOf('H') >= 0) { se |= SpriteEffects.FlipHorizontally; }
            if (Words[wordsIdx].IndexOf('V') >= 0) { se |= SpriteEffects.FlipVertically; }
            return se;
        }

        public static void WriteRange(TextWriter w, string key, Range r)
        {
            // Writes low then high, the order in which ParseRange reads them.
            w.WriteLine(key + " " + r.Low + " " + r.Hi);
        }

        public Range ParseRange(int wordsIdx)
        {
            Int32 low = ParseInt(wordsIdx);
            Int32 hi = ParseInt(wordsIdx + 1);
            return new Range(low, hi);
        }

        public Range ParseRange()
        {
            return ParseRange(1);
        }

        public static void WriteRGB(TextWriter w, string key, Color rgba)
        {
            // Alpha is not written, and ParseRGB restores it as fully opaque.
            w.WriteLine(key + " " + rgba.R + " " + rgba.G + " " + rgba.B);
        }

        public static void WriteRGBA(TextWriter w, string key, Color rgba)
        {
            w.WriteLine(key + " " + rgba.R + " " + rgba.G + " " + rgba.B + " " + rgba.A);
        }

        public static void WriteRGBA(TextWriter w, string key, Color rgba, Color defaultValue)
        {
            if (rgba.Equals(defaultValue)) { return; }
            w.WriteLine(key + " " + rgba.R + " " + rgba.G + " " + rgba.B + " " + rgba.A);
        }

        public Color ParseRGB(int wordsIdx)
        {
            int r = (int)ParseInt(wordsIdx);
            int g = (int)ParseInt(wordsIdx + 1);
            int b = (int)ParseInt(wordsIdx + 2);
            // Each component is cast to byte with no range check, and alpha is fixed at 255.
            return new Color((byte)r, (byte)g, (byte)b, 255);
        }

        public Color ParseRGB()
        {
            return ParseRGB(1);
        }

        public Color ParseRGBA(int wordsIdx)
        {
            int r = (int)ParseInt(wordsIdx);
            int g = (int)ParseInt(wordsIdx + 1);
            int b = (int)ParseInt(wordsIdx + 2);
            int a = (int)ParseInt(wordsIdx + 3);
            return new Color((byte)r, (byte)g, (byte)b, (byte)a);
        }

        public Color ParseRGBA()
        {
            return ParseRGBA(1);
        }

        public static void WriteRect(TextWriter w, string key, Rectangle r)
        {
            // Writes X, Y, width and height. ParseRect passes four words to the Rectangle
            // constructor in this same order, so its third and fourth words are the width and
            // height.
            w.WriteLine(key + " " + r.X.ToString(CultureInfo.InvariantCulture) + " " + r.Y.ToString(CultureInfo.InvariantCulture) + " " + r.Width.ToString(CultureInfo.InvariantCulture) + " " + r.Height.ToString(CultureInfo.InvariantCulture));
        }

        public Rectangle ParseRect(int wordsIdx)
        {
            Int32 left = ParseInt(wordsIdx);
            Int32 top = ParseInt(wordsIdx + 1);
            Int32 right = ParseInt(wordsIdx + 2);
            Int32 bottom = ParseInt(wordsIdx + 3);
            return new Rectangle(left, top, right, bottom);
        }

        public Rectangle ParseRect()
        {
            return ParseRect(1);
        }

        public string ParseString()
        {
            // Returns only the first value word; ParseStringToEOL returns text of several words.
            // Throws if the line holds only its key.
            return Words[1];
        }

        #endregion
    }
}
