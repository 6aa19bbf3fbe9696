using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using PalmEngine.Particles;

namespace PalmEngine.Rendering
{
	/// <summary>
	/// Dit is de baseklasse voor 'een object in de world'. Subclasses implementeren bijvoorbeeld een mesh.
	/// </summary>
    public class ModelInstance : IDisposable
    {
		#region members

        /// <summary>
        /// Counter shared by all instances, handing each instance with a LocalLight its own suffix
        /// in HashKey so it never batches with another.
        /// </summary>
        static int localLightUniqueUid = 0;

		/// <summary>
		/// Teamkleur voor het tekenen van bijvoorbeeld voertuigen.
		/// 
		/// N.B. Als de waarde wordt aangepast moet ModelEqualChanged worden aangeroepen.
		/// </summary>
		public Color DrawingTeamColor = Color.White; // the teamcolor while drawing

		#region modelinstance specific
		public bool DebuggerFlag = false;

		/// <summary>
		/// Of de ModelInstance is verwijderd of niet.
		/// </summary>
		public bool dead = false;

		/// <summary>
		/// Reference comparison only.
		/// </summary>
		public bool IsModel(Model m)
		{
			return m == model;
		}

		private Model _model;

        /// <summary>
        /// Het model van deze instance.
        /// </summary>
        public Model model
        {
            get { return _model; }
            set { _model = value; }
        }


		/// <summary>
		/// Returns a copy, so changes to the returned array do not touch lightList.
		/// </summary>
		public Light[] Lights { get { return lightList.ToArray(); } }

		internal List<Light> lightList = new List<Light>(0);

		/// <summary>
		/// Eigen lichtbron van deze instance, of null.
		/// </summary>
		public Light LocalLight;
		
		/// <summary>
		/// De world-matrix; een goede beginwaarde is Matrix.Identity.
		/// </summary>
        internal Matrix world = Matrix.Identity;

		/// <summary>
		/// De transformatie van deze ModelInstance in de wereld.
		/// </summary>
        public Matrix World
        {
            get { return world; }
            set
            {
                // Unchanged matrices skip the work below, which includes marking the scene's
                // instance list as changed.
                if (world != value)
				{
					// Ignore instance transformations for dead instances
					if (dead) return;

					world = value;
                    // model must be non-null here; this throws once Dispose has cleared it, but
                    // dead instances already return above.
                    BoundingSphere = model.BoundingSphere.Transform(world);
					// Loops over model.ParticleEffects.Length, so emitters must be at least that
					// long.
					if (emitters != null)
						for (int i = 0; i < model.ParticleEffects.Length; i++)
							if (emitters[i] != null)
								emitters[i].World = world;

					// Lights are stored relative to the model (CreationPosition) and are moved
					// into world space again on every change.
					for (int i = 0; i < lightList.Count; i++)
						lightList[i].Position = Vector3.Transform(lightList[i].CreationPosition, world);


					// Tells the batch this instance belongs to that its transforms must be
					// uploaded again.
					if (instanceList != null)
						instanceList.WorldInstancesChanged();
                }
            }
        }

		internal Scene.InstanceList instanceList = null;

		// Emitters
		internal Emitter[] emitters = null;
		public Model BaseModel { get { return model; } }

		/// <summary>
		/// Schakel de particle-emitters met de gegeven namen aan of uit.
		/// </summary>
		/// <param name="enabled">Of de particle-effects moeten worden aangezet of uitgezet</param>
		/// <param name="names">Namen van de particle-effects</param>
		public void SetParticlesEmission(bool enabled, params string[] names)
		{
			if (emitters == null)
				return;

			// emitters[i] must line up with model.ParticleEffects[i]; names that match no effect
			// are ignored.
			for (int i = 0; i < emitters.Length; i++)
				for (int j = 0; j < names.Length; j++)
					if (model.ParticleEffects[i].Settings.Name == names[j])
					{
						// Only the missing emitters are created and only the existing ones
						// disposed, so repeated calls do nothing extra.
						if (enabled && emitters[i] == null)
							emitters[i] = 
								model.ParticleEffects[i].CreateEmitter<SprayEmitter>(World);
						else if (!enabled && emitters[i] != null)
						{
							emitters[i].Dispose();
							emitters[i] = null;
						}
					}
		}

		/// <summary>
		/// Schakel particles aan/uit, als het model er daarmee is voorzien.
		/// </summary>
		/// <param name="enabled"></param>
		public void SetParticleEmission(bool enabled)
		{
			// Emitters are created at the current World and from then on follow changes through
			// the World setter.
			if (emitters == null || model == null)
				return;

			for (int i = 0; i < emitters.Length; i++)
				if (enabled && emitters[i] == null)
					emitters[i] =
						model.ParticleEffects[i].CreateEmitter<SprayEmitter>(World);
				else if (!enabled && emitters[i] != null)
				{
					emitters[i].Dispose();
					emitters[i] = null;
				}
		}

