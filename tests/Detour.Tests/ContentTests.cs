/*
 * Writes placeholder content into a temporary folder unique to this test instance by running a
 * Python script, then reads it back through a ContentManager. The manager's services return a
 * graphics-device service that holds no device. The test loads models, shaders, particle effects
 * and weather settings from that folder and checks their contents. PlaceholderContent must run
 * before any Load, and Dispose deletes the folder afterwards.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using PalmEngine;
using PalmEngine.Particles;
using PalmEngine.Rendering;
using Xunit;

namespace Detour.Tests
{
    public class ContentTests : IDisposable
    {
        /// <summary>
        /// A new GUID for each instance keeps runs from sharing or reusing a folder.
        /// </summary>
        readonly string root = Path.Combine(Path.GetTempPath(), "detour-content-" + Guid.NewGuid().ToString("N"));

        /// <summary>Content readers ask the services for the graphics device; there is no window
        /// here, so the device they hand on to the resources they make is null.</summary>
        class Services : IServiceProvider, IGraphicsDeviceService
        {
            public GraphicsDevice GraphicsDevice { get { return null; } }

            public object GetService(Type serviceType)
            {
                // Any service other than the graphics-device one is answered with null.
                return serviceType == typeof(IGraphicsDeviceService) ? this : null;
            }
        }

        /// <summary>Writes the placeholder content with the build's own tool into a fresh folder.</summary>
        ContentManager PlaceholderContent([CallerFilePath] string thisFile = "")
        {
            // CallerFilePath fills thisFile with this source file's path at compile time, so the
            // script is found from the source tree rather than from the working directory.
            string tool = Path.Combine(Path.GetDirectoryName(thisFile), "..", "..", "stubs", "ContentPlaceholders", "make_placeholders.py");
            // Both paths are quoted so that spaces in them do not split the arguments.
            using (Process process = Process.Start(new ProcessStartInfo("python3", "\"" + tool + "\" \"" + root + "\"") { UseShellExecute = false }))
            {
                process.WaitForExit();
                // A non-zero exit fails the test before any content is loaded.
                Assert.Equal(0, process.ExitCode);
            }
            return new ContentManager(new Services()) { RootDirectory = root };
        }

        public void Dispose()
        {
            // The check lets Dispose succeed even when the script failed before creating the
            // folder.
            if (Directory.Exists(root))
                Directory.Delete(root, true);
        }

        [Fact]
        public void PalmEngineReadersLoadThePlaceholderContent()
        {
            ContentManager content = PlaceholderContent();

            Model dynamite = content.Load<Model>("Models\\FBX\\prop_dynamite");
            Assert.Equal("Models\\FBX\\prop_dynamite", dynamite.Name);
            // Assert.Same requires the model's effect and this direct load to be one instance,
            // which the content manager's per-name cache provides.
            Assert.Same(content.Load<Shader>("Models/Shaders/LightingShader"), dynamite.Effect);
            Assert.Equal(2, ((Spline)dynamite.Data.Data[0]).Positions.Length);
            Assert.Single(dynamite.ParticleEffects);

            // The water shader loads its textures from beside its own folder.
            Assert.IsType<WaterShader>(content.Load<Model>("Models\\FBX\\tile_water").Effect);

            ParticleEffect[] laser = content.Load<ParticleEffect[]>("Models\\Data\\laserEffect");
            Assert.Equal(4, laser[0].Settings.Tint.Length);
            Assert.Equal(0.1f, laser[0].Settings.EmitInterval);

            Assert.IsType<PostprocessShader>(content.Load<Shader>("Models\\Shaders\\PostprocessShader"));

            WeatherSettings weather = content.Load<WeatherSettings>("Weather");
            WeatherSetting day = Array.Find(weather.Weather, w => w.Name == "Day");
            Assert.Equal("Models\\Textures\\sky", day.SkyMap);
            Assert.Equal(4000f, day.FogDistance);

            // Loading a name with no file behind it throws rather than returning null.
            Assert.Throws<ContentLoadException>(() => content.Load<Texture2D>("GUI\\not_an_asset"));
        }
    }
}
