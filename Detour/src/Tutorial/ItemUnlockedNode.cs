/*
 * Shows an "item unlocked" panel during a tutorial. On entry it freezes the game unless it was
 * already frozen. While shown it draws a centred panel holding the item name and either a spinning
 * 3D model or a flat icon, and it holds the script until the menu action button is pressed. On
 * exit it thaws only if it did the freezing itself. The static IsShowing flag links the input
 * check in Predicate to the entry and exit hooks.
 */
using System;
using System.Text;
using Detour.Properties;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;

namespace Detour.Tutorial
{
    public class ItemUnlockedNode : Node
    {
        internal string IconName;
        internal string ItemName;
        /// <summary>
        /// A value of -1 means no model. The icon constructor leaves it at -1, so Draw takes the
        /// icon branch.
        /// </summary>
        internal int ItemModelId = -1;
        internal Matrix ItemMat;
        internal float ItemRot;

        /// <summary>
        /// Static, so every instance shares one flag.
        /// </summary>
        public static bool IsShowing;
        /// <summary>
        /// Records whether the game was already frozen on entry, so OnExit does not thaw a freeze
        /// owned by something else.
        /// </summary>
        bool WasFrozen;

        public ItemUnlockedNode(string itemNameResourceTag, int itemModelId, Matrix itemMat)
        {
            ItemModelId = itemModelId;
            ItemMat = itemMat;
            // ResourceManager.GetString returns null for an unknown tag, and the panel then has no
            // text.
            ItemName = global::Detour.Properties.Resources.ResourceManager.GetString(itemNameResourceTag, global::Detour.Properties.Resources.Culture);
        }

        public ItemUnlockedNode(string itemNameResourceTag, string itemNameResourceTagPC, int itemModelId, Matrix itemMat)
        {
            ItemModelId = itemModelId;
            ItemMat = itemMat;
            ItemName = XResource(itemNameResourceTag, itemNameResourceTagPC);
        }


        public ItemUnlockedNode(string itemNameResourceTag, string iconName)
        {
            IconName = iconName;
            ItemName = global::Detour.Properties.Resources.ResourceManager.GetString(itemNameResourceTag, global::Detour.Properties.Resources.Culture);
            
        }

        public override bool Predicate()
        {

            // Predicate both polls input and reports completion. Once the menu action is seen,
            // IsShowing clears, and this call and every later one returns true.
            if (Gm.ALocalGamer.IsPressed(KeyBinding.BindingCode.MenuAction))
            {
                Gm.ALocalGamer.ButtonLockoutTimer = 0.5f;
                IsShowing = false;
            }
            return !IsShowing;
        }

        public override void OnEnter()
        {
            IsShowing = true;
            WasFrozen = Gm.FreezeFlag;
            if (!Gm.FreezeFlag)
            {
                Gm.Freeze();
            }

        }

        public override void OnExit()
        {
            IsShowing = false;
            if (!WasFrozen)
            {
                Gm.Thaw();
            }


        }

        public override void Reset()
        {
            base.Reset();
        }

        public override void Draw()
        {
            // The rotation advances by 2 per second of DeltaT; a 50 ms frame adds 0.1.
            ItemRot += 2f * DeltaT;
            Texture2D img = global::Detour.Player.FactorySel;
            // This local Point hides the inherited p player property for the rest of Draw. It
            // holds the screen centre in pixels.
            Point p = new Point(Gm.ScreenRect.Width / 2, Gm.ScreenRect.Height / 2);
            // The panel image is centred on the screen. A 1280x720 screen with a 400x300 image
            // gives the rectangle (440, 210, 400, 300).
            Rectangle rectp = new Rectangle(p.X - img.Width / 2, p.Y - img.Height / 2, img.Width, img.Height);
            Rectangle rect = Gm.DrawContext.PixelsToVirtual(rectp);
            Gm.DrawContext.PixelsToVirtual(p);
            Sd.Draw(Gm.DrawContext, img, rect, Color.White);
            if (ItemModelId >= 0)
            {
                // A 64x64 item box is centred horizontally, with its top 150 px above the screen
                // centre.
                Sd.Draw(Gm.DrawContext, Gm.Content.Load<Texture2D>("GUI\\itembox"), Gm.DrawContext.PixelsToVirtual(new Rectangle(p.X - 32, p.Y - 150, 64, 64)), Color.White);
                // The model is drawn between its own End and Begin calls. Afterwards the default
                // batch is reopened so the name text below can still draw into it.
                Gm.EndDrawDefault();
                Gm.BeginDrawDefault("Unlocked Item");
                Graphics.DetourModel.DrawRotationModelIcon(ItemModelId, ref ItemMat, p.X-32, p.Y-150, 64, 64, ItemRot, Color.White);
                Gm.EndDrawDefault();
                Gm.BeginDrawDefault("after Unlocked Item");
            }
            else
                if (IconName != null)
                {
                    Sd.Draw(Gm.DrawContext, Gm.Content.Load<Texture2D>("GUI\\itembox"), Gm.DrawContext.PixelsToVirtual(new Rectangle(p.X - 32, p.Y - 150, 64, 64)), Color.White);
                    Sd.Draw(Gm.DrawContext, Gm.Content.Load<Texture2D>(IconName), Gm.DrawContext.PixelsToVirtual(new Rectangle(p.X - 32, p.Y - 150, 64, 64)), Color.White);

                }

            // The name starts 50 px in from the panel's left edge and 70 px above the screen
            // centre.
            Gm.DrawStringInCurrentBatch(Gm.DrawContext, Gm.TheStringDrawerFactorySelect, Gm.Font18, 
                Gm.DrawContext.PixelsToVirtualX(p.X - img.Width / 2 + 50),
                Gm.DrawContext.PixelsToVirtualY(p.Y - 70), ItemName);
        }
    }
}
