/*
 * A clickable component placed at 0,0 under its parent that loads one texture from content by tag
 * and takes that texture's width and height as its own size.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Detour.Screens;

namespace Detour.ScreenComponents
{
    public class InGameCategoryComponent : ClickableComponent
    {		
        Texture2D TextureNormal;

		public InGameCategoryComponent(ScreenComponent parent, string iconResTag)
			: base(parent, 0, 0)
		{
            TextureNormal = DetourBase.Gm.Content.Load<Texture2D>(iconResTag);
			this.Width = TextureNormal.Width;
			this.Height = TextureNormal.Height;
		}        
    }
}
