using System;

using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace PalmEngine.Rendering
{
	/// <summary>
	/// Dit is een ModelInstance voor een 3D-driehoeksmesh. Gebruikt MeshShader of InstancedMeshShader om te renderen
	/// </summary>
	public class MeshInstance : ModelInstance
	{
		#region member fields
		Texture2D texture;

		/// <summary>
		/// De Texture die wordt gebruikt.
		/// </summary>
		public Texture2D Texture
		{
			get { return texture; }
			// Every setter below calls ModelEqualChanged, even when the value is unchanged,
			// because these fields take part in IsEqual and HashKey.
			set { texture = value; ModelEqualChanged(); }
		}

		Vector3 color = Vector3.One;

		/// <summary>
		/// De Color die wordt gebruikt.
		/// </summary>
		public Vector3 Color
		{
			get { return color; }
			set { color = value; ModelEqualChanged(); }
		}

		float alpha = 1.0f;
		
		/// <summary>
		/// De Alpha die wordt gebruikt.
		/// </summary>
		public float Alpha
		{
			get { return alpha; }
			set { alpha = value; ModelEqualChanged(); }
		}

		CullMode culling = CullMode.CullCounterClockwiseFace;

		/// <summary>
		/// De cullmode die wordt gebruikt.
		/// </summary>
		public CullMode CullMode
		{
			get { return culling; }
			set { culling = value; ModelEqualChanged(); }
		}
		#endregion

		#region inherited methods

		/// <summary>
		/// Kijkt of deze MeshInstance in dezelfde batch kan als de andere. Naast de
		/// voorwaarden van ModelInstance moeten ook gelijk zijn:
		/// - Texture
		/// - Color
		/// - Alpha
		/// - Cullmode
		/// </summary>
		/// <param name="other">De andere ModelInstance</param>
		/// <returns>Of ze hetzelfde of niet zijn</returns>
		public override bool IsEqual(ModelInstance other)
		{
			// A non-mesh other makes other_ null; the null check comes before any field access.
			MeshInstance other_ = other as MeshInstance;

			return base.IsEqual(other) &&
				other_ != null &&
				other_.color.Equals(this.color) &&
				other_.texture == this.texture &&
				other_.alpha == this.alpha &&
				other_.culling == this.culling;
		}

		/// <summary>
		/// Geeft een unieke identifier van deze ModelInstance. Als de hash gelijk is moeten de waardes die worden teruggegeven
		/// door Model.PartInstanceHashKey ook gelijk zijn.
		/// 
		/// Aan de sleutel van ModelInstance worden kleur, cullmode, textuurnaam en alpha toegevoegd.
		/// </summary>
		/// <returns></returns>
		public override string HashKey()
		{
			// Default values (white, alpha 1, CullMode.None) add nothing, which keeps keys short;
			// the texture goes in by Name and by its object hash code, so textures sharing a name still differ.
			return base.HashKey() + "MeshUtil" + (color != Vector3.One ? "t" + color.X + "," + color.Y + "," + color.Z : "") +
				(culling != CullMode.None ? "c" + (int)culling : "") + "x" +
				(texture != null ? texture.Name + "#" + System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(texture) : "") + (alpha != 1.0f ? "a" + alpha : "");
		}

		/// <summary>
		/// Zet de relevante parameters van een shader voordat dit object wordt getekend.
		/// </summary>
		/// <param name="shader">De te gebruiken shader</param>
		protected internal override void SetShaderParameters(ref Shader shader)
		{
			// Culling is render state on the whole device, so it stays in effect for later draws
			// until something sets it again.
			shader.GraphicsDevice.RenderState.CullMode = this.culling;
			shader.Diffuse = this.texture;
			shader.Color = this.color;
			shader.Alpha = this.alpha;
		}

		#endregion
	}
}