		/// <summary>
		/// De te tekenen ModelPart.
		/// </summary>
		internal int modelPart = -1;

		/// <summary>
		/// De te tekenen ModelPart.
		/// </summary>
        public int ModelPart
        {
            get
            {
                return modelPart;
            }
            set
            {
                // A new part can change which batch the instance belongs to, so it has to be
                // regrouped.
                if (modelPart != value)
                {
                    modelPart = value;
                    ModelEqualChanged();
                }
            }
        }

		#endregion


		public BoundingSphere BoundingSphere;

		/// <summary>
		/// Of de ModelInstance is veranderd zodat deze mogelijk niet meer in
		/// dezelfde batch past als eerder het geval was (zie IsEqual).
		/// </summary>
		internal bool modelEqualChanged = false;

		/// <summary>
		/// Scene to which this instance belongs
		/// </summary>
		protected internal Scene scene = null;

		#endregion

		#region methods

		/// <summary>
		/// Verwijdert de instance met zijn lichtbronnen en particles uit de Scene.
		/// </summary>
		public virtual void Dispose()
		{
			// Repeated Dispose calls are ignored; the fields cleared below would otherwise cause
			// null dereferences.
			if (dead) return;

			// Lights come out of the scene before the instance, and particles before scene is
			// cleared, because both need scene.
			for (int i = 0; i < lightList.Count; i++)
				scene.RemoveLight(lightList[i]);
			lightList.Clear();

			SetParticleEmission(false);
			scene.RemoveInstance(this);

			_model = null;
			instanceList = null;
			scene = null;
			dead = true;
		}

		/// <summary>
		/// Dit wordt aangeroepen wanneer de Model is veranderd.
		/// </summary>
		public void ModelEqualChanged()
		{
			// Alleen de eerste keer aanmelden, en niet voor verwijderde instances
			if (!modelEqualChanged && !dead)
			{
				modelEqualChanged = true;
				// modelEqualChanged makes sure an instance is pushed at most once until the scene
				// resets the flag.
				scene.changedInstances.Push(this);
			}
		}

		/// <summary>
		/// Kijkt of deze ModelInstance in dezelfde batch kan als de andere:
		/// - zelfde ModelPart
		/// - zelfde Model
		/// - geen van beide heeft een eigen lichtbron
		/// </summary>
		/// <param name="other">De andere ModelInstance</param>
		/// <returns>Of ze hetzelfde of niet zijn</returns>
		public virtual bool IsEqual(ModelInstance other)
		{
			// Any LocalLight makes the instance unique, because SetShaderParameters writes that
			// light into the shader for each draw.
			return
				other.modelPart == this.modelPart &&
				other.model == this.model &&
				this.LocalLight == null &&
				other.LocalLight == null;
		}

		int localLightId = -1;

		/// <summary>
		/// Geeft een unieke identifier van deze ModelInstance. Als de hash gelijk is moeten de waardes die worden teruggegeven
		/// door Model.PartInstanceHashKey ook gelijk zijn. Typische formaten:
		/// {ModelId}P{ModelPart}: Model zonder eigen lichtbron
		/// {ModelId}P{ModelPart}L{localLight}: Model met eigen lichtbron
		/// </summary>
		/// <returns>De sleutel</returns>
		public virtual string HashKey()
        {
			// The id is given lazily on the first key request and kept even if LocalLight is later
			// set to null.
			if (LocalLight != null && localLightId == -1) localLightId = localLightUniqueUid++;
			if (model == null) System.Diagnostics.Debugger.Break();
			// Batches are keyed by this string, so it has to agree with IsEqual: equal keys should
			// mean batch-compatible instances.
			return model.ModelId + "P" + modelPart +
				(LocalLight != null ? "L" + localLightId.ToString() : "");
        }

		/// <summary>
		/// Zet de relevante parameters van een shader voordat dit object wordt getekend.
		/// </summary>
		/// <param name="shader">De te gebruiken shader</param>
		protected internal virtual void SetShaderParameters(ref Shader shader)
		{
			// Local lighting
			LightingShader ls = shader as LightingShader;
			if (ls != null)
			{
				if (LocalLight != null)
				{
					// Slot 0 of the shader lights is set aside for the local light; black turns it
					// off for instances without one.
					ls.Lights[0].Color = LocalLight.Color;
					// Transformed by the instance world here, unlike the lights in lightList,
					// whose Position is already in world space.
					ls.Lights[0].Position = Vector3.Transform(LocalLight.Position, this.world);
				}
				else
					ls.Lights[0].Color = Vector3.Zero;
			}
		}

		#endregion
    }
}
