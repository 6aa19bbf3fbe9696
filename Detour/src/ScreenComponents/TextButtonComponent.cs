/*
 * Text button built on the image button. Each constructor gets its label from the resource table,
 * from XResource, or as given, sets Font22, measures the label, and sets Width to the larger of
 * the label width and MinWidth. The overloads with asImageButton load the background texture
 * through the base constructor and switch to centred text; the rest use the textureless base
 * constructor. The label setters and SetMinWidth measure again so Width keeps up, and Draw uses
 * the stored labelWidth and labelHeight to place the text over whatever the base draws.
 */
using System;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Detour.Screens;

namespace Detour.ScreenComponents
{
	/// <summary>
	/// Text-labelled button; resource-key constructors throw on a missing key, the literal-label
	/// ones accept any text.
	/// </summary>
	public class TextButtonComponent : ImageButtonComponent
	{
		/// <summary>
		/// Text drawn by Draw and returned by ToString; the literal setters and SetLabelResourceKey
		/// can leave it null.
		/// </summary>
		string Label;

		/// <summary>
		/// Measured label size, kept apart from Width so centring uses the text extent, not the
		/// padded button.
		/// </summary>
		int labelWidth = 200;
		/// <summary>
		/// Starting height, and also the fixed value SetLabelLitteral falls back to when measuring
		/// fails.
		/// </summary>
		int labelHeight = 30;
		/// <summary>
		/// Button width is never below this; a 120-pixel label still gives a 500-wide button.
		/// </summary>
		public int MinWidth = 500;

		/// <summary>
		/// Passed to ComputeColor on every Draw; it has no other use here.
		/// </summary>
		public bool InvertTextColor;
		/// <summary>
		/// Draw only checks for Centered, so this default and every other value draw the text at
		/// AbsoluteX, AbsoluteY with no offset.
		/// </summary>
		public LocationMethodEnum TextAlignment = LocationMethodEnum.UpperRight;

		/// <summary>
		/// The base(parent) chain starts with a 0 by 0 size and no texture, so Width comes only
		/// from the measurement below.
		/// </summary>
		public TextButtonComponent(ScreenComponent parent, string labelResource) : base(parent)
		{
			// ResourceManager.GetString returns null for an unknown key, which is why the next
			// line checks for it.
			Label = global::Detour.Properties.Resources.ResourceManager.GetString(labelResource,global::Detour.Properties.Resources.Culture);
			if (Label == null) throw new Exception("Nonexistant label resource: " + labelResource);
			TheFont = DetourBase.Gm.Font22;
			Vector2 v = Detour.MeasureStringSafe(TheFont, Label);
			labelWidth = (int)v.X;
			// Field initialisers run before this body, so MinWidth is 500 here; a 120-pixel label
			// gives Width = max(120, 500) = 500.
			Width = Math.Max((int)v.X, MinWidth);
			labelHeight = (int)v.Y;
			EventHandler = null;
			this.ScreenTarget = null;
		}

		/// <summary>
		/// asImageButton only selects this overload; its value is never read.
		/// </summary>
		public TextButtonComponent(ScreenComponent parent, 
			bool asImageButton, string labelResource,int width, int height) : 
			base(parent,"GUI\\button_background",width,height)
		{
			// Centred because the label sits over the loaded background texture, not at its
			// corner.
			this.TextAlignment = LocationMethodEnum.Centered;
			Label = global::Detour.Properties.Resources.ResourceManager.GetString(labelResource, global::Detour.Properties.Resources.Culture);
			if (Label == null) throw new Exception("Nonexistant label resource: " + labelResource);
			TheFont = DetourBase.Gm.Font22;
			Vector2 v = Detour.MeasureStringSafe(TheFont, Label);
			labelWidth = (int)v.X;
			// Replaces the texture width that the base constructor set, but Height is left at the
			// texture height.
			Width = Math.Max((int)v.X, MinWidth);
			labelHeight = (int)v.Y;
			EventHandler = null;
			this.ScreenTarget = null;
		}

