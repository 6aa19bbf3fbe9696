using System;
using System.Collections.Generic;

using System.Windows.Forms;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;


using PalmEngine;
using Detour.Graphics;
using Detour.Screens;

namespace Detour.Screens {
	/// <summary>
	/// A multi digit odometer, optionally displayed in clock format
	/// </summary>
	public class OdometerDiplay : DetourBase {
		public Player PlayerHandle;

		private int _value;
		public int Value {
			get {
				if ( IsClockFormat ) {
					// In clock format _value holds minutes*100+seconds, for example 205 (shown as
					// 2:05), which is returned as 2*60+5 = 125 seconds.
					return (this._value / 100 ) * 60 + (this._value % 100);
				} else {
					return _value;
				}
			}
			set {
				int v = value;
				// Negative input is clamped to 0.
				if ( v < 0 ) { v = 0; }
				if ( IsClockFormat ) {
					int min = v;
					int sec = min % 60;
					int hour = min / 60;
					// For example, 125 seconds gives 2*100+5 = 205, so the digits read 2,0,5 and
					// the colon falls after the low two.
					int totalSec = hour * 100 + sec;
					// The change is animated only when the stored form differs, so repeated sets
					// of the same value cost nothing.
					if ( this._value != totalSec ) {
						ChangeValue(totalSec, OdometerDigit.OdometerDigitTransitionType.MultiDigit, 0.25f, this.Tint );
						this._value = totalSec;
					}
				} else if ( this._value != v ) {
					ChangeValue(v, OdometerDigit.OdometerDigitTransitionType.MultiDigit, 0.25f, Tint );
					this._value = v;
				}
			}
		}

		public bool IsClockFormat;

		private Point _screenLocationRightEdge;
		public Point ScreenLocationRightEdge {
			get { return this._screenLocationRightEdge; }
			set {
				this._screenLocationRightEdge = value;
				// Digit i is the i-th digit from the right, so it is placed with position i.
				for ( int i = 1; i <= this.digits.Count; ++i ) {
					digits[i-1].ScreenLocation = DigitPositionToScreenLocation(i, IsClockFormat );
				}
			}
		}

		/// <summary>
		/// The minimum number of digits displayed
		/// </summary>
		private int MinDigits;

		public int leftEdge {
			get {
				// This is the position one past the highest digit, which gives the left edge of
				// the whole display.
				return DigitPositionToScreenLocation(digits.Count + 1, IsClockFormat).X;
			}
		}

		private Color Tint = Color.White;

		private List<OdometerDigit> digits = new List<OdometerDigit>();
		
		private float Scale = 0.44f;
		
		/// <summary>
		/// Digit counts for the one-argument constructor; the caller places the odometer later
		/// through ScreenLocationRightEdge.
		/// </summary>
		public const int AllDigits2 = 2, AllDigits3 = 3, AllDigits4 = 4, AllDigits6 = 6;

		public OdometerDiplay( int minDigits ) : this( new Point( 0, 0 ), minDigits, 0, 0.44f, false ) {
		}

		public OdometerDiplay( Point ScreenLocation, int minDigits, int initialValue, float scale, bool isClockFormat ) {
			OdometerDigit.LoadTexturesIf();
			IsClockFormat = isClockFormat;
			// At least one digit is always shown.
			if ( minDigits <= 0 ) {
				minDigits = 1;
			}

			// The right edge is set before the digits are created, because each position is
			// measured from it.
			ScreenLocationRightEdge = ScreenLocation;
			this.Scale = scale;
			this.MinDigits = minDigits;
			for ( int i = 1; i <= minDigits; ++i ) {
				OdometerDigit o = new OdometerDigit( DigitPositionToScreenLocation(i, isClockFormat), scale );
				this.digits.Add( o );
			}
			Value = initialValue;
		}	

		public void Update() {
			foreach( OdometerDigit d in digits ) {
				d.Update();
			}
		}

		/// <summary>
		/// Draws the odometer with the default draw context
		/// </summary>
		public void Draw() {
			Draw( Gm.DrawContext );
		}

