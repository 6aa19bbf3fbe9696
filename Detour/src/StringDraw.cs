/*
 * Renders strings that carry inline markup: numbered brace arguments, and bracket tags for
 * controller-button glyphs, colour, font size, speaker emotion and line breaks. The string Draw
 * overload formats the text, then takes a compiled node list from a 25-entry cache or builds one
 * with Compile, and replays it through the node-list Draw. Compile makes one pass of CompileCore
 * over TheString, splitting plain text into word and space nodes. Nodes share state through their
 * Owner: TheColor, TheFont and TheScreenLocation change while drawing, and word wrapping is
 * decided at draw time against WordBreakLength. Because compiling and drawing use the same fields,
 * each compile or draw resets them before it starts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

using System.Windows.Forms;

using static Detour.Tutorial.Script;

namespace Detour {
    public class StringDraw : DetourBase {
        /// <summary>
        /// Loaded on first draw; the Rect/Origin pairs below are source regions in this texture and
        /// the offsets each glyph is drawn with.
        /// </summary>
        private Texture2D ControllerButtons;
    
        /// <summary>
        /// Static, so turning the cache off affects every StringDraw.
        /// </summary>
        public static bool _useTextCache = true;
        /// <summary>
        /// Pixel width from the left margin at which words wrap; the default is large enough that
        /// wrapping in practice does not happen.
        /// </summary>
        public int WordBreakLength = 100000;
    
        public SpriteFont TheFont;
        public Vector2 TheScreenLocation;
        /// <summary>
        /// The left margin: NewLine returns X to this value, and the wrap tests measure from it.
        /// </summary>
        public Vector2 TheOriginalScreenLocation;
        public int ClipLength;
        public Color TheColor;
        /// <summary>
        /// Carries over between flushes and between compiles, because Compile does not reset it;
        /// the node-list Draw sets it false, and it starts true.
        /// </summary>
        bool onWhite = true;
        StringBuilder Sb = new StringBuilder();
    
        public string TheString;
        public object[] TheArgs;
        /// <summary>
        /// Read cursor into TheString during CompileCore.
        /// </summary>
        int Idx;
    
        /// <summary>
        /// Node list being built by the current Compile; a new list is created on each call, so
        /// cached lists are never changed later.
        /// </summary>
        List<CompiledNode> CompileBuffer;
    
        Rectangle ARect = new Rectangle(127, 76, 34, 32);
        Vector2 AOrigin = new Vector2(-1.0f, 2.0f);
    
        Rectangle BRect = new Rectangle(203, 76, 34, 32);
        Vector2 BOrigin = new Vector2(-1.0f, 2.0f);
    
        Rectangle XRect = new Rectangle(91, 76, 34, 32);
        Vector2 XOrigin = new Vector2(-1.0f, 2.0f);
    
        Rectangle YRect = new Rectangle(165, 76, 34, 32);
        Vector2 YOrigin = new Vector2(-1.0f, 2.0f);
    
        Rectangle StartRect = new Rectangle(46, 72, 42, 37);
        Vector2 StartOrigin = new Vector2(-6.0f, 4.0f);
    
        Rectangle BackRect = new Rectangle(5, 72, 40, 37);
        Vector2 BackOrigin = new Vector2(-6.0f, 8.0f);
    
        Rectangle DPadRect = new Rectangle(66, 0, 63, 67);
        Vector2 DPadOrigin = new Vector2(0.0f, 30.0f);
    
        Rectangle LStickRect = new Rectangle(0, 0, 64, 66);
        Vector2 LStickOrigin = new Vector2(0.0f, 12.0f);
    
        Rectangle RStickRect = new Rectangle(133, 0, 62, 67);
        Vector2 RStickOrigin = new Vector2(0.0f, 25.0f);
    
        Rectangle GuideButtonRect = new Rectangle(200, 0, 58, 59);
        Vector2 GuideButtonOrigin = new Vector2(0.0f, 20.0f);
    
        Rectangle LeftBumperRect = new Rectangle(263, 0, 96, 40);
        Vector2 LeftBumperOrigin = new Vector2(0.0f, 7.0f);
    
        Rectangle RightBumperRect = new Rectangle(359, 0, 91, 40);
        Vector2 RightBumperOrigin = new Vector2(0.0f, 7.0f);
    
        Rectangle LeftTriggerRect = new Rectangle(309, 40, 36, 70);
        Vector2 LeftTriggerOrigin = new Vector2(0.0f, 30.0f);
    
        Rectangle RightTriggerRect = new Rectangle(268, 40, 36, 70);
        Vector2 RightTriggerOrigin = new Vector2(0.0f, 30.0f);

        /// <summary>
        /// The initial capacity matches the 25-entry limit kept in Draw.
        /// </summary>
        Dictionary<ScreenTextDrawKey, ScreenTextEntry> _compiledStringsDict = new Dictionary<ScreenTextDrawKey, ScreenTextEntry>(25);
                                                                                          
        public StringDraw() {

        }
        
        /// <summary>
        /// Deletes everything from each '[' through the next ']'; "Press [A] now" becomes "Press
        /// now", and an unclosed '[' drops the rest of the string.
        /// </summary>
        public static string RemoveControlSequences(string s, params object[] args) {
            // A null args array skips string.Format; an empty params array still goes through it.
            string s1 = null;
            if(args == null)
                s1 = s;
            else
                s1 = string.Format(s, args);
            
            bool inControlSeq = false;
            StringBuilder sb = new StringBuilder(s1.Length);
            foreach(char c in s1) {
                if(inControlSeq) {
                    if(c == ']') {
                        inControlSeq = false;
                    }
                    continue;
                }
                else if(c == '[') {
                    inControlSeq = true;
                    continue;
                }
                sb.Append(c);
            }
            return sb.ToString();
        }
        
        /// <summary>
        /// Same scan as RemoveControlSequences, but each tag leaves a single '[' behind, so "Press
        /// [A] now" becomes "Press [ now".
        /// </summary>
        public static string RemoveControlSequencesButPad(string s, params object[] args) {
            string s1 = null;
            if(args == null)
                s1 = s;
            else
                s1 = string.Format(s, args);
            
            bool inControlSeq = false;
            StringBuilder sb = new StringBuilder(s1.Length);
            foreach(char c in s1) {
                if(inControlSeq) {
                    if(c == ']') {
                        inControlSeq = false;
                    }
                    continue;
                }
                else if(c == '[') {
                    sb.Append("[");
                    inControlSeq = true;
                    continue;
                }
                sb.Append(c);
            }
            return sb.ToString();
        }
        
        public StringDraw(int wordBreakLengthInPixels) {
			WordBreakLength = wordBreakLengthInPixels;
		}
        
        /// <summary>
        /// Replays compiled nodes from screenLocation; the nodes read TheArgs, TheFont, TheColor
        /// and TheScreenLocation through their Owner.
        /// </summary>
        public void Draw(ScreenDrawContext sdc, Vector2 screenLocation, int clipLength, List<CompiledNode> nodes, params object[] args) {
            onWhite = false;
            
            if(ControllerButtons == null)
                ControllerButtons = Gm.Content.Load<Texture2D>("GUI\\xboxControllerSpriteFont");
            
			this.TheArgs = args;
            this.TheScreenLocation = screenLocation;
            // Resets the margin each draw so that cached nodes can wrap and break lines relative
            // to the new start.
            this.TheOriginalScreenLocation = TheScreenLocation;
            
            foreach(CompiledNode cn in nodes) {
                cn.Draw(sdc);
            }
        }
        
        public void Draw(ScreenDrawContext sdc, SpriteFont font, Vector2 screenLocation, Color c, int clipLength, string s, params object[] args) {
            string s1 = s;
            // If formatting fails, the second try takes only args[0], replaces '{', '}' and '#'
            // with '?', and formats again; if that also throws, the raw unformatted string is
            // used.
            try {
                if(args == null)
                    s1 = s;
                else
                    s1 = string.Format(s, args);
            }
            catch {
                try {
                    string err = (string)args[0];
                    err = err.Replace('{','?');
                    err = err.Replace('}','?');
                    err = err.Replace('#','?');
                    s1 = args == null ? s : string.Format(s, err);
                }
                catch {
                    //do nothin
                }
            }
            
            ScreenTextEntry ste = null;
            // The key uses the formatted text, so the same template with different arguments gets
            // separate cache entries.
            ScreenTextDrawKey key = new ScreenTextDrawKey(s1, screenLocation, c, font);
            if(!_useTextCache) {
                ste = new ScreenTextEntry();
                ste.nodes = Compile(font, screenLocation, c, clipLength, s1);
            }
            else if(_compiledStringsDict.ContainsKey(key)) {
                ste = _compiledStringsDict[key];
            } else {
                ste = new ScreenTextEntry();
                ste.nodes = Compile(font, screenLocation, c, clipLength, s1);
                    
                // Before adding, entries are removed one at a time, chosen by comparing
                // lastUseSec, until fewer than 25 remain.
                while(_compiledStringsDict.Count >= 25) {
                    ScreenTextDrawKey drop = null;
                    ScreenTextEntry dropste = null;
                    foreach(ScreenTextDrawKey otherkey in _compiledStringsDict.Keys) {
                        if(drop == null) {
                            drop = otherkey;
                            dropste = _compiledStringsDict[otherkey];
                        } else {
                            if(dropste.lastUseSec < _compiledStringsDict[otherkey].lastUseSec) { 
                                drop = otherkey;
                                dropste = _compiledStringsDict[otherkey];
                            }
                        }
                    }
                    _compiledStringsDict.Remove(drop);
                }
                _compiledStringsDict.Add(key, ste);
            }
            
            // Updated on hits as well as misses, so an entry's age reflects its latest draw.
            ste.lastUseSec = Detour.Gt.ElapsedRealTime.TotalSeconds;
            
            this.Draw(sdc, screenLocation, clipLength, ste.nodes, args);
        }
        
        /// <summary>
        /// Sets all compile state (font, colour, margin, cursor, pending text) before CompileCore
        /// runs; onWhite is the one field it leaves as it was.
        /// </summary>
        public List<CompiledNode> Compile(SpriteFont f, Vector2 screenLocation, Color c,
                                int clipLength, string s) {
			
            TheFont = f;
			TheColor = c;
			TheScreenLocation = screenLocation;
			ClipLength = clipLength;
			TheOriginalScreenLocation = screenLocation;
			Idx = 0;
			Sb.Length = 0;
            
            CompileBuffer = new List<CompiledNode>(32);
            
            this.TheString = s;
            CompileCore();
            
            return CompileBuffer;
		}
        
        private void CompileCore() {
            
            // Every list begins by restoring the compile-time colour and font, so replaying it
            // does not inherit what a previous draw left in Owner.
            CompileBuffer.Add(new ColorChange(this, this.TheColor));
            CompileBuffer.Add(new FontChange(this, this.TheFont));
            while(Idx < TheString.Length) {
                
				if(TheString[Idx] == '{') {
                    // Flushes pending text first so the argument's node lands after the words that
                    // came before it.
                    FlushBufferCompile();
                              
                    int kloseCurlyIdx = TheString.IndexOf("}", Idx);
					// With no closing brace, compiling stops; there is no pending text to lose,
					// because the flush above already ran.
					if(kloseCurlyIdx < 0) {
						return;
					}
					else {
						string attempt = TheString.Substring(Idx + 1, kloseCurlyIdx - Idx - 1).ToUpper();
						Idx = kloseCurlyIdx+1;
						// Brace content must be an integer; something like "{x}" makes Int32.Parse
						// throw. The node reads TheArgs[paramidx] at draw time.
						int paramidx = Int32.Parse(attempt);
                        
                        CompileBuffer.Add(new ParamOutput(this, paramidx));
					}
				}
				else if(TheString[Idx] == '[') {
                    int kloseBracketIdx = TheString.IndexOf("]", Idx);
                    
                    // With no closing bracket, compiling stops here without the final flush, so
                    // plain text buffered since the last flush is not emitted.
                    if(kloseBracketIdx < 0) {
						return;
					} else {
						// Upper-cased, so tags are case-insensitive: "[a]" and "[A]" match the
						// same way.
						string attempt = TheString.Substring(Idx + 1, kloseBracketIdx - Idx - 1).ToUpper();
						Idx = kloseBracketIdx+1;
				
						// [O] and [C] add literal brackets to the pending text without flushing,
						// so they stay part of the surrounding word.
						if(attempt == "O") {
							Sb.Append("[");
						}
                        else if(attempt == "C") {
                            Sb.Append("]");
                        }
                        else {
                            // Any other tag ends the current text run; an unrecognised tag flushes
                            // but adds no node.
                            FlushBufferCompile();
                            
                            if(attempt == "A") {
                                CompileBuffer.Add(new GlyphOutput(this, ARect, AOrigin));
                            } else if(attempt == "B") {
                                CompileBuffer.Add(new GlyphOutput(this, BRect, BOrigin));
                            } else if(attempt == "X") {
                                CompileBuffer.Add(new GlyphOutput(this, XRect, XOrigin));
                            } else if(attempt == "Y") {
                                CompileBuffer.Add(new GlyphOutput(this, YRect, YOrigin));
                            } else if(attempt == "S") {
                                CompileBuffer.Add(new GlyphOutput(this, StartRect, StartOrigin));
                            } else if(attempt == "BK") {
                                CompileBuffer.Add(new GlyphOutput(this, BackRect, BackOrigin));
                            } else if(attempt == "GB") {
                                CompileBuffer.Add(new GlyphOutput(this, GuideButtonRect, GuideButtonOrigin));
                            } else if(attempt == "LT") {
                                CompileBuffer.Add(new GlyphOutput(this, LeftTriggerRect, LeftTriggerOrigin));
                            } else if(attempt == "RT") {
                                CompileBuffer.Add(new GlyphOutput(this, RightTriggerRect, RightTriggerOrigin));
                            } else if(attempt == "LB") {
                                CompileBuffer.Add(new GlyphOutput(this, LeftBumperRect, LeftBumperOrigin));
                            } else if(attempt == "RB") {
                                CompileBuffer.Add(new GlyphOutput(this, RightBumperRect, RightBumperOrigin));
                            } else if(attempt == "LS") {
                                CompileBuffer.Add(new GlyphOutput(this, LStickRect, LStickOrigin));
                            } else if(attempt == "RS") {
                                CompileBuffer.Add(new GlyphOutput(this, RStickRect, RStickOrigin));
                            } else if(attempt == "DP") {
                                CompileBuffer.Add(new GlyphOutput(this, DPadRect, DPadOrigin));
                            }
                            else if(attempt == "EN") {
                                CompileBuffer.Add(new EmotionChange(this, EmotionType.Default));
                            } else if(attempt == "EW") {
                                CompileBuffer.Add(new EmotionChange(this, EmotionType.Nervous));
                            } else if(attempt == "EA") {
                                CompileBuffer.Add(new EmotionChange(this, EmotionType.Angry));
                            } else if(attempt == "ES") {
                                // Both EN and ES map to EmotionType.Default.
                                CompileBuffer.Add(new EmotionChange(this, EmotionType.Default));
                            } 
                            
                            else if(attempt == "BREAK") {
                                CompileBuffer.Add(new NewlineOutput(this));
                            } else if(attempt.StartsWith("#")) {
                                string hex = attempt.Substring(1);
                                // TheColor is also updated here, so colour persists across later
                                // text in this compile, and the draw-time change comes from the
                                // ColorChange node.
                                TheColor = ColorUtil.FromHexString(hex);
                                CompileBuffer.Add(new ColorChange(this, TheColor));
                            } else if(attempt.StartsWith("F")) {
                                string sizeText = attempt.Substring(1);
                                // The size text must be an integer, so "[F]" or "[FX]" makes
                                // int.Parse throw; sizes other than 12, 15, 18, 22 and 24 keep the
                                // current font but still emit a FontChange.
                                int fontSize = int.Parse(sizeText);
                                if(fontSize == 12) {
                                    TheFont = Gm.Font12;
                                } else if(fontSize == 15) {
                                    TheFont = Gm.Font15;
                                } else if(fontSize == 18) {
                                    TheFont = Gm.Font18;
                                } else if(fontSize == 22) {
                                    TheFont = Gm.Font22;
                                } else if(fontSize == 24) {
                                    TheFont = Gm.Font24;
                                }
                                CompileBuffer.Add(new FontChange(this, TheFont));
                            }
                        }
					}
				}
				else if(TheString[Idx] == '\n') {
					// "\n", "\r", "\r\n" and "\n\r" are each handled as a single break.
					FlushAndNewlineCompile();
					Idx += 1;
					if(Idx < TheString.Length && TheString[Idx] == '\r') {
						Idx += 1;
					}
				}
                else if(TheString[Idx] == '\r') {
					FlushAndNewlineCompile();
					Idx += 1;
					if(Idx < TheString.Length && TheString[Idx] == '\n') {
						Idx += 1;
					}
				}
				else {
					Sb.Append(TheString[Idx]);
					Idx += 1;
				}
			}
            
            // Emits whatever plain text is left once the whole string has been read.
            FlushBufferCompile();
        }
        
        public void DrawGlyph(ScreenDrawContext sdc, Rectangle ARect, Vector2 origin) {
            float scale = 1.0f;
            
            if(TheFont == Gm.Font12) {
                // Only for Font12, the glyph is scaled to about 1.1 times the font size; a
                // 32-pixel-high rectangle gets 12/32*1.1 = 0.4125.
                scale = (12.0f / (float)ARect.Height) * 1.1f;
            }
            
			
            Gm.ScreenDrawer.Draw(sdc, ControllerButtons, TheScreenLocation,
							   ARect, 
			                   TheColor, 0, 
			                   origin, 
                               scale, SpriteEffects.None, 0);
			// Advances by the unscaled rectangle width, whatever the scale.
			TheScreenLocation.X += ARect.Width;
        }
            
        /// <summary>
        /// Only flushes; the line break itself adds no node, and only the [BREAK] tag emits a
        /// NewlineOutput.
        /// </summary>
        void FlushAndNewlineCompile() {
			FlushBufferCompile();
		}
        
        public void NewLine() {
            TheScreenLocation.X = TheOriginalScreenLocation.X;
            // Moves down by the current draw-time font's line spacing.
            TheScreenLocation.Y += TheFont.LineSpacing;
        }
        
        /// <summary>
        /// Splits pending text into word and space nodes. A run of whitespace becomes one
        /// SpaceOutput, which is emitted only when the next word starts, so "go  now " yields word
        /// "go", a space, and word "now", with no node for the trailing space. A leading space node
        /// appears when onWhite is already true as the text begins.
        /// </summary>
        void FlushBufferCompile() {
			if(Sb.Length > 0) {
                
				string s = Sb.ToString();
				StringBuilder sWord = new StringBuilder(s.Length);
				for(int i=0; i<s.Length; i++) {
					char c = s[i];
					bool white = Char.IsWhiteSpace(c);
					
					if(onWhite) {
						if(!white) {
							onWhite = false;
							CompileBuffer.Add(new SpaceOutput(this, TheFont));
							sWord.Length = 0;
							sWord.Append(c);
						}
						
					}
					else {
						if(white) {
							onWhite = true;
							// Widths are measured now with TheFont, the compile-time font; the
							// FontChange nodes set the same font at draw time, so the widths
							// match.
							CompileBuffer.Add(new WordOutput(this, sWord.ToString(), TheFont));
							sWord.Length = 0;
						}
						else {
							sWord.Append(c);
						}
					}
				}
				
				if(!onWhite) {
					CompileBuffer.Add(new WordOutput(this, sWord.ToString(), TheFont));
				}

				Sb.Length = 0;
			}
		}
        
        /// <summary>
        /// "a[b]" becomes "a[O]b[C]"; when such text is compiled, CompileCore turns these back into
        /// literal brackets rather than reading them as tags.
        /// </summary>
        public static string SanitizeArgString(string s) {
            if(s == null)
                return null;
            
            StringBuilder sb = new StringBuilder(s.Length);
            foreach(char c in s) {
                if(c == '[') {
                    sb.Append("[O]");
                }
                else if(c == ']') {
                    sb.Append("[C]");
                }
                else {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }
    }
    
    
    /// <summary>
    /// Each node keeps the StringDraw that compiled it, and cached lists replay against that same
    /// instance.
    /// </summary>
    public abstract class CompiledNode : DetourBase {
        public StringDraw Owner;
        
        public abstract void Draw(ScreenDrawContext sdc);
        
        public CompiledNode(StringDraw owner) {
            this.Owner = owner;
        }
    }
    
    class ColorChange : CompiledNode {
        Color TheColor;
        public ColorChange(StringDraw owner, Color c) : base(owner) {
            TheColor = c;
        }
        public override void Draw(ScreenDrawContext sdc) {
                // Changes the colour for every node that follows during this draw.
                Owner.TheColor = TheColor;
        }
    }
    
    class FontChange : CompiledNode {
        SpriteFont TheFont;
        public FontChange(StringDraw owner, SpriteFont f) : base(owner) {
            TheFont = f;
        }
        public override void Draw(ScreenDrawContext sdc) {
            Owner.TheFont = TheFont;
        }
    }
    
    class WordOutput : CompiledNode {
        string TheString;
        float TheWidth;
        
        public override string ToString() {
            return base.ToString() + " " + TheString;
        }
        
        public WordOutput(StringDraw owner, string s, SpriteFont f) : base(owner) {
            TheString = s;
            TheWidth = Detour.MeasureStringSafe(f, TheString).X;
        }
        
        public override void Draw(ScreenDrawContext sdc) {
            // Wraps when the word's right edge would reach the margin plus WordBreakLength: with
            // the margin at 100, a limit of 300, X at 350 and a width of 60, 410 >= 400 moves the
            // word to a new line. A word wider than the limit is still drawn after the wrap.
            if(Owner.TheScreenLocation.X + TheWidth >= Owner.TheOriginalScreenLocation.X + Owner.WordBreakLength) { 
                Owner.NewLine();
            }
            Gm.ScreenDrawer.DrawString(sdc, Owner.TheFont, TheString, Owner.TheScreenLocation, Owner.TheColor);
            Owner.TheScreenLocation.X += TheWidth;
        }
    }
    
    class SpaceOutput : CompiledNode {
        string TheString;
        float TheWidth;
        
        public SpaceOutput(StringDraw owner, SpriteFont f) : base(owner) {
            TheString = " ";
            TheWidth = Detour.MeasureStringSafe(f, TheString).X;
        }
        
        public override void Draw(ScreenDrawContext sdc) {
            // A space that would wrap is dropped instead of drawn, so the new line does not start
            // with a space.
            if(Owner.TheScreenLocation.X + TheWidth >= Owner.TheOriginalScreenLocation.X + Owner.WordBreakLength) { 
                Owner.NewLine();
                return;
            } 
            Sd.DrawString(sdc, Owner.TheFont, TheString, Owner.TheScreenLocation, Owner.TheColor);
            Owner.TheScreenLocation.X += TheWidth;
        }
    }
    
    class ParamOutput : CompiledNode {
        int paramIdx;
        
        public ParamOutput(StringDraw owner, int paramidx) : base(owner) {
            paramIdx = paramidx;
        }

        public override void Draw(ScreenDrawContext sdc) {
            // Reads the argument at draw time, so a cached list shows the args of the current
            // call; it is drawn without any wrap check.
            string s = StringDraw.SanitizeArgString(Owner.TheArgs[paramIdx].ToString());

            Sd.DrawString(sdc, Owner.TheFont, s, Owner.TheScreenLocation, Owner.TheColor);
            Owner.TheScreenLocation.X += Detour.MeasureStringSafe(Owner.TheFont, s).X;
        }
        
    }
    
    class NewlineOutput : CompiledNode {
        public NewlineOutput(StringDraw owner) : base(owner) {
            
        }
        public override void Draw(ScreenDrawContext sdc) {
            Owner.NewLine();
        }
    }
    
    class GlyphOutput : CompiledNode {
        Rectangle TheRect;
        Vector2 TheOrigin;
        public GlyphOutput(StringDraw owner, Rectangle rect, Vector2 origin) : base(owner) {
            TheRect = rect;
            TheOrigin = origin;
        }
        public override void Draw(ScreenDrawContext sdc) {
            Owner.DrawGlyph(sdc, TheRect, TheOrigin);
        }
    }
    
    public class EmotionChange : CompiledNode {
        /// <summary>
        /// Static, so it records the last emotion tag drawn by any StringDraw instance.
        /// </summary>
        public static EmotionType LastEmotion;
        
        EmotionType Emo;
        
        public EmotionChange(StringDraw owner, EmotionType emo) : base(owner) {
            this.Emo = emo;
        }

        public override void Draw(ScreenDrawContext sdc) {
            LastEmotion = Emo;
        }
        
    }
}
