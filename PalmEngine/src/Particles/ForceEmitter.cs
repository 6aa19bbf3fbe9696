/*
 * Two emitters built on the spray behaviour. ForceEmitter emits nothing on its own and only
 * releases bursts on request. TimedEmitter emits at the normal rate until its lifetime runs out,
 * then disposes itself and reports that through Update's return value.
 */
using System;
using Microsoft.Xna.Framework;
using PalmEngine.Rendering;

namespace PalmEngine.Particles
{
    public class ForceEmitter : SprayEmitter
    {
        protected internal override bool Update(float currentTime)
        {
            // Keeping lastTime at the latest update time means Emit stamps particles with the
            // current time.
            lastTime = currentTime;

            return false;
        }

        public void Emit(int count)
        {
            for (int i = 0; i < count; i++)
            {
                // Create the particle
                Particle particle = new Particle();
                // Every particle in one burst shares this creation time.
                particle.CreationTime = lastTime;
                particle.Scale = scale;
                particle.Random = (float)random.NextDouble();

                // Emit it
                EmitParticle(ref particle, effect.Settings);
                effect.Push(ref particle);
            }
        }
    }


    public class TimedEmitter : SprayEmitter
    {
        public float Lifetime;

        private float? previousTime;

        protected internal override bool Update(float currentTime)
        {
            // The first call has no previous time, so elapsed is measured from lastTime.
            float elapsed = currentTime - (previousTime ?? lastTime);
            previousTime = currentTime;
            bool killed = false;

            // If lifetime expires kill this emitter
            Lifetime -= elapsed;

            if (Lifetime <= 0)
            {
                Dispose();
                killed = true;
            }

            // Runs even after disposal, so the last frame still emits its catch-up particles.
            base.Update(currentTime);

            return killed;
        }
    }
}