		/// <summary>
		/// Draws the odometer
		/// </summary>
		/// <param name="sdc"></param>
		public void Draw( ScreenDrawContext sdc ) {
			for ( int i = 1; i <= this.digits.Count; ++i ) {
				digits[i-1].Draw(sdc);

				//Prints a ':' after the two least significant digits in clock format
				if ( IsClockFormat && i == 2 ) {
					Point loc = digits[i-1].ScreenLocation;
					Sd.Draw( sdc, OdometerDigit.DigitColon, 
							new Rectangle( loc.X - (int)(200 * Scale), loc.Y, (int)(100 * Scale), (int)(150 * Scale) ),
							new Rectangle( 0, 0, 100, 150 ), 
							Tint );
				}
			}
		}

		//=================
		// Helper
		//=================

		private void ChangeValue( int v, OdometerDigit.OdometerDigitTransitionType trans, float seconds, Color tint ) {
			int digitsAbove = 0;
			// For example, going from 205 to 210 gives 1. The units digit blurs and the tens digit
			// scrolls, and the hundreds digit is left alone.
			int digitLimit = this.FindHighestChangedDigitIdx(_value, v);

			// Digits below the highest changed one flash through the blur textures.
			for ( int i = 0; i < digitLimit; ++i ) {

				++digitsAbove;

				//Add new digits to the front if needed
				if ( digits.Count < digitsAbove ) {
					// Digits are added on the left as the value gains places. They are never
					// removed when it shrinks.
					digits.Add( new OdometerDigit(DigitPositionToScreenLocation(digitsAbove, IsClockFormat), Scale) );
				}
				digits[digitsAbove-1].ChangeValue( v % 10, OdometerDigit.OdometerDigitTransitionType.Blur, seconds, tint );
				digits[digitsAbove-1].ScreenLocation = DigitPositionToScreenLocation(digitsAbove, IsClockFormat );
				v /= 10;
			}
			
			// This loop runs once, for the highest changed digit, which scrolls. Equal values give
			// -1 and nothing changes.
			for ( int i = digitsAbove; i <= digitLimit; ++i ) {

				++digitsAbove;

				//Add new digits to the from if needed
				if ( digits.Count < digitsAbove ) {
					digits.Add( new OdometerDigit( DigitPositionToScreenLocation(digitsAbove, IsClockFormat), Scale) );
				}
				digits[digitsAbove-1].ChangeValue( v % 10, OdometerDigit.OdometerDigitTransitionType.Scroll, seconds, tint );
				digits[digitsAbove-1].ScreenLocation = DigitPositionToScreenLocation(digitsAbove, IsClockFormat );
				v /= 10;
			}
		}

		private int FindHighestChangedDigitIdx( int a, int b ) {
			int ret = 0;
			while( a != b ) {
				a /= 10;
				b /= 10;
				++ret;
			}
			// This returns the 0-based index from the right of the highest digit that differs, or
			// -1 when a equals b.
			return ret - 1;
		}

		public Point DigitPositionToScreenLocation( int digitCount, bool isClockFormat ) {
			int jump = 0;
			if ( isClockFormat && digitCount > 2 ) {
				jump = (int)(Scale * 100 );
			}
			// Each position steps left by Scale*100-1 pixels. In clock format, positions from 3 up
			// shift a further Scale*100 for the colon. With Scale 0.44, position 3 sits 43*2+44 =
			// 130 pixels left of the edge.
			return new Point((int)(ScreenLocationRightEdge.X - (digitCount - 1) * (Scale*100 - 1)) - jump, ScreenLocationRightEdge.Y);
		}
	}


	//===================
	// The actual digit class
	//===================
	
	/// <summary>
	/// A single digit odometer
	/// </summary>
	public class OdometerDigit : DetourBase {
	
		/// <summary>
		/// Describes what animation to use when transitioning
		/// </summary>
		public enum OdometerDigitTransitionType { 
			/// <summary>
			/// MultiDigit and Instant both fall to the instant update in OdometerDigit.Update.
			/// </summary>
			Instant, Blur, Scroll, MultiDigit
		}
	
		//========================================
		// Contents
		//========================================

		public static Texture2D Digit0;
		public static Texture2D Digit1;
		public static Texture2D Digit2;
		public static Texture2D Digit3;
		public static Texture2D Digit4;
		public static Texture2D Digit5;
		public static Texture2D Digit6;
		public static Texture2D Digit7;
		public static Texture2D Digit8;
		public static Texture2D Digit9;

