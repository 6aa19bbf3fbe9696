/*
 * Draws red laser beams between paired source and target points and emits particles along each
 * one. A shared plane model and a particle emitter are loaded on first use and kept in static
 * fields for every later call. Each beam is drawn as two crossed planes stretched from source to
 * target, and all planes go out in one draw call.
 */
using System;
using PalmEngine.Rendering;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using PalmEngine.Particles;

namespace Detour.Graphics
{
    public static class Laser
    {
        const float laserWidth = 2f;
        private static Model laserModel = null;
        private static ForceEmitter laserEmitter = null;

        /// <summary>
        /// Loads content on first call only, so the game's graphics device and content manager must
        /// be ready before the first draw.
        /// </summary>
        private static void ensureLaserModel()
        {
            if (laserModel == null)
                laserModel = MeshUtility.CreatePlane(Detour.Gm.GraphicsDevice, Detour.Gm.Content.Load<Shader>("Models\\Shaders\\LaserShader"), null);

            if (laserEmitter == null)
            {
                ParticleEffect[] effects = Detour.Gm.Content.Load<ParticleEffect[]>("Models\\Data\\laserEffect");

                laserEmitter = effects[0].CreateEmitter<ForceEmitter>(Matrix.Identity);
            }

        }

        public static void DrawLaserBeams(Camera camera, Vector3[] sourcePos, Vector3[] targetPos)
        {
            ensureLaserModel();
            laserModel.Effect.Color = new Vector3(1, 0, 0);

            // Two matrices per beam, and targetPos must hold at least as many points as sourcePos.
            Matrix[] matrices = new Matrix[sourcePos.Length * 2];

            for (int i = 0; i < sourcePos.Length; i++)
            {
                Vector3 diff = targetPos[i] - sourcePos[i];
                float width = diff.Length();

                // The yaw comes from the horizontal X/Z direction and the pitch from height over
                // horizontal length, turning the plane's X axis toward the target.
                float yAng = -(float)Math.Atan2(diff.Z, diff.X);
                float zAng = (float)Math.Atan2(diff.Y, Math.Sqrt(diff.X * diff.X + diff.Z * diff.Z));

                // The length is scaled to the beam distance and the cross-section to 30; for
                // source (0,0,0) and target (100,0,0), width is 100 and both angles are 0.
                matrices[i * 2] = Matrix.CreateTranslation(.5f, 0, 0) * Matrix.CreateScale(width, 30, 30) * Matrix.CreateRotationZ(zAng) * Matrix.CreateRotationY(yAng) * Matrix.CreateTranslation(sourcePos[i]);
                // The same plane turned 90 degrees about its long axis, so each beam is two
                // crossed planes.
                matrices[i * 2 + 1] = Matrix.CreateRotationX(MathHelper.ToRadians(90)) * matrices[i * 2];
                // The single emitter is reused for each beam: its spread and world matrix are
                // reset, then 40 particles are emitted.
                laserEmitter.Settings.MaxPosition.X = width;
                laserEmitter.World =  Matrix.CreateRotationZ(zAng) * Matrix.CreateRotationY(yAng) * Matrix.CreateTranslation(sourcePos[i]);
                laserEmitter.Emit(40);
            }

            laserModel.Draw(camera, matrices, matrices.Length, Color.White);
        }
    }
}