		/// <summary>
		/// litteralLabel only selects this overload and is never read; labelText goes to
		/// MeasureStringSafe unchecked, even when it is null.
		/// </summary>
		public TextButtonComponent(ScreenComponent parent, string labelText,bool litteralLabel) : base(parent)
		{
			Label = labelText;
			TheFont = DetourBase.Gm.Font22;
			Vector2 v = Detour.MeasureStringSafe(TheFont, Label);
			labelWidth = (int)v.X;
			Width = Math.Max((int)v.X, MinWidth);
			labelHeight = (int)v.Y;
			EventHandler = null;
			this.ScreenTarget = null;
		}

		/// <summary>
		/// XResource's result gets the same null check, but the exception names only labelResource,
		/// not labelResourcePC.
		/// </summary>
		public TextButtonComponent(ScreenComponent parent, string labelResource,string labelResourcePC, ClickHandler h) : base(parent)
		{
			Label = XResource(labelResource, labelResourcePC);
			if (Label == null) throw new Exception("Nonexistant label resource: " + labelResource);
			TheFont = DetourBase.Gm.Font22;
			Vector2 v = Detour.MeasureStringSafe(TheFont, Label);
			labelWidth = (int)v.X;
			Width = Math.Max((int)v.X, MinWidth);
			labelHeight = (int)v.Y;
			EventHandler = h;
			this.ScreenTarget = null;
		}

		public TextButtonComponent(ScreenComponent parent, string labelResource, ClickHandler h) : base(parent)
		{
			Label = global::Detour.Properties.Resources.ResourceManager.GetString(labelResource,global::Detour.Properties.Resources.Culture);
			if (Label == null) throw new Exception("Nonexistant label resource: " + labelResource);
			TheFont = DetourBase.Gm.Font22;
			Vector2 v = Detour.MeasureStringSafe(TheFont, Label);
			labelWidth = (int)v.X;
			Width = Math.Max((int)v.X, MinWidth);
			labelHeight = (int)v.Y;
			EventHandler = h;
			this.ScreenTarget = null;
		}

		/// <summary>
		/// Background texture size is replaced by Width = max(label, MinWidth), while the height
		/// stays the texture's.
		/// </summary>
		public TextButtonComponent(ScreenComponent parent, string labelResource,
			bool asImageButton, ClickHandler h) : 
			base(parent, "GUI\\button_background", 248, 41)
		{
			// The 248 and 41 passed to the base are replaced there by the background texture's own
			// size.
			Label = global::Detour.Properties.Resources.ResourceManager.GetString(labelResource, global::Detour.Properties.Resources.Culture);
			if(Label == null) throw new Exception("Nonexistant label resource: " + labelResource);
			
			this.TextAlignment = LocationMethodEnum.Centered;
			TheFont = DetourBase.Gm.Font22;
			Vector2 v = Detour.MeasureStringSafe(TheFont, Label);
			labelWidth = (int)v.X;
			Width = Math.Max((int)v.X, MinWidth);
			labelHeight = (int)v.Y;
			EventHandler = h;
			this.ScreenTarget = null;
		}

		public TextButtonComponent(ScreenComponent parent, string labelText,
			ClickHandler h, bool litteralLabel) : base(parent)
		{
			Label = labelText;
			TheFont = DetourBase.Gm.Font22;
			Vector2 v = Detour.MeasureStringSafe(TheFont, Label);
			labelWidth = (int)v.X;
			Width = Math.Max((int)v.X, MinWidth);
			labelHeight = (int)v.Y;
			EventHandler = h;
			this.ScreenTarget = null;
		}
		/// <summary>
		/// Same as the resource-key overload, but also stores a screen target.
		/// </summary>
		public TextButtonComponent(ScreenComponent parent, string labelResource,
			ClickHandler h,ScreenBase target) : base(parent)
		{
			Label = global::Detour.Properties.Resources.ResourceManager.GetString(labelResource, global::Detour.Properties.Resources.Culture);
			if (Label == null) throw new Exception("Nonexistant label resource: " + labelResource);
			TheFont = DetourBase.Gm.Font22;
			Vector2 v = Detour.MeasureStringSafe(TheFont, Label);
			labelWidth = (int)v.X;
			Width = Math.Max((int)v.X, MinWidth);
			labelHeight = (int)v.Y;
			EventHandler = h;
			this.ScreenTarget = target;
		}

