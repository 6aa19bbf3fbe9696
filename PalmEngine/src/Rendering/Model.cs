/*
 * Loads models from compiled content and draws them with per-part shaders. ModelReader reads the
 * parts, bounding sphere, ModelData and particle effects in a fixed order and adds every model it
 * reads to a shared static list. Drawing walks each part and each world matrix. Shaders without
 * instancing support get one draw call per instance, while instancing shaders draw several copies
 * per call. For those, each part copies its vertex and index data once per instance slot at load
 * time and appends the slot number to each vertex as an extra texture coordinate. The shader
 * receives that number alongside the matrix array set in InstanceTransforms.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using PalmEngine.Particles;

namespace PalmEngine.Rendering
{
    public class ModelReader : ContentTypeReader<Model>
    {
        protected override Model Read(Microsoft.Xna.Framework.Content.ContentReader input, Model existingInstance)
        {            
            // Set on the shared Shader state before any part, or the shader it references, is
            // read.
            Shader.CurrentTechnique = TechniqueIndex.Color;

            // The read order must match the content writer exactly: part count, parts, bounding
            // sphere, ModelData, a tag string, then the particle effect array.
            int totalParts = input.ReadInt32();
            Model.ModelPart[] parts = new Model.ModelPart[totalParts];
            for (int i = 0; i < totalParts; i++)
            {
                parts[i] = new Model.ModelPart(input);
            }

            BoundingSphere boundingSphere = input.ReadObject<BoundingSphere>();
            ModelData data = input.ReadObject<ModelData>();
            
            string tag = input.ReadString();

            Model model = new Model(input.AssetName, parts, boundingSphere, data);
            model.ParticleEffects = input.ReadObject<ParticleEffect[]>();

            // Every model produced by this reader is appended to the static list.
            Model.modelList.Add(model);
            return model;
        }
    }
    public sealed class Model
    {
        /// <summary>
        /// Taken from the first constructed model's first part shader and shared by every Model and
        /// ModelPart for binding buffers and drawing.
        /// </summary>
        private static GraphicsDevice Device;

        public int ModelId;
        public int ModelType;

        public ModelPart[] ModelParts;
        public ModelData Data;
        public BoundingSphere BoundingSphere;
        public Shader Effect;
        public ParticleEffect[] ParticleEffects = new ParticleEffect[]{};
        public string Name;
        public Light LocalLight;

        public static bool InstanceShadersOnly = false;
        internal static List<Model> modelList = new List<Model>();
        private static Matrix[] worldArray = new Matrix[1];

        internal Model(string name, ModelPart[] parts, BoundingSphere boundingSphere, ModelData data)
        {
            Name = name;
            // An empty parts array throws IndexOutOfRangeException here, so at least one part is
            // required.
            Effect = parts[0].Shader;

            if (Device == null)
            {
                Device = Effect.GraphicsDevice;
            }

            BoundingSphere = boundingSphere;
            ModelParts = parts;
            Data = data;

            // A Light is created only when the content supplied a local light; otherwise
            // LocalLight stays null.
            if (data.LocalLight != null)
                this.LocalLight = new Light(data.LocalLight.Position, data.LocalLight.Color);
        }

        public void Draw(Camera camera, ref Matrix world, Color c)
        {
            // Reuses one static single-element array so a single draw allocates nothing; each call
            // overwrites the array.
            worldArray[0] = world;
            Draw(camera, worldArray, 1, c);
        }
        public void Draw(Camera camera, Matrix[] worldInstances, int instanceCount, Color c)
        {
            for (int i = 0; i < ModelParts.Length; i++)
            {
                DrawModelPart(camera, worldInstances, instanceCount, i, c);
            }
        }
        public void DrawModelPart(Camera camera, Matrix[] worldInstances, int instanceCount, int partIdx, Color c)
        {
            ModelPart modelPart = ModelParts[partIdx];
            Shader shader = modelPart.Shader;            

            shader.Color = c.ToVector3();

            if (shader.IsTechniqueValid)
            {
                // A part without a texture leaves the shader's texture property unassigned by this
                // call.
                if (modelPart.Diffuse != null)
                {
                    shader.Diffuse = modelPart.Diffuse;
                }
                if (modelPart.Normal != null)
                {
                    shader.Normal = modelPart.Normal;
                }
                shader.View = camera.View;
                shader.Projection = camera.Projection;
                shader.ViewPosition = camera.Position;

                Device.VertexDeclaration = modelPart.VertexDeclaration;
                // For parts replicated for instancing, this is the widened stride that includes
                // the appended float.
                Device.Vertices[0].SetSource(modelPart.VertexBuffer, 0, modelPart.VertexStride);
                Device.Indices = modelPart.IndexBuffer;

                EffectPassCollection passes = shader.PreparePartPass();

                for (int j = 0; j < passes.Count; j++)
                {
                    passes[j].Begin();

                    if (shader.SupportsInstancing)
                    {
                        modelPart.DrawInstancing(camera, worldInstances, instanceCount);
                    }
                    else if(InstanceShadersOnly == false)
                    {
                        for (int k = 0; k < instanceCount; k++)
                        {
                            shader.World = worldInstances[k];
                            // CommitChanges pushes the new World to the device while the pass is
                            // active, so each draw uses its own matrix.
                            shader.CommitChanges();
                            Device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, modelPart.VertexCount, 0, modelPart.TriangleCount);
                        }
                    }

                    passes[j].End();
                }
            }
        }
        public class ModelPart
        {
            /// <summary>
            /// Caps the number of copies per draw and so the length of tempMatrices.
            /// </summary>
            private const int MaxShaderMatrices = 50;
            internal int TriangleCount;
            internal int VertexCount;
            internal int VertexStride;
            internal int IndexCount;
            internal VertexDeclaration VertexDeclaration;
            internal VertexBuffer VertexBuffer;
            internal IndexBuffer IndexBuffer;
            public Texture2D Diffuse;
            public Texture2D Normal;
            
            public Shader Shader;

            private int maxInstances;
            private Matrix[] tempMatrices;
            private bool instancingSetup;

            internal ModelPart(ContentReader input)
            {

                // The counts arrive before the buffers, in this order: triangles, vertices,
                // indices, stride.
                TriangleCount = input.ReadInt32();
                VertexCount = input.ReadInt32();
                IndexCount = input.ReadInt32();
                VertexStride = input.ReadInt32();
                VertexDeclaration = input.ReadObject<VertexDeclaration>();
                VertexBuffer = input.ReadObject<VertexBuffer>();
                IndexBuffer = input.ReadObject<IndexBuffer>();
                // Each texture is preceded by a flag saying whether it is present.
                if (input.ReadBoolean()) // Use Textures
                    Diffuse = input.ReadExternalReference<Texture2D>();
                if (input.ReadBoolean())
                    Normal = input.ReadExternalReference<Texture2D>();

                Shader = input.ReadExternalReference<Shader>();
                
                // Must run after Shader and the buffers are set, because replication reads both.
                EnsureInstancing();
            }
            private void EnsureInstancing()
            {
                if (Shader.SupportsInstancing)
                {
                    // Copies are offset by instanceIdx * VertexCount and indices are 16-bit, so
                    // this cap keeps them in range. For example, 2000 vertices give 32 copies,
                    // while 300 vertices give 218, which is capped to 50. A VertexCount of zero
                    // throws DivideByZeroException.
                    int maxInstances = 65535 / (VertexCount);
                 
                    this.maxInstances = Math.Min(maxInstances, MaxShaderMatrices);
                    this.tempMatrices = new Matrix[this.maxInstances];
                    InitializeShaderInstancing();

                    instancingSetup = true;
                }
            }
            internal ModelPart(VertexPositionNormalTexture[] vertices, short[] indices, GraphicsDevice device, Shader s, Texture2D diffuse)
            {
                VertexDeclaration = new VertexDeclaration(device, VertexPositionNormalTexture.VertexElements);
                VertexBuffer = new VertexBuffer(device, VertexPositionNormalTexture.SizeInBytes * vertices.Length, BufferUsage.None);
                VertexBuffer.SetData(vertices);

                // A 16-bit index buffer sized from the short array, in the layout the instancing
                // code reads back as ushort.
                IndexBuffer = new IndexBuffer(device, indices.Length * sizeof(ushort), BufferUsage.None, IndexElementSize.SixteenBits);
                IndexBuffer.SetData(indices);

                // Treats the indices as a triangle list; indices beyond a multiple of three are
                // not counted.
                TriangleCount = indices.Length / 3;
                VertexCount = vertices.Length;
                VertexStride = VertexPositionNormalTexture.SizeInBytes;
                IndexCount = indices.Length;

                this.Shader = s;
                this.Diffuse = diffuse;

                EnsureInstancing();
            }            
            internal void DrawInstancing(Camera camera, Matrix[] worldInstances, int totalInstances)
            {
                int instanceIdx = 0;
                while (instanceIdx < totalInstances)
                {
                    // Splits the instances into batches of at most maxInstances; for example, 120
                    // instances with 50 slots draw 50, then 50, then 20.
                    int thisBatchInstances = totalInstances - instanceIdx;
                    if (thisBatchInstances > maxInstances)
                    {
                        thisBatchInstances = maxInstances;
                    }
                    
                    // Only the first thisBatchInstances slots are refreshed; later slots keep
                    // earlier matrices, but their copies are not drawn.
                    Array.Copy(worldInstances, instanceIdx, tempMatrices, 0, thisBatchInstances);                    
                    Shader.InstanceTransforms = tempMatrices;
                    Shader.CommitChanges();

                    // Draws the first thisBatchInstances replicated copies, which sit contiguously
                    // at the start of both buffers.
                    Device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 
                        0, 0, thisBatchInstances * VertexCount, 0, thisBatchInstances * IndexCount / 3);

                    instanceIdx += maxInstances;
                }
            }
            private void InitializeShaderInstancing()
            {                
                ReplicateVertexData();
                ReplicateIndexData();
                // Computed after ReplicateVertexData has grown the stride by 4, so it equals the
                // old stride, which is the offset of the float appended to each vertex.
                short offset = (short)(VertexStride - 4);

                byte usageIndex = 1;
                short element = 0;
                // Describes a single float in stream 0 as TEXCOORD1, replacing any TEXCOORD1
                // element the declaration already has.
                ExtendVertexDeclaration(new VertexElement(element, offset,
                    VertexElementFormat.Single, VertexElementMethod.Default,
                    VertexElementUsage.TextureCoordinate, usageIndex));
            }

            private void ReplicateVertexData()
            {                
                // The whole original buffer is read before it is disposed.
                byte[] oldData = new byte[VertexCount * VertexStride];
                VertexBuffer.GetData(oldData);                                
                VertexBuffer.Dispose();

                int oldDataStride = VertexStride;
                VertexStride += 4;
                // For example, 100 vertices at stride 32 with 50 slots grow to 100 * 36 * 50 =
                // 180000 bytes.
                byte[] newData = new byte[VertexCount * VertexStride * maxInstances];

                int outputIndex = 0;
                for (int instanceIdx = 0; instanceIdx < maxInstances; instanceIdx++)
                {
                    int outDataIdx = 0;
                    // Each copy's vertices carry their slot number as a float, from 0 to
                    // maxInstances - 1.
                    byte[] floatData = BitConverter.GetBytes((float)instanceIdx);

                    for (int vertIdx = 0; vertIdx < VertexCount; vertIdx++)
                    {
                        Array.Copy(oldData, outDataIdx, newData, outputIndex, oldDataStride);
                        outputIndex += oldDataStride;
                        outDataIdx += oldDataStride;
                        floatData.CopyTo(newData, outputIndex);
                        outputIndex += floatData.Length;
                    }
                }

                VertexBuffer = new VertexBuffer(Shader.GraphicsDevice, newData.Length, BufferUsage.None);
                VertexBuffer.SetData(newData);
            }

            private void ReplicateIndexData()
            {
                // Read as ushort, so the buffer must hold 16-bit indices.
                ushort[] oldIndices = new ushort[IndexCount];
                IndexBuffer.GetData(oldIndices);
                IndexBuffer.Dispose();

                ushort[] newIndices = new ushort[IndexCount * maxInstances];

                int outputIndex = 0;
                for (int instanceIdx = 0; instanceIdx < maxInstances; instanceIdx++)
                {
                    int offset = instanceIdx * VertexCount;
                    for (int indexIdx = 0; indexIdx < IndexCount; indexIdx++)
                    {
                        // For example, with 100 vertices, slot 3 shifts each index by 300 so it
                        // addresses its own vertex copy.
                        newIndices[outputIndex] = (ushort)(oldIndices[indexIdx] + offset);
                        outputIndex++;
                    }
                }

                IndexBuffer = new IndexBuffer(Shader.GraphicsDevice, newIndices.Length * sizeof(ushort), BufferUsage.None, IndexElementSize.SixteenBits);
                IndexBuffer.SetData(newIndices);
            }

            private void ExtendVertexDeclaration(VertexElement extraElement)
            {
                VertexElement[] oldElements = VertexDeclaration.GetVertexElements();                
                VertexDeclaration.Dispose();

                for (int i = 0; i < oldElements.Length; i++)
                {
                    VertexElement oldElement = oldElements[i];
                    // An element with the same usage and usage index is replaced in place rather
                    // than added, so the declaration never holds that semantic twice.
                    if (oldElement.VertexElementUsage == extraElement.VertexElementUsage &&
                        oldElement.UsageIndex == extraElement.UsageIndex)
                    {
                        oldElements[i] = extraElement;
                        VertexDeclaration = new VertexDeclaration(Shader.GraphicsDevice, oldElements);
                        return;
                    }
                }

                int newLength = oldElements.Length + 1;
                VertexElement[] newElements = new VertexElement[newLength];
                oldElements.CopyTo(newElements, 0);

                newElements[newLength - 1] = extraElement;
                VertexDeclaration = new VertexDeclaration(Shader.GraphicsDevice, newElements);
            }

        }

        
    }
}
