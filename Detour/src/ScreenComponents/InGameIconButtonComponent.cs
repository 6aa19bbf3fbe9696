/*
 * Icon button for the in-game menu. It draws its icon over a shared item box frame, dimmed when
 * the local gamer cannot afford MoneyNeededDelegate's price, pulsing when FlashMe is set and red
 * when RedOut is set. It adds a cooldown overlay, a padlock and a hot key tip. The frame and lock
 * textures are static, loaded once and shared by every button. StartCooldown fills CooldownTimer,
 * Update counts it down each frame, and IsCool reports when it reaches zero.
 */
using Detour.NetFacade;
namespace Detour.ScreenComponents
{
    #region Using Directives

    using System;

    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;

    using PalmEngine;

    #endregion

    public class InGameIconButtonComponent : ClickableComponent
    {
        public Texture2D TextureNormal;
        public Texture2D TextureSelected;

        public static Texture2D ItemBox;
        public static Texture2D ItemBoxSelected;
        public static Texture2D LockedIcon;
        
        public bool FlashMe;
        public bool RedOut;
        public bool padlocked;

        /// <summary>
        /// Full cooldown length. The overlay divides by it, so its default is non-zero.
        /// </summary>
        public float CooldownTimeWhenClicked = 0.01f;
        public bool CanTakeHoverFlag;
        public bool HoverHighlights;

        public float CooldownTimer;
        public string HotKeyTip;

        /// <summary>
        /// When set, the button is dimmed whenever the local gamer's coins are below the amount
        /// this returns for that gamer.
        /// </summary>
        public TileBuildCost.BuildCostCalculator MoneyNeededDelegate;

        /// <summary>
        /// This constructor gives a fixed 64×64 size and no icon texture.
        /// </summary>
        public InGameIconButtonComponent(ScreenComponent parent, ScreenComponent.ClickHandler clickHandler): base(parent, 0, 0)
        {
            EnsureStaticTextures();
            Width = Height = 64;
            EventHandler = clickHandler;
            IsClickTakesFocus = true;
            IsHoverTakesFocus = false;
        }			// CTOR()

        private static void EnsureStaticTextures()
        {
            if (ItemBox == null)
            {
                ItemBox  = Content.Load<Texture2D>("GUI\\itembox");
                ItemBoxSelected = Content.Load<Texture2D>("GUI\\itembox_selected");
                LockedIcon = Content.Load<Texture2D>("GUI\\locked");
            }
        }
        

        /// <summary>
        /// Size follows the icon texture; a null load result throws.
        /// </summary>
        public InGameIconButtonComponent(ScreenComponent parent, String iconResTag, ScreenComponent.ClickHandler clickHandler): base(parent, 0, 0)
        {
            TextureNormal = Gm.Content.Load<Texture2D>(iconResTag);
			if ( TextureNormal == null )
			{
				throw new Exception("Unknown in game icon button texture resource, " + iconResTag);
			}
			
            Width = TextureNormal.Width;
            Height = TextureNormal.Height;
            EnsureStaticTextures();
            
            EventHandler = clickHandler;
            IsClickTakesFocus = true;
            IsHoverTakesFocus = false;
        }			// CTOR

        public override bool CanTakeHover()
        {
            return CanTakeHoverFlag;
        }			
        
        public void DrawHotKeyTipIf()
        {
            if (HotKeyTip == null)
            {
                return;
            }
            // The tip sits 15 pixels left of the right edge, or 25 for tips longer than one
            // character. A black copy one pixel down and right serves as its shadow.
            int xLoc = -15;
            if (HotKeyTip.Length > 1)
            {
                xLoc = -25;
            }
            Gm.DrawStringInCurrentBatch(Gm.Font12, AbsoluteRect.Right + xLoc + 1, AbsoluteY + 1, Color.Black, HotKeyTip);
            Gm.DrawStringInCurrentBatch(Gm.Font12, AbsoluteRect.Right + xLoc, AbsoluteY, Color.White, HotKeyTip);
        }			// DrawHotKeyTipIf()

        public override void Draw(bool idle)
        {
            Color itemBoxColor = Color.White;
			Color iconColor = Color.White;

            if (MoneyNeededDelegate != null && Gm.ALocalGamer.Coins < MoneyNeededDelegate(Gm.ALocalGamer))
            {
                itemBoxColor = new Color(0.3f, 0.3f, 0.3f);
                iconColor = new Color(0.3f, 0.3f, 0.3f);
            }

        	if (!Active)
        		itemBoxColor = ColorUtil.Blend(itemBoxColor, Color.Black, 0.75f);

            if (FlashMe)
            {
                // Icon alpha is 0.65 plus 0.35 times a sine, so it swings between 0.3 and 1.0.
                iconColor = new Color(new Vector4(1, 1, 1, 0.65f + (float)Math.Sin((Detour.Gt.TotalGameTime.TotalSeconds - blinkTimerBase) * Detour.FlashMultiplier) * 0.35f));
            }
            // Red overrides the dimmed and flashing colours because it is applied last.
            if (RedOut)
            {
            	iconColor = Color.Red;
                itemBoxColor = Color.Red;
            }

            // With a selected texture, focus replaces the icon. Without one, the item box is drawn
            // under the icon, and the selected frame goes on top after the cooldown and lock.
            if (HasFocus && TextureSelected != null)
            {
                Sd.Draw(Dc, TextureSelected, AbsoluteRect, iconColor);
            } else
            {
                if (TextureSelected == null)
                    Sd.Draw(Dc, ItemBox, AbsoluteRect, iconColor);
                Sd.Draw(Dc, TextureNormal, AbsoluteRect, iconColor);
            }
            DrawCooldownIf();
            DrawLockIf();
            if (HasFocus && TextureSelected == null)
            {
				Sd.Draw(Dc, ItemBoxSelected, AbsoluteRect, ComputeColor(false));
			}
			
			DrawHotKeyTipIf();
        }			// Draw()

        public void DrawCooldownIf()
        {
            if (CooldownTimer > 0)
            {
                // Fraction of the cooldown left; 2.5 seconds remaining out of 10 gives 0.25.
                float coolDownPercent = CooldownTimer/CooldownTimeWhenClicked;
                Screens.CooldownDecorator.Draw(AbsoluteRect, coolDownPercent);
            }
        }			// DrawCooldownIf()

        public void StartCooldown()
        {
            CooldownTimer = CooldownTimeWhenClicked;
        }			// StartCooldown()

        public bool IsCool
        {
            get { return CooldownTimer <= 0; }
        }			

        public void DrawLockIf()
        {
            // Locked either explicitly or when ClientInt, read as a menu item id, is in the local
            // gamer's excluded actions.
            if (padlocked || Gm.ALocalGamer.ExcludedActions.Contains((Player.MenuItemId)ClientInt))
            {
                Sd.Draw(Gm.DrawContext, LockedIcon, AbsoluteRect, Color.White);
            }       
        }			// DrawLockIf()
        
        public override void Update(bool idle)
        {
            if (CooldownTimer > 0)
            {
                // Counts down by the frame time and clamps at zero, so IsCool turns true.
                CooldownTimer -= DeltaT;
                if (CooldownTimer < 0)
                {
                    CooldownTimer = 0;
                }
            }
            base.Update(idle);
        }			// Update()

		public void ChangeIconImage(String resourceTag)
		{
            TextureNormal = Gm.Content.Load<Texture2D>(resourceTag);
		}			// ChangeIconImage()
    }			// class InGameIconButtonComponent
}			// namespace Detour.ScreenComponents
