/*
 * Builds and draws the frame around the board: a sunken inner wall, a textured border ring, a far
 * background plane, and flat strips that mark a target side. The constructor loads the shared
 * plane effect and clones it for the background and the target strips. It loads the static goal,
 * skull and arrow textures once, then calls Generate at a 1x1 size. Generate must be called again
 * with the real board size, because it rebuilds every vertex buffer and the world translation.
 * Draw renders the three rings with culling off, then the goal or arrow strip on the target side,
 * plus a skull strip on the south side in survival modes.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using PalmEngine.Rendering;
using GameTypeType = Detour.Detour.GameTypeType;


namespace Detour
{
    public class Border
    {
        /// <summary>
        /// Overwritten by every constructor call, so it refers to the most recently built border.
        /// </summary>
        public static Border Instance = null;

        GraphicsDevice device;

        VertexBuffer borderVertBuffer;
        VertexBuffer backVertBuffer;
        VertexBuffer verticalBorderVertBuffer;
        VertexBuffer targetVertBufferH;
        VertexBuffer targetVertBufferV;
        IndexBuffer indexBuffer;
        VertexDeclaration vertDecl;

        Effect borderEffect;
        Effect backEffect;
        Effect targetEffect;

        Matrix world;
        static Texture2D goalTexture;
        static Texture2D skullTexture;
        static Texture2D arrowTexture;

        public Border(GraphicsDevice device, ContentManager content, string borderResource, string goalResource)
        {
            Border.Instance = this;
            this.device = device;
            borderEffect = content.Load<Effect>("Effects/plane");
            borderEffect.Parameters["PlaneTexture"].SetValue(content.Load<Texture2D>(borderResource));

            // The background effect's scale is set to 1 here and ends up at 1/1000 a few lines
            // below.
            backEffect = borderEffect.Clone(device);
            backEffect.Parameters["scale"].SetValue(1.0f);
            backEffect.Parameters["planeoffsetY"].SetValue(0.0f);
            backEffect.Parameters["PlaneTexture"].SetValue(content.Load<Texture2D>("borderbackground"));

            targetEffect = borderEffect.Clone(device);

            // The three textures are static and are loaded only by the first constructor. The goal
            // texture is loaded again on every Generate call, so a different goal resource still
            // takes effect.
            if (goalTexture == null)
            {
                goalTexture = content.Load<Texture2D>(goalResource);
                skullTexture = content.Load<Texture2D>("Effects/deathzone");
                arrowTexture = content.Load<Texture2D>("Effects/arrows");
            }
            backEffect.Parameters["scale"].SetValue(1.0f / 1000.0f);


            // The declaration is set on the device at the start of each Draw, before any buffer is
            // bound.
            vertDecl = new VertexDeclaration(device, VertexPositionTexture.VertexElements);

            Generate(1, 1, content, borderResource, goalResource);
        }

        public void Generate(int width, int height, ContentManager content, string borderResource, string goalResource)
        {
            goalTexture = content.Load<Texture2D>(goalResource);

            // tileDim is half the tile spacing and insideWidth is a half-width from the centre.
            // For example, width 4 gives insideWidth = 4 * tileDim, and the border ring then runs
            // from 4 * tileDim to 4 * tileDim + 125 along X.
            float extents = 125;
            float tileDim = Scenario.TileSpacing / 2;
            float insideWidth = width * tileDim;
            float insideHeight = height * tileDim;

            // Three rings share one index layout. The border ring spans the 125-unit band at
            // height 0. The background spans from the border's outer edge to 10000. The wall has
            // equal inner and outer sizes with the inner ring at -100, which collapses it into a
            // vertical wall from -100 up to 0.
            Generate(insideWidth, insideWidth + extents, insideHeight, insideHeight + extents, out borderVertBuffer, 0);
            Generate(insideWidth + extents, 10000, insideHeight + extents, 10000, out backVertBuffer, 0);
            Generate(insideWidth, insideWidth, insideHeight, insideHeight, out verticalBorderVertBuffer, -100);

            // Strip over the ring band on the negative-Z side, across the full outer width. Its
            // height of 1 puts it just above the ring at 0. North uses it as is, and South uses it
            // rotated by pi.
            VertexPositionTexture[] vertArr = new VertexPositionTexture[4];
            vertArr[0] = CreateVert(new Vector3(-insideWidth - extents, 1.0f, -insideHeight - extents));
            vertArr[1] = CreateVert(new Vector3(insideWidth + extents, 1.0f, -insideHeight - extents));
            vertArr[2] = CreateVert(new Vector3(insideWidth + extents, 1.0f, -insideHeight));
            vertArr[3] = CreateVert(new Vector3(-insideWidth - extents, 1.0f, -insideHeight));
            targetVertBufferH = new VertexBuffer(device, VertexPositionTexture.SizeInBytes * vertArr.Length, BufferUsage.None);
            targetVertBufferH.SetData<VertexPositionTexture>(vertArr);

            // Strip over the ring band on the positive-X side, across the full outer depth. East
            // uses it as is, and West uses it rotated by pi.
            vertArr = new VertexPositionTexture[4];
            vertArr[0] = CreateVert(new Vector3(insideWidth + extents, 1.0f, -insideHeight - extents));
            vertArr[1] = CreateVert(new Vector3(insideWidth + extents, 1.0f, insideHeight + extents));
            vertArr[2] = CreateVert(new Vector3(insideWidth, 1.0f, insideHeight + extents));
            vertArr[3] = CreateVert(new Vector3(insideWidth, 1.0f, -insideHeight - extents));
            targetVertBufferV = new VertexBuffer(device, VertexPositionTexture.SizeInBytes * vertArr.Length, BufferUsage.None);
            targetVertBufferV.SetData<VertexPositionTexture>(vertArr);

            // Shifts the frame by (width - 1) * tileDim in X and (height - 1) * tileDim in Z, and
            // raises it by 440. For a 19x19 board both shifts are 18 * tileDim.
            world = Matrix.CreateTranslation(new Vector3(width * tileDim - tileDim, 440, height * tileDim - tileDim));
        }

        /// <summary>
        /// Texture coordinates are raw positions, with Y folded into V. The wall's inner corners at
        /// -100 therefore get V values 100 lower than the ring's at the same Z.
        /// </summary>
        private VertexPositionTexture CreateVert(Vector3 pos)
        {
            return new VertexPositionTexture(pos, new Vector2(pos.X, pos.Z + pos.Y));
        }

        /// <summary>
        /// Writes 8 vertices, two per corner, with the corners in the order (-1,-1), (1,-1), (1,1),
        /// (-1,1). Each even index is the inner corner at innerHeight, and the following odd index
        /// is the outer corner at height 0.
        /// </summary>
        private void Generate(float insideWidth, float outsideWidth, float insideHeight, float outsideHeight, out VertexBuffer vertBuffer, float innerHeight)
        {
            VertexPositionTexture[] vertArr = new VertexPositionTexture[8];

            Vector2[] corners = new Vector2[4];
            corners[0] = new Vector2(-1, -1);
            corners[1] = new Vector2(1, -1);
            corners[2] = new Vector2(1, 1);
            corners[3] = new Vector2(-1, 1);

            for (int i = 0; i < 4; i++)
            {
                vertArr[i * 2] = CreateVert(new Vector3((float)corners[i].X * insideWidth, innerHeight, (float)corners[i].Y * insideHeight));
                vertArr[i * 2 + 1] = CreateVert(new Vector3((float)corners[i].X * outsideWidth, 0, (float)corners[i].Y * outsideHeight));
            }

            vertBuffer = new VertexBuffer(device, VertexPositionTexture.SizeInBytes * vertArr.Length, BufferUsage.None);
            vertBuffer.SetData<VertexPositionTexture>(vertArr);

            // Built once and reused by every ring, since all rings share the same 8-vertex order.
            // There are 24 indices forming 8 triangles, two per side, and each side joins corner i
            // with corner i+1. The last pair, 7-1-6 and 6-1-0, wraps corner 3 back to corner 0.
            if (indexBuffer == null)
            {
                int[] indexArr = new int[24];
                indexArr[0] = 0;
                indexArr[1]  = 1;
                indexArr[2]  = 3;

                indexArr[3]  = 0;
                indexArr[4] = 3; 
                indexArr[5] = 2;

                indexArr[6]  = 2;
                indexArr[7]  = 3;
                indexArr[8]  = 5;

                indexArr[9]  = 2;
                indexArr[10] = 5;
                indexArr[11] = 4;

                indexArr[12] = 4;
                indexArr[13] = 5;
                indexArr[14] = 7;

                indexArr[15] = 4;
                indexArr[16] = 7;
                indexArr[17] = 6;

                indexArr[18] = 7;
                indexArr[19] = 1;
                indexArr[20] = 6;

                indexArr[21] = 6;
                indexArr[22] = 1;
                indexArr[23] = 0;

                // Each index is a 4-byte int, which matches the 32-bit element size.
                indexBuffer = new IndexBuffer(device, 4 * indexArr.Length, BufferUsage.None, IndexElementSize.ThirtyTwoBits);
                indexBuffer.SetData<int>(indexArr);
            }
        }
        #region Draw
        public void Draw(Camera camera, Player.BoardSideType boardTarget)
        {
            device.VertexDeclaration = vertDecl;
            Matrix wvp = world * camera.View * camera.Projection;
            borderEffect.Parameters["WorldViewProjection"].SetValue(wvp);
            backEffect.Parameters["WorldViewProjection"].SetValue(wvp);
            device.Indices = indexBuffer;

            // Culling stays off for every border piece, and Draw leaves it set to
            // counter-clockwise culling when it returns.
            device.RenderState.CullMode = CullMode.None;

            // Draw order is the wall with the background effect, then the ring with the border
            // texture, then the far background plane.
            backEffect.Begin();
            device.Vertices[0].SetSource(verticalBorderVertBuffer, 0, VertexPositionTexture.SizeInBytes);
            backEffect.CurrentTechnique.Passes[0].Begin();
            // Each ring draws 8 vertices as 8 triangles from the shared index buffer.
            device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, 8, 0, 8);
            backEffect.CurrentTechnique.Passes[0].End();
            backEffect.End();

            borderEffect.Begin();
            device.Vertices[0].SetSource(borderVertBuffer, 0, VertexPositionTexture.SizeInBytes);
            borderEffect.CurrentTechnique.Passes[0].Begin();
            device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, 8, 0, 8);
            borderEffect.CurrentTechnique.Passes[0].End();
            borderEffect.End();

            device.Vertices[0].SetSource(backVertBuffer, 0, VertexPositionTexture.SizeInBytes);
            backEffect.Begin();
            backEffect.CurrentTechnique.Passes[0].Begin();
            device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, 8, 0, 8);
            backEffect.CurrentTechnique.Passes[0].End();
            backEffect.End();

            bool survival = Detour.Gm.GameType == GameTypeType.SurvivalCompete || Detour.Gm.GameType == GameTypeType.SurvivalEndless;

            // Draw the goal line, unless the game is set to infinite.
            if (boardTarget != Player.BoardSideType.None && Detour.Gm.GameType != GameTypeType.TurretDefense)
            {
                // The strip offset is raised only for this draw and reset to 0 afterwards, because
                // the skull strip shares targetEffect. Survival modes show arrows here instead of
                // the goal texture.
                targetEffect.Parameters["planeoffsetY"].SetValue(.4f);
                DrawSingleBorder(boardTarget, ref wvp, survival ? arrowTexture : goalTexture);
                targetEffect.Parameters["planeoffsetY"].SetValue(0f);
            }

            if (survival)
            {
                // The skull strip is always drawn on the South side, whatever the target is.
                targetEffect.Parameters["planeoffsetY"].SetValue(.345f);
                DrawSingleBorder(Player.BoardSideType.South, ref wvp, skullTexture);
                targetEffect.Parameters["planeoffsetY"].SetValue(0f);
            }

            device.RenderState.CullMode = CullMode.CullCounterClockwiseFace;
        }

        /// <summary>
        /// North and South use the horizontal strip, and East and West use the vertical one. West
        /// and South are rotated by pi about Y onto the opposite side. The texture scale of 1/125
        /// equals the strip's width of 125.
        /// </summary>
        private void DrawSingleBorder(Player.BoardSideType boardTarget, ref Matrix wvp, Texture2D texture)
        {
            targetEffect.Parameters["PlaneTexture"].SetValue(texture);
            targetEffect.Parameters["scale"].SetValue(1.0f / 125.0f);
            float angle = (boardTarget == Player.BoardSideType.West || boardTarget == Player.BoardSideType.South) ? (float)Math.PI : 0;
            targetEffect.Parameters["WorldViewProjection"].SetValue(Matrix.CreateRotationY(angle) * wvp);
            device.Vertices[0].SetSource((boardTarget == Player.BoardSideType.North || boardTarget == Player.BoardSideType.South) ? targetVertBufferH : targetVertBufferV, 0, VertexPositionTexture.SizeInBytes);
            targetEffect.Begin();
            targetEffect.CurrentTechnique.Passes[0].Begin();
            // Four unindexed vertices drawn as a fan make two triangles.
            device.DrawPrimitives(PrimitiveType.TriangleFan, 0, 2);
            targetEffect.CurrentTechnique.Passes[0].End();
            targetEffect.End();
        }
        #endregion
    }
}
