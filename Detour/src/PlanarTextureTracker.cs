/*
 * Fades one model in and out by how close the owner's look-at point is to a fixed world spot. The
 * model instance is created when the fade rises above zero and disposed when it falls to zero.
 * Update is called repeatedly: it computes alpha from distance, creates or frees the instance, and
 * can bob the model along MovementVector with a sine wave. Dispose frees any live instance.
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
	public class PlanarTextureTracker : DetourBase
	{
		private Player Owner;
		private int ModelId = -1;
		private float Scale;
		public float MovementScale;
		public Vector3 MovementVector;
		public float MovementRate = 6.28f;
		public float FarDist = 1300;
		public float NearDist = 200;
		public float Rotation;
		public float AlphaMax = 1.0f;
		public Color Tint = Color.White;

		/// <summary>
		/// WorldLocation places the model, while AlphaWorldLocation is the point whose distance
		/// drives the fade; the four-argument constructor sets both to the same spot.
		/// </summary>
		private Vector3 WorldLocation;
		private Vector3 AlphaWorldLocation;
		private DetourModel TheModelInstance;

		public PlanarTextureTracker(Player owner, int modelId, Vector3 worldLocation, float scale)
		{
			Owner = owner;
			ModelId = modelId;
			Scale = scale;
			AlphaWorldLocation = WorldLocation = worldLocation;

		}

		public PlanarTextureTracker(Player owner, int modelId, Vector3 worldLocation, Vector3 alphaWorldLocation, float scale)
		{
			Owner = owner;
			ModelId = modelId;
			Scale = scale;
			WorldLocation = worldLocation;
			AlphaWorldLocation = alphaWorldLocation;
		}

		public void Dispose()
		{
			if (TheModelInstance != null)
			{
				TheModelInstance.Dispose();
				TheModelInstance = null;
			}
		}

		public void Update()
		{
			float dist = (Owner.LookAtPoint - AlphaWorldLocation).Length();
			float alpha = 0.0f;

			if (dist < NearDist)
			{
				alpha = 1.0f;
			}
			else if (dist < FarDist)
			{
				// Linear fade between the two radii: with NearDist 200 and FarDist 1300, a
				// distance of 750 gives 1 - 550/1100 = 0.5.
				alpha = 1.0f - ((dist - NearDist)/(FarDist-NearDist));
			}

			if (alpha == 0)
			{
				if (TheModelInstance != null)
				{
					TheModelInstance.Dispose();
					TheModelInstance = null;
				}
			}
			else
			{
				if (TheModelInstance == null)
				{
					TheModelInstance = DetourModel.GetInstance(Owner.scene, ModelId);
					// Scale, rotation and tint are applied only when the instance is created, so
					// later changes to Scale, Rotation or Tint show only after the instance is
					// disposed and created again, unless MovementScale rebuilds World below.
					TheModelInstance.World = Matrix.CreateScale(Scale) * Matrix.CreateRotationY(Rotation) * Matrix.CreateTranslation(WorldLocation);
					TheModelInstance.TeamColor = Tint.ToVector3();
				}
				TheModelInstance.Alpha = alpha * AlphaMax;
				if (MovementScale != 0)
				{
					TheModelInstance.World = Matrix.CreateScale(Scale) * Matrix.CreateRotationY(Rotation) * Matrix.CreateTranslation(WorldLocation + MovementVector * MovementScale * (float)Math.Sin(Detour.Gt.TotalGameTime.TotalSeconds * MovementRate));
				}
			}
		}
	}
}