		public TextButtonComponent(ScreenComponent parent, string labelResource,
			bool asImageButton, ClickHandler h,ScreenBase target) : 
			base(parent, "GUI\\button_background", 248, 41)
		{
			Label = global::Detour.Properties.Resources.ResourceManager.GetString(labelResource, global::Detour.Properties.Resources.Culture);
			// Here the alignment is set before the null check; if the check throws, the object is
			// never used, so the order makes no difference.
			this.TextAlignment = LocationMethodEnum.Centered;
			if(Label == null) throw new Exception("Nonexistant label resource: " + labelResource);
			TheFont = DetourBase.Gm.Font22;
			Vector2 v = Detour.MeasureStringSafe(TheFont, Label);
			labelWidth = (int)v.X;
			Width = Math.Max((int)v.X, MinWidth);
			labelHeight = (int)v.Y;
			EventHandler = h;
			this.ScreenTarget = target;
		}

		public TextButtonComponent(ScreenComponent parent, string labelText,
			ClickHandler h, ScreenBase target,bool litteralLabel) : base(parent)
		{
			// Literal label with no null check; EventHandler is set before measuring, which does
			// not change the result.
			Label = labelText;
			TheFont = DetourBase.Gm.Font22;
			EventHandler = h;
			Vector2 v = Detour.MeasureStringSafe(TheFont, Label);
			labelWidth = (int)v.X;
			Width = Math.Max((int)v.X, MinWidth);
			labelHeight = (int)v.Y;
			this.ScreenTarget = target;
		}

		/// <summary>
		/// MinWidth on its own has no effect until Width is recomputed here.
		/// </summary>
		public void SetMinWidth(int mw)
		{
			// Only Width is recomputed; Height and labelHeight stay as they were.
			MinWidth = mw;
			Vector2 v = Detour.MeasureStringSafe(TheFont, Label);
			labelWidth = (int)v.X;
			Width = Math.Max((int)v.X, MinWidth);
		}

		public virtual void SetLabelLitteral(string s)
		{
			this.Label = s;
			// If measuring fails, estimates width as length times the width of "M"; Width is left
			// unchanged in that case.
			try
			{
				Vector2 v = Detour.MeasureStringSafe(TheFont, Label);
				labelWidth = (int)v.X;
				Width = Math.Max((int)v.X, MinWidth);
                
                labelHeight = (int)v.Y;
			}
			catch
			{
                // With a 10-character label and an "M" 18 pixels wide, the estimate is 180.
                labelWidth = (int)(s.Length * TheFont.MeasureString("M").X);
                // The fixed fallback height matches the field's starting value.
                labelHeight = 30;
			}
		}

		/// <summary>
		/// No null check here, unlike the constructors, so a missing key reaches MeasureStringSafe
		/// as null.
		/// </summary>
		public virtual void SetLabelResourceKey(string k)
		{
			// Unlike the constructors, a missing key does not throw here.
			Label = global::Detour.Properties.Resources.ResourceManager.GetString(k, global::Detour.Properties.Resources.Culture);
			Vector2 v = Detour.MeasureStringSafe(TheFont, Label);
			labelWidth = (int)v.X;
			Width = Math.Max((int)v.X, MinWidth);
			labelHeight = (int)v.Y;
		}

		public override string ToString()
		{
			return "Text Button: " + Label;
		}

		public override void Update(bool idle)
		{
			// Only forwards to the base; hover and click handling live in ClickableComponent.
			base.Update(idle);
		}

		public override void GotFocus()
		{
			base.GotFocus();
		}

		public override void Draw(bool idle)
		{
			// Base draws background and focus glow first so the label lands on top.
			base.Draw(idle);
			// Colour and font are worked out on each frame, so state changes between frames show
			// at once.
			Color c = ComputeColor(InvertTextColor);
			SpriteFont f = ComputeFont();

			if(TextAlignment == LocationMethodEnum.Centered)
			{
				// Centres by halves using integer division: Width 500, labelWidth 121 gives offset
				// 250 - 60 = 190.
				DetourBase.Gm.DrawStringInCurrentBatch(Dc, f, AbsoluteX + Width / 2 - labelWidth / 2, AbsoluteY + Height / 2 - labelHeight / 2, c, Label);
			}
			else
			{
				// In the non-centred case, Width, Height and the measured label size are not used,
				// so a label wider than the button runs past its edge.
				DetourBase.Gm.DrawStringInCurrentBatch(Dc, f, AbsoluteX, AbsoluteY, c, Label);
			}
		}
	}
}
