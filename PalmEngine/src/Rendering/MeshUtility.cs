using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using PalmEngine;

namespace PalmEngine.Rendering
{
	/// <summary>
	/// Verschillende helperfuncties voor het vullen van een Scene met MeshInstances.
	/// </summary>
	public static class MeshUtility
	{
		/// <summary>
		/// Shared models, built on first use and reused by every instance the helpers below create;
		/// they are never rebuilt, so the first device passed in owns their buffers.
		/// </summary>
		static Model plane;
		static Model sphere;
		static Model cube;

		/// <summary>
		/// Maakt een instance van een plane op de gegeven plek met de gegeven textuur.
		/// </summary>
		/// <param name="device">Device</param>
		/// <param name="scene">Scene</param>
		/// <param name="world">Transformatiematrix</param>
		/// <param name="texture">Textuur</param>
		/// <returns>Nieuwe instance</returns>
		public static MeshInstance CreatePlane(GraphicsDevice device, Scene scene, ref Matrix world, Texture2D texture)
		{
			// The texture passed here goes into the shared plane model's part, so only the first
			// call's texture is baked in; each instance still sets its own Texture below.
			if (plane == null)
				plane = CreatePlane(device, MeshShader.GetInstance(device), texture);

			// The world matrix goes in by ref to avoid copying the 64-byte struct.
			MeshInstance result = scene.CreateInstance<MeshInstance>(plane, ref world);
			result.Texture = texture;
			return result;
		}

		/// <summary>
		/// Maakt een instance van een sphere op de gegeven plek met de gegeven textuur.
		/// </summary>
		/// <param name="device">Device</param>
		/// <param name="scene">Scene</param>
		/// <param name="world">Transformatiematrix</param>
		/// <param name="texture">Textuur</param>
		/// <returns>Nieuwe instance</returns>
		public static MeshInstance CreateSphere(GraphicsDevice device, Scene scene, ref Matrix world, Texture2D texture)
		{
			// The shared sphere is built without a texture; the instance Texture set below is what
			// gets drawn.
			if (sphere == null)
				sphere = CreateSphere(device, MeshShader.GetInstance(device), null);

			MeshInstance result = scene.CreateInstance<MeshInstance>(sphere, ref world);
			result.Texture = texture;
			return result;
		}

		/// <summary>
		/// Maakt een instance van een cube op de gegeven plek met de gegeven textuur.
		/// </summary>
		/// <param name="device">Device</param>
		/// <param name="scene">Scene</param>
		/// <param name="world">Transformatiematrix</param>
		/// <param name="texture">Textuur</param>
		/// <returns>Nieuwe instance</returns>
		public static MeshInstance CreateCube(GraphicsDevice device, Scene scene, ref Matrix world, Texture2D texture)
		{
			// Eight shared corners give twelve triangles, but every normal is zero, so a lighting
			// shader gets no usable normals from this cube.
			if (cube == null)
			{
				VertexPositionNormalTexture[] verts;
				short[] indices;

				verts = new VertexPositionNormalTexture[8];

				verts[0] = new VertexPositionNormalTexture(new Vector3(-0.5f, 0.5f, -0.5f), Vector3.Zero, Vector2.Zero);
				verts[1] = new VertexPositionNormalTexture(new Vector3(0.5f, 0.5f, -0.5f), Vector3.Zero, Vector2.UnitX);
				verts[2] = new VertexPositionNormalTexture(new Vector3(0.5f, 0.5f, 0.5f), Vector3.Zero, Vector2.One);
				verts[3] = new VertexPositionNormalTexture(new Vector3(-0.5f, 0.5f, 0.5f), Vector3.Zero, Vector2.UnitY);
				verts[4] = new VertexPositionNormalTexture(new Vector3(-0.5f, -0.5f, -0.5f), Vector3.Zero, Vector2.Zero);
				verts[5] = new VertexPositionNormalTexture(new Vector3(0.5f, -0.5f, -0.5f), Vector3.Zero, Vector2.UnitX);
				verts[6] = new VertexPositionNormalTexture(new Vector3(0.5f, -0.5f, 0.5f), Vector3.Zero, Vector2.One);
				verts[7] = new VertexPositionNormalTexture(new Vector3(-0.5f, -0.5f, 0.5f), Vector3.Zero, Vector2.UnitY);

				// Two triangles per face, in the order top, bottom, left, right, back, front; the
				// winding must suit the default CullCounterClockwiseFace of MeshInstance.
				indices = new short[] { 
					0, 1, 3 ,
					1, 2, 3 ,
					4, 7, 5 ,
					5, 7, 6 ,
					0, 7, 4 ,
					0, 3, 7 ,
					1, 5, 6 ,
					1, 6, 2 ,
					3, 2, 7 ,
					2, 6, 7 ,
					0, 4, 1 ,
					1, 4, 5 
				};

				// The bounding sphere of radius 0.5 holds the face centres, but the corners lie at
				// about 0.87 from the origin.
				cube = new Model("Cube", new Model.ModelPart[] { new Model.ModelPart(verts, indices, device, MeshShader.GetInstance(device), null) },
					new BoundingSphere(Vector3.Zero, 0.5f), new ModelData());
			}
			MeshInstance result = scene.CreateInstance<MeshInstance>(cube, ref world);
			result.Texture = texture;
			return result;
		}

