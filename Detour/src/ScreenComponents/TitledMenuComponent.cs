/*
 * Screen component that labels itself "Titled Menu: " when printed and lays out exactly as its
 * base component does.
 */
using Microsoft.Xna.Framework;

namespace Detour.ScreenComponents
{
	public class TitledMenuComponent : ScreenComponent
	{
		public TitledMenuComponent(ScreenComponent parent) : base(parent)
		{
		}

		public override string ToString()
		{
			return "Titled Menu: ";
		}

		public override void Layout()
		{
			base.Layout();
		}
	}
}
