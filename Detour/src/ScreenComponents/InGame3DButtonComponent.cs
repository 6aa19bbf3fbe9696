/*
 * Draws a menu button as a box holding a spinning 3D model. Draw picks tints from affordability,
 * active state, flashing and a red-out flag, then draws the box. It ends the default sprite batch,
 * hands the model to DetourModel, and restarts the batch. The spin angle grows only while the
 * button has focus and the game is not hard paused, and hover follows Active.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Detour.Graphics;

using Bitmap = System.Drawing.Bitmap;
using Color = Microsoft.Xna.Framework.Graphics.Color;

namespace Detour.ScreenComponents {
    public class InGame3DButtonComponent : InGameIconButtonComponent {
        int ModelId;

        public Matrix WorldMatrix;
        private float rot = 0.7f;

        /// <summary>
        /// Translation is applied before scaling, so the model origin lands at y = -50 * 2.1 =
        /// -105.
        /// </summary>
        Matrix DefaultWorldMatrix = Matrix.CreateTranslation(0, -50, 0) * Matrix.CreateScale(2.1f);
        

        public InGame3DButtonComponent(ScreenComponent parent, int modelId, ClickHandler clickHandler)
            : base(parent, clickHandler) {
            ModelId = modelId;
            WorldMatrix = DefaultWorldMatrix;
        }


        public override void Update(bool idle) {
            base.Update(idle);
        }
        public override void Draw(bool idle) {
            Color colorVal = Color.White;
            Color boxColor = Color.White;

            // Greys when a cost delegate exists and returns more than the local gamer's coins,
            // e.g. 40 coins against a cost of 50.
            if (MoneyNeededDelegate != null && Gm.ALocalGamer.Coins < MoneyNeededDelegate(Gm.ALocalGamer)) {
                colorVal = new Color(.3f, .3f, .3f);
                boxColor = new Color(.3f, .3f, .3f);
            }
            if (!Active) {
                colorVal = ColorUtil.Blend(colorVal, Color.Black, 0.75f);
            }
            if(FlashMe) {
                // Alpha swings between 0.30 and 1.00 around 0.65, following a sine of the seconds
                // since blinkTimerBase.
                boxColor = new Color( new Vector4(1, 1, 1, 0.65f + (float)(Math.Sin((Detour.Gt.TotalGameTime.TotalSeconds - blinkTimerBase) * Detour.FlashMultiplier))*0.35f));
            }
            if(RedOut) {
                boxColor = Color.Red;
                colorVal = Color.Red;
            }
            Sd.Draw(Dc, ItemBox, AbsoluteRect, boxColor);
            // The model is drawn outside the sprite batch, so the batch must be restarted before
            // the cooldown, lock and focus overlays below.
            Gm.EndDrawDefault();
            DrawRotationModelIcon(AbsoluteX, AbsoluteY, colorVal);
            Gm.BeginDrawDefault("Icon menu item");

            DrawCooldownIf();
            DrawLockIf();

            if (HasFocus)
                Sd.Draw(Dc, ItemBoxSelected, AbsoluteRect, ComputeColor(false));

            DrawHotKeyTipIf();
        }
        
        public void DrawRotationModelIcon(int x, int y, Color highlightColor) {
            
            if (HasFocus && !Gm.IsGameHardPaused) {
                rot += DeltaT;
            }
                
            DetourModel.DrawRotationModelIcon(ModelId, ref WorldMatrix, Dc.ToPixelsX(x), Dc.ToPixelsY(y), (int)(Width*Dc.Scale), (int)(Height*Dc.Scale), rot, highlightColor);
        }
        


        public override bool CanTakeHover() {
            return Active;
        }
    }
}
