/*
 * Runs a particle system in which each effect stores its particles as four-vertex quads in a ring
 * buffer that emitters fill and that is drawn with user-indexed triangle lists. Every constructed
 * effect joins a static list, and nothing happens until the first effect has supplied the shared
 * shader. Static Update advances one shared clock, then each effect updates its emitters and
 * expires particles older than MaxLife. Static Draw picks the effects that match the current
 * shader technique and draws them with a matching pass. CreateEmitter reuses pooled emitters or
 * builds new ones and grows the buffers, emitters add particles through Push, and
 * ParticleEffectReader builds one effect per settings entry from content.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

using System;
using System.Collections.Generic;

namespace PalmEngine.Particles
{
    public sealed class ParticleEffect : IDisposable, IComparable<ParticleEffect>
    {
        /// <summary>
        /// Emitters attached to this effect; their count sets the buffer capacity.
        /// </summary>
        private LinkedList<Emitter> emitterInstances = new LinkedList<Emitter>();
        /// <summary>
        /// Every constructed effect is added here; Dispose empties an effect but leaves it in the
        /// list.
        /// </summary>
        private static List<ParticleEffect> effectList = new List<ParticleEffect>();
        /// <summary>
        /// Squared distance to the camera, used only for sorting; stays infinite until the first
        /// transparent draw.
        /// </summary>
        private float cameraDistance = float.PositiveInfinity;
        public ParticleSettings Settings;
        
        /// <summary>
        /// Capacity in particles; the vertex array holds four entries per particle.
        /// </summary>
        private int particleCount;
        private int particlesPerEmitter;
        /// <summary>
        /// Vertex indices into the ring, always multiples of 4: firstParticle is the slot the next
        /// Push writes and lastParticle is the oldest live quad; equal values mean empty.
        /// </summary>
        private int firstParticle;
        private int lastParticle;
        private int primitiveCount;

        private Particle[] particles;
        private int[] indices;

        /// <summary>
        /// Shared by all effects; each constructor overwrites it, so the last effect constructed
        /// supplies the device.
        /// </summary>
        private static GraphicsDevice Device = null;
        private static PalmEngine.Rendering.ParticleShader shader = null;
        /// <summary>
        /// One clock shared by every effect, advanced only by static Update.
        /// </summary>
        private static float currentTime = 0;
        
        /// <summary>
        /// Pool shared across effects, so an emitter released by one effect can be reused by
        /// another.
        /// </summary>
        private static Stack<Emitter> instancePool = new Stack<Emitter>();
		private static bool isInit = false;
		public static List<string> DataFiles = new List<string>();

        /// <summary>
        /// Constructor for the effect
        /// </summary>
        public ParticleEffect(PalmEngine.Rendering.ParticleShader shader, GraphicsDevice device, ParticleSettings settings) : base()
        {
            Device = device;
            this.Settings = settings;
            effectList.Add(this);

            if (ParticleEffect.shader == null)
                ParticleEffect.shader = shader;

            // Truncated count of particles one emitter can have alive at once, e.g. MaxLife 2 and
            // EmitInterval 0.1 give 20.
            particlesPerEmitter = (int)(settings.MaxLife / settings.EmitInterval);
        }

        /// <summary>
        /// Grows the buffers only, keeping existing vertices and indices, and prepares just the new
        /// quads; e.g. going from 20 to 40 particles gives 160 vertices, 80 triangles and 240
        /// indices, with the loop running i = 20..39.
        /// </summary>
        private void SetupParticles(int particleCount)
        {
            if (particleCount <= this.particleCount)
                return;

            Particle[] oldParticles = particles;
            this.particles = new Particle[particleCount * 4];
            this.primitiveCount = particleCount * 2;
            if (oldParticles != null)
                Array.Copy(oldParticles, particles, oldParticles.Length);

            int[] oldIndices = indices;
            this.indices = new int[primitiveCount * 3];
            // New indices are appended after the copied ones.
            int indexCount = oldIndices != null ? oldIndices.Length : 0;
            if (oldIndices != null)
                Array.Copy(oldIndices, indices, oldIndices.Length);

            for (int i = oldParticles != null ? oldParticles.Length / 4 : 0; i < particleCount; i++)
            {
                int p = i << 2;
                // The four corners get texture coordinates (0,0), (1,0), (1,1) and (0,1); Push
                // never writes TexCoord, so these tell the corners apart.
                particles[p + 0].TexCoord = Vector2.Zero;
                particles[p + 1].TexCoord = Vector2.UnitX;
                particles[p + 2].TexCoord = Vector2.One;
                particles[p + 3].TexCoord = Vector2.UnitY;

                // Two triangles per quad, 0-2-1 and 0-3-2, using indices local to the quad.
                indices[indexCount++] = p + 0;
                indices[indexCount++] = p + 2;
                indices[indexCount++] = p + 1;
                indices[indexCount++] = p + 0;
                indices[indexCount++] = p + 3;
                indices[indexCount++] = p + 2;
            }
            this.particleCount = particleCount;
        }

        internal void Draw()
        {
            // The ring fills downward, so the live range runs from the quad after firstParticle up
            // to and including lastParticle; when it wraps it is drawn in two calls, the tail of
            // the array and then the start.
            if (lastParticle == firstParticle)
                return;
            // Only start can wrap: lastParticle is at most Length-4, so end is at most Length;
            // e.g. Length 80 with firstParticle 76 gives start 0.
            int start = firstParticle + 4;
            int end = lastParticle + 4;
            if (start == particles.Length)
                start = 0;
            if (end > start)
            {
                // Every quad uses the same index pattern, so the indices start at 0 and the vertex
                // range starts at the first live quad. The primitive count is the vertex count
                // halved, which is two triangles per four vertices.
                Device.DrawUserIndexedPrimitives<Particle>(PrimitiveType.TriangleList, particles, start, end - start,
                    indices, 0, (end - start) >> 1);
            }
            else
            {
                // Wrapped case, e.g. Length 80, firstParticle 60, lastParticle 12: vertices 64..79
                // are drawn first (16 vertices, 8 triangles), then 0..15.
                Device.DrawUserIndexedPrimitives<Particle>(PrimitiveType.TriangleList, particles, start, particles.Length - start,
                    indices, 0, (particles.Length - start) >> 1);
                if (end > 0)
                {
                    Device.DrawUserIndexedPrimitives<Particle>(PrimitiveType.TriangleList, particles, 0, end,
                        indices, 0, end >> 1);
                }
            }
        }

        /// <summary>
        /// Performs updates and expires dead particles
        /// </summary>
        private void UpdateEmitters()
        {
            // Iteration stops at the first emitter whose Update returns true, so the emitters
            // after it are not updated in that frame.
            foreach (Emitter ep in emitterInstances)
            {
                if (ep.Update(currentTime))
                    break;
            }
                
            // expire dead particles
            while (firstParticle != lastParticle)
            {
                // Quads are stored in creation order, so expiry stops at the first quad still
                // alive; e.g. MaxLife 2 at time 10 keeps a quad created at 8.5.
                if (currentTime - particles[lastParticle].CreationTime < Settings.MaxLife)
                    break;

                // Step from the oldest quad toward newer ones, which sit at lower indices,
                // wrapping past 0 to the end of the array.
                lastParticle -= 4;

                if (lastParticle < 0)
                    lastParticle += particles.Length;
            }
        }
        
        /// <summary>
        /// Draws all the added particle effects
        /// </summary>
        public static void Draw(ref PalmEngine.Rendering.Camera camera)
        {
        	// Stays null until an effect has been constructed.
        	if(shader == null)
        	 	return;
	
	                if(shader.IsTechniqueValid)
                {
					shader.View = camera.View;
                    shader.Projection = camera.Projection;
        
            // ignore depth writes and alpha testing
            Device.RenderState.DepthBufferEnable = true;
            // Depth testing stays on so scenery hides particles, but with writes off particles do
            // not hide one another.
            Device.RenderState.DepthBufferWriteEnable = false;
            Device.RenderState.AlphaTestEnable = false;
            Device.VertexDeclaration = Particle.GetVertexDeclaration(Device);

			// if in transparent mode, sort the effects
			if (Rendering.Shader.CurrentTechnique == Rendering.TechniqueIndex.Transparents)
			{

                for (int e = 0; e < effectList.Count; e++)
                {
                    // Squared length skips the square root and keeps the same ordering.
                    effectList[e].cameraDistance = (effectList[e].Settings.Position - camera.Position).LengthSquared();
				}
				// CompareTo is reversed, so effects end up farthest first; the static list keeps
				// this order afterwards.
				effectList.Sort();
			}               

            EffectPassCollection passes = shader.PreparePartPass();

                        foreach (ParticleEffect effect in effectList)
            {
                // select the appropriate rendering blend mode
                if ((Rendering.Shader.CurrentTechnique == Rendering.TechniqueIndex.Transparents &&
                    effect.Settings.BlendMode < ParticleBlendMode.Refraction) ||
                    (Rendering.Shader.CurrentTechnique == Rendering.TechniqueIndex.Refraction &&
                    effect.Settings.BlendMode == ParticleBlendMode.Refraction) || 
                    (Rendering.Shader.CurrentTechnique == Rendering.TechniqueIndex.Bloom &&
                    effect.Settings.BlendMode == ParticleBlendMode.Bloom))
                {
                    effect.Settings.SetParameters(ref shader);
                    
                    // begin the shader pass and draw the particles
                    int pass = (int)effect.Settings.BlendMode;
                    if (Rendering.Shader.CurrentTechnique == Rendering.TechniqueIndex.Refraction || Rendering.Shader.CurrentTechnique == Rendering.TechniqueIndex.Bloom)
                        pass = 0;
                    passes[pass].Begin();
                    effect.Draw();
                    passes[pass].End();
                }
            }

            // The device is left in standard alpha blending after the effects are drawn.
            Device.RenderState.SourceBlend = Blend.SourceAlpha;
            Device.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
                }
        }
        
     	// Performs updates on all particle effects
        public static void Update(float dt)
        {
	        if(shader == null)
        	 	return;
	        
            // Advanced before the shader and the emitters read it, so expiry and the shader use
            // the same time.
            currentTime += dt;
	        shader.CurrentTime = currentTime;

            for (int i = 0; i < effectList.Count; i++)
                effectList[i].UpdateEmitters();
        }

        /// <summary>
        /// Used to clear all particle effects
        /// </summary>
        public static void ClearParticles()
        {
            // Disposing only empties each effect; all effects stay registered.
            for (int i = effectList.Count - 1; i >= 0; i--)
            {
                effectList[i].Dispose();
            }
        }

        public T CreateEmitter<T>(Matrix world) where T : Emitter
        {
            Emitter em = null;
            // Pops until a T is found; popped emitters of other types are dropped from the pool.
            while (instancePool.Count > 0)
            {
                em = instancePool.Pop();
                if (em is T)
                    break;
            }

            if (!(em is T))
                em = (Emitter)(typeof(T).GetConstructors()[0].Invoke(null));

            // Every field is reset here because a pooled emitter still holds state from its last
            // use; lastTime = currentTime makes emission start now.
            em.effect = this;
            em.emitInterval = Settings.EmitInterval;
            em.lastTime = currentTime;
            em.World = world;
            em.Initialise();

            emitterInstances.AddLast(em);
            // Capacity grows with the number of emitters and never shrinks, e.g. a third emitter
            // at 20 per emitter needs 60 particles.
            SetupParticles(particlesPerEmitter * emitterInstances.Count);
            return em as T;
        }

        internal void DisposeEmitter(Emitter emitter)
        {
            // Only emitters attached to this effect are handled; timed, force and spline emitters
            // are detached but not pooled.
            if (emitterInstances.Remove(emitter))
            {
                if (emitter is TimedEmitter || emitter is ForceEmitter || emitter is SplineEmitter)
                    return;

                instancePool.Push(emitter);
            }
        }

        internal void Push(ref Particle p)
        {
            // The same particle data goes into all four vertices, and the shader tells the corners
            // apart by the texture coordinates set up earlier.
            for (int i = 0; i < 4; i++)
            {
                particles[firstParticle + i].CreationTime = p.CreationTime;
                particles[firstParticle + i].Position = p.Position;
                particles[firstParticle + i].Velocity = p.Velocity;
                particles[firstParticle + i].Random = p.Random;
                particles[firstParticle + i].Scale = p.Scale;
            }

            firstParticle -= 4;

            if (firstParticle < 0)
                firstParticle += particles.Length;

            // When the write slot reaches the oldest quad the ring is full, so the oldest quad is
            // dropped; e.g. Length 80, firstParticle 0 becomes 76, and if lastParticle was 76 it
            // moves to 72.
            if (lastParticle == firstParticle)
            {
                lastParticle = firstParticle - 4;

                if (lastParticle < 0)
                    lastParticle = particles.Length - 4;
            }
        }

        public void Dispose()
        {
            emitterInstances.Clear();
            // Marks the ring empty without freeing the arrays; the effect stays in the static
            // list.
            firstParticle = lastParticle;
        }
        
        public int CompareTo(ParticleEffect other)
        {
			// Reversed comparison, so a larger distance sorts first.
			return other.cameraDistance.CompareTo(this.cameraDistance);
        }

        public override string ToString()
        {
            return Settings.ToString();
        }

        public static void InitialiseReloading()
        {
            // Sets the flag once, and only after data files have been registered.
            if (isInit || DataFiles.Count == 0)
                return;

            isInit = true;
        }
        
        /// <summary>
        /// Counts vertices, four per particle, not particles; e.g. firstParticle 60 and
        /// lastParticle 76 give 16.
        /// </summary>
        public int VisibleParticles
        {
            get
            {
                if (lastParticle > firstParticle)
                    return lastParticle - firstParticle;
                if (lastParticle != firstParticle)
                    return particles.Length - firstParticle + lastParticle;
                return 0;
            }
        }

    }

    public class ParticleEffectReader :
        ContentTypeReader<ParticleEffect[]>
    {
        /// <summary>
        /// Reads one shader reference shared by all the effects, then one effect per settings
        /// entry; the cast throws if the referenced shader is not a ParticleShader.
        /// </summary>
        protected override ParticleEffect[] Read(ContentReader input, ParticleEffect[] existingInstance)
        {
            Rendering.ParticleShader shader = (Rendering.ParticleShader)input.ReadExternalReference<Rendering.Shader>();
            ParticleSettings[] settings = input.ReadObject<ParticleSettings[]>();
            ParticleEffect[] instance = new ParticleEffect[settings.Length];
            for (int i = 0; i < instance.Length; i++)
            {
                instance[i] = new ParticleEffect(shader, shader.GraphicsDevice, settings[i]);
            }
            return instance;
        }
    }
}
