/*
 * Spawns particles into a ParticleEffect at a steady rate and places them in world space. Update
 * makes one particle per emitInterval of elapsed time and stamps each with a creation time, scale
 * and random value. EmitParticle, which subclasses override and then call down to, sets the
 * particle's position and velocity before it is pushed to the effect. Setting World caches the
 * rotation and scale that the base EmitParticle applies.
 */
using System;
using Microsoft.Xna.Framework;

namespace PalmEngine.Particles
{
    public abstract class Emitter : IDisposable
    {
        /// <summary>
        /// Seconds between particles; Update only leaves its loop when this is positive.
        /// </summary>
        internal float emitInterval;
        protected static Random random = new Random();
        protected float scale = 1;
        internal ParticleEffect effect;
        /// <summary>
        /// Creation time of the next particle; each emitted particle moves it on by one interval.
        /// </summary>
        protected internal float lastTime;

        protected Matrix world;
        protected Quaternion rotation;

        /// <summary>
        /// Decomposes only when the matrix changes. Scale is the length of the scale vector, so a
        /// uniform scale of 1 gives about 1.732, not 1.
        /// </summary>
        public Matrix World
        {
            set
            {
                if (world != value)
                {
                    world = value;
                    Vector3 scaleVector, translation;
                    world.Decompose(out scaleVector, out rotation, out translation);
                    scale = scaleVector.Length();
                }
            }
        }

        public ParticleSettings Settings
        {
            get
            {
                return effect.Settings;
            }
        }

        protected virtual void EmitParticle(ref Particle particle, ParticleSettings settings)
        {
            // Position gets the full world transform including translation, while velocity is only
            // rotated, so moving or scaling the emitter never changes particle speed.
            particle.Position = Vector3.Transform(particle.Position, world);
            particle.Velocity = Vector3.Transform(particle.Velocity, rotation);
        }

        protected internal virtual bool Update(float currentTime)
        {
            // Emission stops one interval short of currentTime: with emitInterval 0.1, lastTime 0
            // and currentTime 0.35, t is 0.25 and particles are made at 0, 0.1 and 0.2, leaving
            // lastTime at 0.3.
            float t = currentTime - emitInterval;

            // Keep creating particles until we've caught up with the seconds elapsed so far.
            while (lastTime < t)
            {
                // Create the particle
                Particle particle = new Particle();
                particle.CreationTime = lastTime;
                particle.Scale = scale;
                particle.Random = (float)random.NextDouble();

                // Emit it
                EmitParticle(ref particle, effect.Settings);
                effect.Push(ref particle);

                lastTime += emitInterval;
            }

            // The base emitter never ends by itself; subclasses return true once they have
            // disposed themselves.
            return false;
        }

        public void Dispose()
        {
            // Asks the owning effect to drop this emitter.
            effect.DisposeEmitter(this);
        }

        protected internal virtual void Initialise()
        {
        }
    }
}