		/// <summary>
		/// Maakt een plane.
		/// </summary>
		/// <param name="device">Device</param>
		/// <param name="shader">Te gebruiken shader</param>
		/// <param name="texture">Textuur</param>
		/// <returns>Nieuwe plane</returns>
		public static Model CreatePlane(GraphicsDevice device, Shader shader, Texture2D texture)
		{
			VertexPositionNormalTexture[] verts;
			short[] indices;

			verts = new VertexPositionNormalTexture[4];
			indices = new short[6];

			// A unit square in the XZ plane facing +Y, with UVs running from (0,0) to (1,1) across
			// the corners.
			verts[0] = new VertexPositionNormalTexture(new Vector3(-0.5f, 0, -0.5f), Vector3.UnitY, Vector2.Zero);
			verts[1] = new VertexPositionNormalTexture(new Vector3(0.5f, 0, -0.5f), Vector3.UnitY, Vector2.UnitX);
			verts[2] = new VertexPositionNormalTexture(new Vector3(0.5f, 0, 0.5f), Vector3.UnitY, Vector2.One);
			verts[3] = new VertexPositionNormalTexture(new Vector3(-0.5f, 0, 0.5f), Vector3.UnitY, Vector2.UnitY);

			// Two triangles, 0-1-3 and 1-2-3, sharing the diagonal from corner 1 to corner 3.
			indices[0] = 0;
			indices[1] = 1;
			indices[2] = 3;
			indices[3] = 1;
			indices[4] = 2;
			indices[5] = 3;

			return new Model("Plane", new Model.ModelPart[] { new Model.ModelPart(verts, indices, device, shader, texture) }, 
				new BoundingSphere(Vector3.Zero, 0.5f), new ModelData());
		}


		/// <summary>
		/// Maakt een cirkel.
		/// </summary>
		/// <param name="device">Device</param>
		/// <param name="shader">Te gebruiken shader</param>
		/// <param name="texture">Textuur</param>
		/// <returns>Nieuwe cirkel</returns>
		public static Model CreateCircle(GraphicsDevice device, Shader shader, Texture2D texture)
		{
			// One centre vertex plus 37 rim vertices; the rim runs 0..36 steps, so the last rim
			// point repeats the first and closes the loop.
			int vertCount = 38;

			VertexPositionNormalTexture[] verts;
			short[] indices;

			verts = new VertexPositionNormalTexture[vertCount];
			indices = new short[3 * (vertCount)];
			verts[0] = new VertexPositionNormalTexture(Vector3.Zero, Vector3.UnitY, Vector2.Zero);
			// 360/36 = 10 degrees per step, in radians about 0.1745.
			float step = (360.0f / 36) * (float)Math.PI / 180.0f;
			// Rim vertices are stored in reverse order (index 37 - i), which sets the winding of
			// the fan. All rim UVs are (1,1) and the centre is (0,0).
			for (int i = 0; i < 37; i++)
				verts[37 - i] = new VertexPositionNormalTexture(new Vector3((float)Math.Sin(i * step), 0, (float)Math.Cos(i * step)), Vector3.UnitY, Vector2.One);

			// A fan from vertex 0: triangle i uses i+1 and (i+2) % 38. The last one, i = 35, uses
			// 36 and 37.
			for (int i = 0; i < vertCount - 2; i++)
			{
				indices[i * 3 + 0] = 0;
				indices[i * 3 + 1] = (short)(i + 1);
				indices[i * 3 + 2] = (short)((i + 2) % vertCount);
			}
			return new Model("Circle", new Model.ModelPart[] { new Model.ModelPart(verts, indices, device, shader, texture) },
				new BoundingSphere(Vector3.Zero, 1.0f), new ModelData());
		}

