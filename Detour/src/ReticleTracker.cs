/*
 * Shows a translucent marker model above the player's focus tile. It appears while a given menu
 * item is selected, or while the focus tile matches a ground model (and an artifact, if one is
 * set) and is not foggy. Update, run repeatedly, decides visibility, advances the rotation and
 * sets alpha and tint from cooldown and from whether Coins covers BuildCost. On and Off create and
 * dispose the single model instance, so repeated calls do nothing extra.
 */
using System;
using PalmEngine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using PalmEngine.Rendering;
using PalmEngine.Particles;
using Microsoft.Xna.Framework.Audio;

using Detour.Graphics;
using Detour.ScreenComponents;
using Detour.Sfx;
using Detour.Screens;

namespace Detour
{
	public class ReticleTracker : DetourBase
	{
		private Player Owner = null;
		private int ModelId = -1;
		private float Rate = 1.0f;
		private float Scale;
		private int MenuItemId = -1;       // overides tile stuff
		private int TileModelId = -1;      // only works without above
		private int TileArtifactId = -1;   // only works without above
		private bool UseSin;
		private int VerticalOffset;
		private float BuildCost;
		private float rot;
		public Vector3 Tint;

		DetourModel Model1 = null;

		public float Alpha = 0.3f;
		public ReticleTracker(Player owner, int menuItemId, int tileModelId, int tileArtifactId, int modelId, float scale, float rate, bool useSin, int verticalOffset, float buildCost)
		{
			Owner = owner;
			MenuItemId = menuItemId;
			TileModelId = tileModelId;
			TileArtifactId = tileArtifactId;
			ModelId = modelId;
			Rate = rate;
			Scale = scale;
			UseSin = useSin;
			VerticalOffset = verticalOffset;
			BuildCost = buildCost;
		}

		public void On()
		{
			if (Model1 != null) { return; }

			Model1 = DetourModel.GetInstance(Owner.scene, ModelId);
			Model1.CastsShadows = false;
			Model1.Alpha = Alpha;
			// In tile mode the marker takes the focus tile tracker's colour, or white when there
			// are no trackers. In menu mode it is blue when the blueprint can be placed and red
			// otherwise, and a NullReferenceException there leaves the colour unset.
			if (MenuItemId == -1)
			{
				Model1.TeamColor = (Owner.TileTrackers == null) ? Color.White.ToVector3() : Owner.TileTrackers[Owner.FocusTile.BoardY][Owner.FocusTile.BoardX].TheColor;
			}
			else
			{
				try
				{
					Model1.TeamColor = Owner.TheBlueprint.CanBePlaced() ? Color.Blue.ToVector3() : Color.Red.ToVector3();
				}
				catch (NullReferenceException) {}
			}
		}

		public void Off()
		{
			if (Model1 == null) return;
			Model1.Dispose();
			Model1 = null;
		}
		public void Update()
		{
			if(Owner.IsAI) return;

			if(Detour.IsPostGame)
			{
				Off();
				return;


			}

			// See if we should be visible.
			if (MenuItemId != -1 && Owner.GetSelectedItemId() == MenuItemId)
			{
				// A matching menu selection wins, so the marker shows whatever the tile, fog or
				// ground model.
				On();	
			}
			else if (TileModelId == -1 ||
				(TileArtifactId != -1 && Owner.FocusTile.ArtifactModelId != TileArtifactId) ||
				(Owner.FocusTile.GroundModelId != TileModelId) ||
				Owner.TileTrackers == null || !Owner.IsNotFoggy(Owner.FocusTile))
			{
				Off();
				return;
			}
			else
			{
				On();
			}


			// Rotation time advances only in menu mode or when the focus tile is not under EMP
			// cooldown, so the marker freezes over an EMP-disabled tile.
			if (Owner.FocusTile.EmpCooldown <= 0 || MenuItemId != -1) rot += DeltaT;
			if (UseSin)
			{
			// With UseSin the angle swings between -3 and 3 radians at frequency Rate; otherwise
			// it spins steadily at Rate times rot. The marker sits 500 + VerticalOffset above the
			// tile and is shifted on Z by Sc.ScrollOffset.
			Model1.World = Matrix.CreateScale(Scale) * Matrix.CreateRotationY((float)Math.Sin(Rate * rot) * 3.0f) 
							* Matrix.CreateTranslation(Owner.FocusTile.LocationWorld + new Vector3(0, 500 + VerticalOffset, Sc.ScrollOffset));
			}
			else
			{
				Model1.World = Matrix.CreateScale(Scale) * Matrix.CreateRotationY(Rate * rot)
							* Matrix.CreateTranslation(Owner.FocusTile.LocationWorld + new Vector3(0, 500 + VerticalOffset, Sc.ScrollOffset));
			}

			var ic = Owner.VerticalCategoryIcons.FocusItem as InGameIconButtonComponent;
			// This overrides the alpha set in On every frame: 0.5 when the focused icon reports
			// IsCool in menu mode, otherwise 0.35, tinted red when Owner.Coins is below BuildCost.
			if (MenuItemId != -1 && ic != null && ic.IsCool)
			{
				Model1.Alpha = 0.5f;
				Model1.Tint = Color.White.ToVector3();
			}
			else if (BuildCost <= Owner.Coins)
			{
				Model1.Alpha = 0.35f;
				Model1.Tint = Color.White.ToVector3();
			}
			else
			{
				Model1.Alpha = 0.35f;
				Model1.Tint = Color.Red.ToVector3();
			}

		}
	}
}
