/*
 * Wraps the water effect's wave parameters (wavelength, amplitude, speed, direction and
 * steepness), its reflection, normal and sky maps, and an accumulated time. Initialise binds the
 * parameters and pushes default wave sets through the setters in a fixed order, because Steepness
 * divides by values that the Wavelength and Amplitude setters store. LoadContent loads the noise
 * normal map and, when the effect has one, the sky map. DoUpdate advances Time.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using PalmEngine.Particles;
using System.IO;

namespace PalmEngine.Rendering
{
    public class WaterShader : Shader
    {
        /// <summary>
        /// Only the first WaveCount entries of each array are converted, normalised or scaled, even
        /// though the defaults hold three.
        /// </summary>
        public const int WaveCount = 2;

        EffectParameter wavelength, amplitude, speed, direction, steepness, time;
        EffectParameter reflectionmap, normalmap, skymap;

        private float currentTime = 0.0f;
        
        float[] wavelengthVal;
        float[] amplitudeVal;

        public WaterShader(Effect effect) : base(effect) { }

        public override bool SupportsInstancing
        {
            get { return false; }
        }

        protected override void Initialise(Effect effect)
        {
            base.Initialise(effect);

            wavelength = effect.Parameters["Wavelength"];
            amplitude = effect.Parameters["Amplitude"];
            speed = effect.Parameters["Speed"];
            direction = effect.Parameters["Direction"];
            steepness = effect.Parameters["Steepness"];
            time = effect.Parameters["Time"];

            reflectionmap = effect.Parameters["ReflectionMap"];
            normalmap = effect.Parameters["NormalMap"];
            skymap = effect.Parameters["SkyMap"];

            // Order matters: Steepness reads amplitudeVal and wavelengthVal, so Wavelength and
            // Amplitude must be set before it.
            Wavelength = new float[] { 0.05f, 0.025f, 0.01f };
            Amplitude = new float[] { 2.0f, 4.0f, 10.0f };
            Speed = new float[] { 3.0f, 0.3f, 0.8f };
            Direction = new Vector2[] { new Vector2(-0.5f, -0.7f), new Vector2(0.5f, 0.1f), new Vector2(0.3f, -0.6f) };
            Steepness = new float[] { 0.001f, 0.05f, 0.4f };
        }

        protected internal override void LoadContent(ContentManager content, string path)
        {
            // The noise normal map is always loaded, relative to the path ShaderReader passes,
            // which is one level above the shader asset's folder.
            normalmap.SetValue(content.Load<Texture2D>(Path.Combine(path,"Textures\\prop_noise")));

            if (skymap != null)
                skymap.SetValue(content.Load<Texture2D>(Path.Combine(path, "Textures\\sky")));
        }

        public float[] Wavelength { set {
            if (wavelength == null)
                return;

            wavelengthVal = new float[3];
            for (int i = 0; i < WaveCount; i++)
            {
                // Stores the angular wavenumber 2π / wavelength for later use by Steepness; for
                // example, 0.05 gives about 125.66. The effect itself receives the raw
                // wavelengths.
                wavelengthVal[i] = (float)Math.PI * 2.0f / value[i];
            }
            wavelength.SetValue(value);
        } }
        public float[] Amplitude { set {
            if (amplitude == null)
                return;

            amplitudeVal = value;
            amplitude.SetValue(value);
        } }
        public float[] Speed { set {
            if (speed == null)
                return;

            speed.SetValue(value);
        } }
        public Vector2[] Direction { set {
            if (direction == null)
                return;

            // Vector2 elements are normalised in place, so the caller's array is changed.
            for (int i = 0; i < WaveCount; i++) { value[i].Normalize(); }
            direction.SetValue(value);
        } }
        public float[] Steepness { set {
            if (steepness == null)
                return;

            for (int i = 0; i < WaveCount; i++)
            {
                // Scales each steepness by 1 / (2 · amplitude · wavenumber), writing back into the
                // caller's array. For example, the first default wave gives 0.001 / (2 · 2 ·
                // 125.66) ≈ 0.000002.
                value[i] = value[i] / (amplitudeVal[i] * wavelengthVal[i] * 2.0f);
            }

            steepness.SetValue(value);
        } }
        public float Time { set { time.SetValue(value); } }

        public Texture2D ReflectionMap { set { reflectionmap.SetValue(value); } }
        public Texture2D SkyMap { set { skymap.SetValue(value); } }

        protected override void DoUpdate(float dt)
        {
            // Adds the elapsed time to the running total and sends that total to the effect.
            Time = currentTime += dt;
        }
    }
}
