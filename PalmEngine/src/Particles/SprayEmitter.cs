/*
 * Spawns each particle at a random point in a box and with a random velocity in a range, then
 * applies the emitter's world transform.
 */
using Microsoft.Xna.Framework;

namespace PalmEngine.Particles
{
    public class SprayEmitter : Emitter
    {
        protected override void EmitParticle(ref Particle particle, ParticleSettings settings)
        {
            // Each axis adds MaxPosition times a fraction in [0, 1), so the box reaches from
            // Position towards MaxPosition only, not around it.
            particle.Position = settings.Position + new Vector3(
                settings.MaxPosition.X * (float)random.NextDouble(),
                settings.MaxPosition.Y * (float)random.NextDouble(),
                settings.MaxPosition.Z * (float)random.NextDouble());

            // Velocity is uniform per axis between MinVelocity and MaxVelocity.
            Vector3 delta = settings.MaxVelocity - settings.MinVelocity;

            particle.Velocity = settings.MinVelocity + new Vector3(
                delta.X * (float)random.NextDouble(),
                delta.Y * (float)random.NextDouble(),
                delta.Z * (float)random.NextDouble());

            base.EmitParticle(ref particle, settings);
        }
    }
}
