/*
 * Holds the emitter settings for one particle effect as a named, positioned marker. SetParameters
 * copies the frame, gravity, rotation range, lifetime and four size and tint keyframes into a
 * ParticleShader. The velocity range, MaxPosition, emit interval and blend mode are not passed by
 * that method.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using PalmEngine.Rendering;

namespace PalmEngine.Particles
{
    public class ParticleSettings : Marker
    {
        public Vector3 MaxPosition;
        
        public Vector3 MinVelocity = new Vector3(-10, 0, -10);
        public Vector3 MaxVelocity = new Vector3(10, 100, 10);
        public Vector3 Gravity;
        public float RotationMin;
        public float RotationMax;
        public float MaxLife = 1;
        public float EmitInterval = 0.01f;
        public ParticleBlendMode BlendMode;
        public int Frame;

        /// <summary>
        /// The default tint stays white while alpha ramps from 0 to 1 over the first 0.3 of the
        /// time range, holds at 1 until 0.7, then falls back to 0 at 1.
        /// </summary>
        public TintKeyframe[] Tint = new TintKeyframe[]
        {
            new TintKeyframe(0, new Vector4(1,1,1,0)), new TintKeyframe(0.3f, new Vector4(1,1,1,1)),
            new TintKeyframe(0.7f, new Vector4(1,1,1,1)), new TintKeyframe(1, new Vector4(1,1,1,0))
        };
        /// <summary>
        /// The default size stays at 5 across all four keys.
        /// </summary>
        public Keyframe[] Size = new Keyframe[]
        {
            new Keyframe(0, 5), new Keyframe(0.4f, 5),
            new Keyframe(0.6f, 5), new Keyframe(1, 5)
        };

        /// <summary>
        /// Exactly four keyframes are copied from each array, so Size and Tint need at least four
        /// entries or an IndexOutOfRangeException is thrown; entries past the fourth are ignored.
        /// </summary>
        internal void SetParameters(ref ParticleShader shader)
        {
            shader.Frame = this.Frame;
            // The up vector is always the world Y axis, whatever the settings hold.
            shader.UpVector = Vector3.UnitY;
                shader.Gravity = this.Gravity;
                shader.RotationMax = this.RotationMax;
                shader.RotationMin = this.RotationMin;
                shader.MaxLife = this.MaxLife;
                for (int i = 0; i < 4; i++)
                {                    
                    shader.Size[i].Time = this.Size[i].Time;
                    shader.Size[i].Value = this.Size[i].Value;

                    shader.Tint[i].Time = this.Tint[i].Time;
                    shader.Tint[i].Tint = this.Tint[i].Tint;
                }
        }        

        public override string ToString()
        {
            return "Particle: " + Name;
        }

        public struct TintKeyframe
        {
            public float Time;
            public Vector4 Tint;

            public TintKeyframe(float time, Vector4 tint) { this.Time = time; this.Tint = tint;}
        }

        public struct Keyframe
        {
            public float Time;
            public float Value;            

            public Keyframe(float time, float value) 
            { 
                this.Time = time; 
                this.Value = value; 
            }
        }
    }
}