		public static Texture2D DigitPlus;
		public static Texture2D DigitColon;
		public static Texture2D DigitBlank;

		public static Texture2D DigitBlur1;
		public static Texture2D DigitBlur2;
		public static Texture2D DigitBlur3;

		public static Texture2D[] DigitsByValue;
		private static Texture2D[] Blurs;

		//=================
		// Transitions
		//=================

		/// <summary>
		/// The texture currently being displayed when simple static 1:1 rendering
		/// </summary>
		private Texture2D CurrentTexture;

		/// <summary>
		/// Used for transition effects
		/// </summary>
		private Texture2D PreviousTexture;

		/// <summary>
		/// The screen location
		/// </summary>
		public Point ScreenLocation;

		/// <summary>
		/// Indexes into Blurs to choose a transition texture to apply between digits
		/// </summary>
		private int blurIdx;

		/// <summary>
		/// The tint applied when drawing the digit
		/// </summary>
		private Color Tint;

		//Timing info, for transition effects
		private float Scale;  // scale of a single digit
		private int _value;
		private float TimeForTransition = 0;
		private int oldValue;

		/// <summary>
		/// The type of transition used when ChangeValue is called
		/// </summary>
		private OdometerDigitTransitionType TransMode;

		/// <summary>
		/// For transition animations; the time this animation has been in transition.
		/// </summary>
		private float TransitionTimer;


		public OdometerDigit( Point screenLocation, float scale ) {
			LoadTexturesIf();
			
			ScreenLocation = screenLocation;
			this.Scale = scale;

			LoadTexturesIf();
			CurrentTexture = Digit0;
			PreviousTexture = null;
		}

		//=================
		// Helper funcs
		//=================

		/// <summary>
		/// Loads textures if not done so already.
		/// </summary>
		public static void LoadTexturesIf() {
			// Digit0 acts as the loaded flag, so all textures load together exactly once.
			if ( Digit0 != null ) {
				return;
			}

			Digit0 = Content.Load<Texture2D>("GUI\\scoreboard_0"); Digit0.Name = "0";
			Digit1 = Content.Load<Texture2D>("GUI\\scoreboard_1"); Digit1.Name = "1";
			Digit2 = Content.Load<Texture2D>("GUI\\scoreboard_2"); Digit2.Name = "2";
			Digit3 = Content.Load<Texture2D>("GUI\\scoreboard_3"); Digit3.Name = "3";
			Digit4 = Content.Load<Texture2D>("GUI\\scoreboard_4"); Digit4.Name = "4";
			Digit5 = Content.Load<Texture2D>("GUI\\scoreboard_5"); Digit5.Name = "5";
			Digit6 = Content.Load<Texture2D>("GUI\\scoreboard_6"); Digit6.Name = "6";
			Digit7 = Content.Load<Texture2D>("GUI\\scoreboard_7"); Digit7.Name = "7";
			Digit8 = Content.Load<Texture2D>("GUI\\scoreboard_8"); Digit8.Name = "8";
			Digit9 = Content.Load<Texture2D>("GUI\\scoreboard_9"); Digit9.Name = "9";

			DigitBlank = Content.Load<Texture2D>("GUI\\scoreboard_blank");
			DigitBlur1 = Content.Load<Texture2D>("GUI\\scoreboard_blur1");
			DigitBlur2 = Content.Load<Texture2D>("GUI\\scoreboard_blur2" );
			DigitBlur3 = Content.Load<Texture2D>("GUI\\scoreboard_blur3" );

			DigitColon = Content.Load<Texture2D>("GUI\\scoreboard_colon" );

			DigitPlus = Content.Load<Texture2D>("GUI\\scoreboard_plus" );
			
			//Static digits
			DigitsByValue = new Texture2D[10];
			DigitsByValue[0] = Digit0;
			DigitsByValue[1] = Digit1;
			DigitsByValue[2] = Digit2;
			DigitsByValue[3] = Digit3;
			DigitsByValue[4] = Digit4;
			DigitsByValue[5] = Digit5;
			DigitsByValue[6] = Digit6;
			DigitsByValue[7] = Digit7;
			DigitsByValue[8] = Digit8;
			DigitsByValue[9] = Digit9;
			
			//Blurs
			Blurs = new Texture2D[3];
			Blurs[0] = DigitBlur1;
			Blurs[1] = DigitBlur2;
			Blurs[2] = DigitBlur3;
		}

