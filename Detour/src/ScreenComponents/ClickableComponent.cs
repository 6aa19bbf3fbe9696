/*
 * Base for focusable, clickable screen components: it turns GUI events into a Fire call on
 * EventHandler and picks text colour, font and a focus highlight from focus, hover and active
 * state. TakeGUIEvent gives focus on an action press inside the rectangle. A click or action press
 * while focused picks the acting player, starts PostClickTimer, fires, and makes all players wait
 * for buttons to clear. Update counts the timer down and drops focus and hover while the component
 * is inactive. Subclasses draw themselves and then call Draw here for the highlight.
 */
using System;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Detour.Screens;

namespace Detour.ScreenComponents
{
	public class ClickableComponent : ScreenComponent
	{

		public enum ClickStateType
		{
			Normal,
			Hover,
			Depressed,
			PostClick,
			Disabled
		}

		public ClickableComponent(ScreenComponent parent, int width, int height) : 
			base(parent,width,height)
		{
		}

		public ClickableComponent(ScreenComponent parent, ClickHandler clickCallback, int width, int height) :
			base(parent, width, height)
		{
			EventHandler = clickCallback;
		}

		/// <summary>
		/// This field is static, so every laid-out instance's Update adds DeltaT to the same
		/// counter, and any GotFocus resets it.
		/// </summary>
		public static float PulseCounter = 0;

		public ClickHandler EventHandler;
		public ClickHandler GotFocusHandler;
		public ClickHandler LostFocusHandler;
		public ScreenBase ScreenTarget;

		public Texture2D FocusTexture;
		public static Texture2D TeamMarkerTexture;
		public Color TheColor = Color.DarkGray;
		public SpriteFont TheFont = DetourBase.Gm.Font22;
		public float PostClickTimer;
		/// <summary>
		/// How long the post-click state lasts, in the same units as DeltaT.
		/// </summary>
		public float PostClickDurration = 0.25f;

		public virtual void SetupDefaultFocusTexture()
		{
			if(TeamMarkerTexture == null) TeamMarkerTexture = DetourBase.Gm.Content.Load<Texture2D>("GUI\\teammarkerglow");
			FocusTexture = TeamMarkerTexture;
		}

		public float GetPulseColorValue()
		{
			// The result swings between 0.6 and 1.0 around a centre of 0.8.
			return 0.8f + (float)Math.Sin((Detour.Gt.TotalGameTime.TotalSeconds - blinkTimerBase) * Detour.FlashMultiplier) * 0.2f;
		}

		public void SetToolTip(string resourceKey)
		{
			Tooltip = global::Detour.Properties.Resources.ResourceManager.GetString(resourceKey,global::Detour.Properties.Resources.Culture);
		}
		public void SetToolTip(string resourceKey,string resourceKeyPC)
		{
			Tooltip = XResource(resourceKey, resourceKeyPC);
		}

		public override bool CanTakeFocus()
		{
			return Active;
		}
		public override bool CanTakeHover()
		{
			return Active;
		}

		public override void Layout()
		{
			base.Layout();
		}

		public override bool TakeGUIEvent(GUIEvent e)
		{
			if (!Active) return false;

			// Focus is granted before the HasFocus check, so the same action press that focuses
			// the component also fires it.
			if (AbsoluteRect.Contains(e.MouseX, e.MouseY) && IsClickTakesFocus && !HasFocus)
			{
				if (e.Code == GUIEventCode.ActionPressed) HasFocus = true;
			}

			if (HasFocus)
			{
				// The default is the local gamer; it is replaced by the last player in the list
				// who is holding MenuAction.
				Player p = DetourBase.Gm.ALocalGamer;

				if (e.Code == GUIEventCode.LeftMouseClick || e.Code == GUIEventCode.ActionPressed)
				{
					for (int i = 0; i < DetourBase.Gm.Players.Count; i++)
					{
						if (DetourBase.Gm.Players[i].IsPressed(KeyBinding.BindingCode.MenuAction))
						{
							p = DetourBase.Gm.Players[i];
						}
					}
					// The timer is set before Fire, so anything read during or after the handler
					// already sees the post-click state.
					PostClickTimer = PostClickDurration;
					Fire(p);
					// Mouse-button waiting applies only to an action press from an owning player
					// whose last input was the mouse; every other case waits on controller
					// buttons.
					if(e.Code == GUIEventCode.ActionPressed && this.OwnerPlayer != null && OwnerPlayer.LastActionWasMouse)
					{
						DetourBase.Gm.ForceAllPlayersToWaitForClearMouseButtons();
					}
					else
					{
						DetourBase.Gm.ForceAllPlayersToWaitForClearControllerButtons();
					}
				}
			}

			return base.TakeGUIEvent(e);
		}

