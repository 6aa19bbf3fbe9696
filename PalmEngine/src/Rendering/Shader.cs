using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

using PalmEngine;

namespace PalmEngine.Rendering
{
	/// <summary>
	/// De basisshaderfunctionaliteit, die zoveel mogelijk cross-platform
	/// dezelfde interface dient te hebben. Geen input/output-specifieke gedoe.
	/// 
	/// N.B. Werkt helaas niet met effects die maar één techniek per effect willen gebruiken.
	/// </summary>
	public abstract class Shader
	{
		#region member fields

		/// <summary>
		/// De te gebruiken methode voor scene-based-rendering
		/// </summary>
		public static TechniqueIndex CurrentTechnique = TechniqueIndex.Color;
		/// <summary>
		/// Any of these can be null when the effect has no parameter of that name; only some
		/// setters below check for that.
		/// </summary>
		EffectParameter world;
		EffectParameter view;
		EffectParameter projection;
		EffectParameter color;
		EffectParameter viewPosition;
		EffectParameter vertexCount;
		EffectParameter instanceTransforms;
		EffectParameter alpha;
		protected int pass;
		TechniqueIndex lastTechnique;

		#endregion

		#region member properties

		/// <summary>
		/// Of deze shader instancing ondersteunt
		/// </summary>
		public abstract bool SupportsInstancing { get; }

		/// <summary>
		/// Returns the first registered shader of type T, subclasses included, or null if there is
		/// none.
		/// </summary>
		public static T GetShader<T>() where T : Shader 
		{
			for (int i = 0; i < shaderInstances.Count; ++i)
				if (shaderInstances[i] is T) return shaderInstances[i] as T;
			return null;
		}

		/// <summary>
		/// World-matrix
		/// </summary>
		public Matrix World { set { world.SetValue(value); } }

		/// <summary>
		/// View-matrix
		/// </summary>
		public Matrix View { set { view.SetValue(value); } }

		/// <summary>
		/// Projection-matrix
		/// </summary>
		public Matrix Projection { set { projection.SetValue(value); } }

		/// <summary>
		/// Diffuse texture
		/// </summary>
		public Texture2D Diffuse { set { effect.GraphicsDevice.Textures[0] = value; } }
        
		/// <summary>
		/// Normal texture
		/// </summary>
		public Texture2D Normal { set { effect.GraphicsDevice.Textures[1] = value; } }
        
		/// <summary>
		/// Overall color
		/// </summary>
		public Vector3 Color { set { if (color != null) color.SetValue(value); } }
        
		/// <summary>
		/// Camera position
		/// </summary>
		public Vector3 ViewPosition { set { if (viewPosition != null) viewPosition.SetValue(value); } }
        
		/// <summary>
		/// Alpha transparency
		/// </summary>
		public float Alpha { set { if (alpha != null) alpha.SetValue(value); } }

		public Matrix[] InstanceTransforms { set { if (instanceTransforms != null) instanceTransforms.SetValue(value); } }
		public int VertexCount { set { vertexCount.SetValue(value); } }

		public GraphicsDevice GraphicsDevice { get { return effect.GraphicsDevice; } }

		public virtual bool IsTechniqueValid
		{
			get
			{
				// TechniqueIndex is used as a position in the effect's technique list, so every
				// effect has to declare its techniques in that order.
				return (int)CurrentTechnique < effect.Techniques.Count;
			}
		}

		#endregion

		#region protected inherited methods

		/// <summary>
		/// Every shader is registered for the whole process and is never removed from the list.
		/// </summary>
		internal Shader(Effect effect)
		{
			this.effect = effect;
			Initialise(effect);

			// save for lookup later
			Shader.shaderInstances.Add(this);
		}

		protected internal virtual void LoadContent(ContentManager content, string path) { }

		protected virtual void Initialise(Effect effect)
		{
			world = effect.Parameters["World"];
			view = effect.Parameters["View"];
			projection = effect.Parameters["Projection"];
			color = effect.Parameters["Color"];
			viewPosition = effect.Parameters["ViewPosition"];
			vertexCount = effect.Parameters["VertexCount"];
			instanceTransforms = effect.Parameters["InstanceTransforms"];
			alpha = effect.Parameters["Alpha"];
		}

		// Most recently used shader
		static Effect lastEffect = null;

		// All created shaders
		static List<Shader> shaderInstances = new List<Shader>();

		// Whether we are between a call to Begin and End
		static bool effectBegun = false;

		// Current effect in use
		protected Effect effect;

		#endregion

		#region public inherited methods

		/// <summary>
		/// Roep dit aan voor het tekenen
		/// </summary>
		public static void Begin()
		{
			// Clears lastEffect so the first PreparePartPass always calls Begin on its effect.
			effectBegun = true;
			lastEffect = null;
		}

		/// <summary>
		/// Roep dit aan na het tekenen
		/// </summary>
		public static void End()
		{
			effectBegun = false;
			if (lastEffect != null)
				lastEffect.End();
		}

		public EffectPassCollection PreparePartPass()
		{
			// An effect is restarted only when the effect or technique changes; the effect begun
			// earlier is ended first so Begin and End stay paired.
			if (lastEffect != effect || this.lastTechnique != CurrentTechnique)
			{
				this.effect.CurrentTechnique = this.effect.Techniques[(int)CurrentTechnique];
				lastTechnique = CurrentTechnique;

				if (lastEffect != null)
					lastEffect.End();
				this.effect.Begin();
				lastEffect = this.effect;
			}

			// The caller runs the passes; lastEffect stays begun until the next switch or until
			// End.
			return this.effect.CurrentTechnique.Passes;
		}

		public void CommitChanges() { this.effect.CommitChanges(); }

		/// <summary>
		/// Update de shader
		/// </summary>
		/// <param name="dt">Tijd in seconden verstreken</param>
		protected virtual void DoUpdate(float dt) { }
		/// <summary>
		/// Runs DoUpdate on every shader ever constructed.
		/// </summary>
		public static void Update(float dt)
		{
			for (int i = 0; i < shaderInstances.Count; i++)
				shaderInstances[i].DoUpdate(dt);
		}

		#endregion

		internal void SetSourceFile(string file)
		{
		}
	}
}
