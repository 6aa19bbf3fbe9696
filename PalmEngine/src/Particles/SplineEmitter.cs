/*
 * Moves the spray's origin along a path through given points over AnimationTime seconds. Positions
 * builds one curve per axis with evenly spaced keys. Update advances a path time from 0 towards 1
 * and disposes the emitter once it passes 1. EmitParticle samples the curves at that time to set
 * the spawn centre before the spray and world transforms run.
 */
using Microsoft.Xna.Framework;

namespace PalmEngine.Particles
{
    public class SplineEmitter : SprayEmitter
    {
        Curve animationPathX = new Curve();
        Curve animationPathY = new Curve();
        Curve animationPathZ = new Curve();
        public float AnimationTime = 3.0f;
        float pathTime;

        public Vector3[] Positions
        {
            set
            {
                // Assigning new points restarts the path from the first one.
                pathTime = 0;
                animationPathX.Keys.Clear();
                animationPathY.Keys.Clear();
                animationPathZ.Keys.Clear();
                // Keys are spaced by 1/n, so the last key sits below 1: with 4 points, keys land
                // at 0, 0.25, 0.5 and 0.75, and path times after 0.75 evaluate past the last key.
                float pos = 1f / value.Length;

                for (int i = 0; i < value.Length; i++)
                {
                    float path = i * pos;
                    animationPathX.Keys.Add(new CurveKey(path, value[i].X));
                    // Each axis feeds its own curve, so the point's Y ends up as the output Y.
                    animationPathY.Keys.Add(new CurveKey(path, value[i].Y));
                    animationPathZ.Keys.Add(new CurveKey(path, value[i].Z));
                }
            }
        }

        protected override void EmitParticle(ref Particle particle, ParticleSettings settings)
        {
            // The sampled point is doubled and written into the settings passed in, which
            // SprayEmitter then uses as the centre for its random offset.
            settings.Position = new Vector3(animationPathX.Evaluate(pathTime),
                                   animationPathY.Evaluate(pathTime),
                                   animationPathZ.Evaluate(pathTime)) * 2;

            base.EmitParticle(ref particle, settings);
        }

        private float? previousTime;

        protected internal override bool Update(float currentTime)
        {
            bool killed = false;

            // Seconds are turned into path progress: with AnimationTime 3, a 0.5 second update
            // advances pathTime by about 0.167.
            float elapsed = (currentTime - (previousTime ?? lastTime)) / AnimationTime;
            previousTime = currentTime;

            pathTime += elapsed;

            // If we reach the end kill this emitter
            if (pathTime > 1)
            {
                Dispose();
                killed = true;
            }

            base.Update(currentTime);

            return killed;
        }
    }
}