		public override void Update(bool idle)
		{

			// Until layout is valid, nothing advances, including the shared pulse and the
			// post-click timer.
			if (!_layoutIsValid)
			{
				return;
			}

			PulseCounter += DetourBase.DeltaT;

			if (!Active)
			{
				this.HasFocus = false;
				this.HasHover = false;
			}

			if (PostClickTimer > 0)
			{
				PostClickTimer -= DetourBase.DeltaT;
				// Clamping to exactly zero keeps the "> 0" post-click tests false once the time
				// has run out.
				if (PostClickTimer <= 0f) PostClickTimer = 0;
			}

			base.Update(idle);
		}

		public bool IsMouseHover
		{
			get
			{
				return HasHover;
			}
		}

		public override void Draw(bool idle)
		{
			if(FocusTexture != null)
			{
				// Focus always highlights; hover highlights only when IsHoverHighlights is set.
				if(HasFocus || IsHoverHighlights && HasHover)
				{
					DetourBase.Sd.Draw(Dc, FocusTexture, AbsoluteRect, new Color(1f, 1f, 1f, 0.8f));
				}
			}

			base.Draw(idle);
		}

		public override void GotFocus()
		{
			// GotFocusHandler runs only if the component was not already hovered when focus
			// arrived; HasHover is then forced true.
			bool wasNotHovering = !this.HasHover;

			
			base.GotFocus();

			this.HasHover = true;
			PulseCounter = 0;
			if (GotFocusHandler != null)
			{
				if(wasNotHovering)
				{
					GotFocusHandler(this, null, null);
				}
			}
		}

		public override void LostFocus()
		{
			// LostFocusHandler runs only if the component actually had focus before the flags were
			// cleared.
			bool wasFocused = this.HasFocus;

			this.HasFocus = false;
			this.HasHover = false;

			base.LostFocus();
			if (LostFocusHandler != null)
			{
				if(wasFocused)
				{
					LostFocusHandler(this, null, null);
				}
			}
		}

		/// <summary>
		/// With focus, the colour is a pulsing grey; for example, t = 0.9 becomes 0.1 when
		/// inverted. An inactive component gets fixed greys, and an active one gets TheColor or its
		/// channel inverse, so DarkGray (169) becomes 86.
		/// </summary>
		public virtual Color ComputeColor(bool invertColors)
		{
			if (HasFocus)
			{
				float t = GetPulseColorValue();
				if (invertColors) t = 1 - t;
				return new Color(t, t, t);
			}
			else
			{
				if (!Active)
				{
					if (invertColors)
					{
						return new Color(250, 250, 250);
					}
					else
					{
						return new Color(50, 50, 50);
					}
				}
				else
				{
					if (invertColors)
					{
						return new Color((byte)(255 - TheColor.R), (byte)(255 - TheColor.G), (byte)(255 - TheColor.B));
					}
					else
					{
						return TheColor;
					}
				}
			}

		}

		/// <summary>
		/// Only Font22 and Font24 have bold variants for focus; any other font is returned
		/// unchanged.
		/// </summary>
		public virtual SpriteFont ComputeFont()
		{
			if (HasFocus)
			{
				if (TheFont == DetourBase.Gm.Font22) return DetourBase.Gm.Font22Bold;
				else if (TheFont == DetourBase.Gm.Font24) return DetourBase.Gm.Font24Bold;
			}

			return TheFont;
		}

		/// <summary>
		/// The handler receives this component, the acting player and ScreenTarget.
		/// </summary>
		public virtual void Fire(Player p)
		{
			if (EventHandler != null)
			{
				EventHandler(this, p, ScreenTarget);
			}
		}
	}
}