		/// <summary>
		/// Maakt een sphere
		/// </summary>
		/// <param name="device">Device</param>
		/// <param name="shader">Te gebruiken shader</param>
		/// <param name="texture">Textuur</param>
		/// <returns>Nieuwe sphere</returns>
		public static Model CreateSphere(GraphicsDevice device, Shader shader, Texture2D texture)
		{
			VertexPositionNormalTexture[] verts;
			short[] indices;

			// 11 latitude rows (phi 0..10) by 13 longitude columns (theta 0..12) = 143 vertices.
			// The extra column repeats theta 0 so U can reach 1.0 without wrapping.
			verts = new VertexPositionNormalTexture[11 * 13];
			// 10 bands by 12 segments, two triangles each, gives 720 indices.
			indices = new short[10 * 12 * 6];

			float theta, sinTheta;
			float sinPhi, cosPhi;
			float phi;
			float thetaStep = MathHelper.Pi * 2 / 12;
			float phiStep = MathHelper.Pi / 10;
			float y, r;
			float radius = 0.5f;
			int i = 0;

			for (int phiIndex = 0; phiIndex <= 10; phiIndex++)
			{
				// phi goes from +90 degrees down to -90 in 18-degree steps, so row 0 is the top
				// pole at y = 0.5.
				phi = MathHelper.PiOver2 - phiIndex * phiStep;
				y = radius * (float)Math.Sin(phi);
				// The ring radius is negated, which mirrors X and Z; this flips the winding the
				// index loop below produces.
				r = radius * -(float)Math.Cos(phi);

				for (int thetaIndex = 0; thetaIndex <= 12; thetaIndex++)
				{
					theta = thetaIndex * thetaStep;
					sinTheta = r * (float)Math.Sin(theta);
					cosPhi = r * (float)Math.Cos(theta);

					// The position is reused as the normal. It has length 0.5, not 1, so a shader
					// has to normalise it.
					verts[i++] = new VertexPositionNormalTexture(new Vector3(sinTheta, y, cosPhi), new Vector3(sinTheta, y, cosPhi), 
						new Vector2((float)thetaIndex / (float)12, (float)phiIndex / (float)10));
				}
			}

			i = 0;
			// Row stride equals the 13 vertices per latitude row.
			int vstep = 13;

			for (int phiIndex = 0; phiIndex < 10; phiIndex++)
				for (int thetaIndex = 0; thetaIndex < 12; thetaIndex++)
				{
					// Each quad between rows phiIndex and phiIndex+1 becomes two triangles sharing
					// the edge from (row, t+1) to (row+1, t).
					indices[i++] = (short)((phiIndex + 0) * vstep + thetaIndex);
					indices[i++] = (short)((phiIndex + 0) * vstep + thetaIndex + 1);
					indices[i++] = (short)((phiIndex + 1) * vstep + thetaIndex + 0);

					indices[i++] = (short)((phiIndex + 0) * vstep + thetaIndex + 1);
					indices[i++] = (short)((phiIndex + 1) * vstep + thetaIndex + 1);
					indices[i++] = (short)((phiIndex + 1) * vstep + thetaIndex + 0);
				}

			return new Model("Sphere", new Model.ModelPart[] { new Model.ModelPart(verts, indices, device, shader, texture) }, 
				new BoundingSphere(Vector3.Zero, 0.5f), new ModelData());
		}
	}
}
