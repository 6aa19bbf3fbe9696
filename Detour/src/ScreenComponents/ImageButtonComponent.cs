/*
 * A clickable button drawn as one texture chosen by state: hover, post-click, disabled or normal.
 * Only the normal image is loaded by the constructors, and loading it resizes the component to the
 * texture's size, overriding the width and height arguments. The other state textures are optional
 * and are loaded through setters. Draw uses the first state that applies and has a texture, then
 * calls the base for the focus highlight.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Detour.Screens;

namespace Detour.ScreenComponents
{
	public class ImageButtonComponent : ClickableComponent
	{
		public Texture2D TextureNormal;
		public Texture2D TextureHover;
		public Texture2D TextureDepressed;
		public Texture2D TexturePostClick;
		public Texture2D TextureDisabled;

		public string NormalTextureName;

		public ImageButtonComponent(ScreenComponent parent) : 
			base(parent, 0, 0)
		{
			// This constructor loads no texture and gives the component zero size; "none" is what
			// ToString reports.
			NormalTextureName = "none";
		}

		public ImageButtonComponent(ScreenComponent parent, string textureResourceNormal, 
			int width, int height) :
			base(parent, width, height)
		{
			// A null name skips loading, so the width and height arguments are kept.
			if(textureResourceNormal != null)
			{
				NormalTextureName = textureResourceNormal;
				this.TextureNormal = DetourBase.Gm.Content.Load<Texture2D>(textureResourceNormal);
				this.Width = this.TextureNormal.Width;
				this.Height = this.TextureNormal.Height;
			}
		}

		public ImageButtonComponent(ScreenComponent parent, 
			string textureResourceNormal,ClickHandler h,
			int width, int height) :
			base(parent, width, height)
		{
			// Unlike the constructor above, this one has no null check before loading.
			NormalTextureName = textureResourceNormal;
			this.TextureNormal = DetourBase.Gm.Content.Load<Texture2D>(textureResourceNormal);
			this.Width = this.TextureNormal.Width;
			this.Height = this.TextureNormal.Height;
			EventHandler = h;
		}

		public ImageButtonComponent(ScreenComponent parent,
			string textureResourceNormal, ClickHandler h,
			ScreenBase target,int width, int height) :
			base(parent, width, height)
		{
			NormalTextureName = textureResourceNormal;
			this.TextureNormal = DetourBase.Gm.Content.Load<Texture2D>(textureResourceNormal);
			this.Width = this.TextureNormal.Width;
			this.Height = this.TextureNormal.Height;
			EventHandler = h;
			this.ScreenTarget = target;
		}

		public override string ToString()
		{
			return "Texture: " + NormalTextureName;
		}

		public void SetHoverTexture(string resTag)
		{
			TextureHover = DetourBase.Gm.Content.Load<Texture2D>(resTag);
		}
		public void SetDepressedTexture(string  resTag)
		{
			TextureDepressed = DetourBase.Gm.Content.Load<Texture2D>(resTag);
		}
		public void SetDisabledTexture(string resTag)
		{
			TextureDisabled = DetourBase.Gm.Content.Load<Texture2D>(resTag);
		}
		public void SetPostClickTexture(string resTag)
		{
			TexturePostClick = DetourBase.Gm.Content.Load<Texture2D>(resTag);
		}
		public void SetNormalTexture(string resTag)
		{
			NormalTextureName = resTag;
			// Unlike the constructors, this does not resize the component to the new texture.
			TextureNormal = DetourBase.Gm.Content.Load<Texture2D>(resTag);
		}

		public override void Draw(bool idle)
		{
			Rectangle r = this.AbsoluteRect;
			
			// Hover takes priority over post-click, which takes priority over disabled; each is
			// skipped when its texture is missing.
			if (HasHover && TextureHover != null)
			{
				DetourBase.Sd.Draw(Dc, TextureHover, r, TheColor);
			}
			else if (PostClickTimer > 0 && TexturePostClick != null)
			{
				DetourBase.Sd.Draw(Dc, TexturePostClick, r, TheColor);
			}
			else if (!this.Active && TextureDisabled != null)
			{
				DetourBase.Sd.Draw(Dc, TextureDisabled, r, TheColor);
			}
			else if(TextureNormal != null)
			{
				if (this.Active)
				{
					DetourBase.Sd.Draw(Dc, TextureNormal, r, TheColor);
				}
				else
				{
					// An inactive button without a disabled texture draws the normal image in
					// TheColor blended with black at 0.6.
					DetourBase.Sd.Draw(Dc, TextureNormal, r,
						ColorUtil.Blend(Color.Black, TheColor, 0.6f));
				}
			}

			// The base draws the focus or hover highlight over the button image.
			base.Draw(idle);
		}
	}
}
