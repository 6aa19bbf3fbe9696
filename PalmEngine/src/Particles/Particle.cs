/*
 * Defines the per-particle vertex sent to the GPU: position, velocity, texture coordinate,
 * creation time, a random value and a scale. The fields are packed in order so their byte offsets
 * match the vertex elements, and GetVertexDeclaration builds the matching declaration once and
 * shares it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Runtime.InteropServices;

namespace PalmEngine.Particles
{
    /// <summary>
    /// Sequential layout keeps the fields in declaration order, which the byte offsets in
    /// VertexElements assume.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct Particle
    {
        public Vector3 Position;
        public Vector3 Velocity;
        public Vector2 TexCoord;
        public float CreationTime;
        public float Random;
        public float Scale;

        // 6 Vertex elements. 44 bytes...
        public const int SizeInBytes = 44;

        /// <summary>
        /// Builds the declaration on the first call and caches it statically; later calls return
        /// the cached one whatever device they pass.
        /// </summary>
        public static VertexDeclaration GetVertexDeclaration(GraphicsDevice device)
        {
            if (vertexDecl == null)
                vertexDecl = new VertexDeclaration(device, VertexElements);

            return vertexDecl;
        }

        /// <summary>
        /// Offsets follow the field sizes: Position 0–11, Velocity 12–23, TexCoord 24–31,
        /// CreationTime 32, Random 36 and Scale 40, ending at 44 bytes. Every field but Position
        /// reaches the shader as TEXCOORD0 to TEXCOORD4.
        /// </summary>
        static VertexElement[] VertexElements = new VertexElement[]
        {
            new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
            new VertexElement(0, 12, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0),
            new VertexElement(0, 24, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 1),
            new VertexElement(0, 32, VertexElementFormat.Single, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 2),
            new VertexElement(0, 36, VertexElementFormat.Single, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 3),
            new VertexElement(0, 40, VertexElementFormat.Single, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 4)
        };
        static VertexDeclaration vertexDecl = null;
    }
}