	//==========================
	// Main interface
	//==========================
		/// <summary>
		/// The value being displayed
		/// </summary>
		public int Value {
			get { return this._value; }
		}

		/// <summary>
		/// Changes the value on the odometer, in an optional animated way
		/// </summary>
		/// <param name="v"></param>
		/// <param name="trans"></param>
		/// <param name="seconds"></param>
		public void ChangeValue( int v, OdometerDigitTransitionType trans, float seconds, Color tint ) {
			// A single digit cannot show values outside 0 to 9, so they display as 9.
			if ( v < 0 || v > 9 ) {
				v = 9;
			}
			this.TimeForTransition = seconds;
			this.oldValue = this._value;
			this._value = v;
			this.TransMode = trans;
			this.TransitionTimer = 0;
			this.PreviousTexture = CurrentTexture;
			// The new digit shows immediately. Update then replaces it according to TransMode.
			this.CurrentTexture = DigitsByValue[v];
			this.Tint = tint;
		}

		public void Update() {
			switch( this.TransMode ) {
				case OdometerDigitTransitionType.Blur: UpdateBlurMode(); break;
				case OdometerDigitTransitionType.Scroll: UpdateScrollMode(); break;
				default: UpdateInstantMode(); break;
			}
		}

		private void UpdateInstantMode() {
			CurrentTexture = DigitsByValue[_value];
			PreviousTexture = null;
		}

		private void UpdateScrollMode() {
			if ( PreviousTexture != null ) {
				TransitionTimer += DeltaT;
				if ( TransitionTimer >= TimeForTransition ) {
					PreviousTexture = null;
				}
			}
		}

		private void UpdateBlurMode() {
			// While the transition runs, each update shows the next of the three blur textures.
			// When time runs out, the real digit is shown.
			if ( TransitionTimer < TimeForTransition ) {
				TransitionTimer += DeltaT;
				if ( TransitionTimer >= TimeForTransition ) {
					this.CurrentTexture = DigitsByValue[_value];
				} else {
					blurIdx += 1;
					if ( blurIdx >= Blurs.Length ) {
						this.blurIdx = 0;
					}
					this.CurrentTexture = Blurs[blurIdx];
				}
			}
		}

		public void Draw( ScreenDrawContext sdc ) {
			if ( CurrentTexture == null ) {
				CurrentTexture = DigitsByValue[_value];
			}

			int texWidth = 100;
			int texHeight = 150;

			int w = (int)(texWidth * Scale);
			int h = (int)(texHeight * Scale);
			int x = this.ScreenLocation.X;
			int y = this.ScreenLocation.Y;
			// During a scroll, tPerc goes from 0 to 1. The old digit slides down and shrinks,
			// while the bottom slice of the new digit grows in from the top.
			if( TransitionTimer < TimeForTransition && TransMode == OdometerDigitTransitionType.Scroll ) {
				//Transition into new value
				float tPerc = TransitionTimer/TimeForTransition;

				//Draw the old value
				if ( PreviousTexture != null ) {
					Sd.Draw( sdc, PreviousTexture,
						new Rectangle( x - w, y + (int)(tPerc * h), w, (int)(h * (1 - tPerc) ) ),
						new Rectangle( 0, 0, texWidth, (int)(texHeight * (1-tPerc)) ),
						Tint );
				}

				//Draw the new value
				Sd.Draw( sdc, CurrentTexture,
						new Rectangle( x - w, y, w, (int)(h * tPerc) ),
						new Rectangle( 0, texHeight - (int)(texHeight * tPerc), texWidth, (int)(texHeight * tPerc) ),
						Tint );
			} else {
				Sd.Draw( sdc, CurrentTexture,
						new Rectangle( x - w, y, w, h ),
						new Rectangle( 0, 0, texWidth, texHeight ),
						Tint );
			}
			
		}
	}

}
