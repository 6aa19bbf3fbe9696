/*
 * A clickable toggle that draws a text label and a checked or unchecked image side by side. Each
 * fire flips TheValue before the change handler is called. Both constructors set the label, one by
 * looking up a resource key and one from literal text, and then load the two textures if they are
 * missing. Layout measures the label so that Draw can place the box just past the text when the
 * label is on the left.
 */
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Detour.ScreenComponents
{
	public class CheckboxComponent : ClickableComponent
	{
		/// <summary>
		/// Pixel spacing between the label and the box image.
		/// </summary>
		public int Gap = 3;

		public bool CheckBoxOnLeft = true;

        public bool LabelOnLeft;
        public string Label;
        public Vector2 LabelSize;
        public bool TheValue;
        public Texture2D CheckboxChecked;
        public Texture2D CheckboxUnChecked;
		
		public CheckboxComponent(ScreenComponent parent, string labelResourceKey,
			ClickHandler changeHandler) :
			base(parent, changeHandler, 0, 0)
		{
			Label = global::Detour.Properties.Resources.ResourceManager.GetString(labelResourceKey,global::Detour.Properties.Resources.Culture);
			EnsureTextures();
		}

		public void EnsureTextures()
		{
			// Only the checked texture is tested, because both textures are always loaded
			// together.
			if(CheckboxChecked == null)
			{
				CheckboxChecked = DetourBase.Gm.Content.Load<Texture2D>("GUI\\checkbox_yes");
				CheckboxUnChecked = DetourBase.Gm.Content.Load<Texture2D>("GUI\\checkbox_no");
			}
		}

		/// <summary>
		/// The extra bool separates this overload from the resource-key constructor, which has the
		/// same first three parameters; its value is not read.
		/// </summary>
		public CheckboxComponent(ScreenComponent parent, string litteralLabel,
			ClickHandler changeHandler, bool litteralLabelFlag) :
			base(parent, changeHandler, 0, 0)
		{
			Label = litteralLabel;
			EnsureTextures();
		}

		public override string ToString()
		{
			return "Checkbox: " + Label  + " " + this.TheValue;
		}

		public override void Layout()
		{
			// The measured width is used in Draw only when LabelOnLeft is set.
			LabelSize = Detour.MeasureStringSafe(TheFont, Label);

			base.Layout();
		}

		public override void Fire(Player p)
		{
			// The value is flipped before base.Fire, so the handler already sees the new state.
			TheValue = !TheValue;
			DetourBase.Gm.PlayGlobalSfx("menu_click");
			base.Fire(p);
		}

        public override void Update(bool idle)
        {
            base.Update(idle);
            

        }

		public override void Draw(bool idle)
		{
			Color c = ComputeColor(false);
			SpriteFont f = ComputeFont();

			if(LabelOnLeft)
			{
                DetourBase.Gm.DrawStringInCurrentBatch(Dc, f, AbsoluteX, AbsoluteY, Label);
                // The box starts after the label plus Gap; for example, a label 120 wide with Gap
                // 3 puts the box at AbsoluteX + 123.
                if(TheValue)
                    DetourBase.Sd.Draw(Dc, CheckboxChecked,
                        new Vector2(this.AbsoluteX + (int)LabelSize.X + Gap, this.AbsoluteY), c);
                else
                    DetourBase.Sd.Draw(Dc, CheckboxUnChecked,
                        new Vector2(this.AbsoluteX + (int)LabelSize.X + Gap, this.AbsoluteY), c);
			}
			else
			{
				if (TheValue)
				{
					DetourBase.Sd.Draw(Dc, CheckboxChecked,
						new Vector2(this.AbsoluteX, this.AbsoluteY), c);
				}
				else
				{
					DetourBase.Sd.Draw(Dc, CheckboxUnChecked,
						new Vector2(this.AbsoluteX, this.AbsoluteY), c);
				}
				// The label offset always uses the checked texture's width, whichever image was
				// drawn.
				DetourBase.Gm.DrawStringInCurrentBatch(Dc, f, this.AbsoluteX + CheckboxChecked.Width + Gap, AbsoluteY, Label);

			}
			base.Draw(idle);

		}
	}
}
