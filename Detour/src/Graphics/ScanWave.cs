/*
 * Draws a flat circular wave mesh at height 500, centred on a player's factory tile or on the map
 * centre, and clips it with four planes tied to the map size. SetParameters must run first: it
 * decides visibility, builds the world matrix and sets the shader's colour, alpha and MaxClip.
 * Draw then uses that matrix, enables the clip planes only for its own draw call, and disables
 * them again.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using PalmEngine.Rendering;
using PalmEngine;

namespace Detour.Graphics
{
    public class ScanWave
    {
        /// <summary>
        /// Set by the constructor, so it refers to the most recently constructed wave.
        /// </summary>
        public static ScanWave Instance;

        private ScanWaveShader shader;
        private Model circle;

        private Matrix world;

        public bool Visible { get; set; }

        private GraphicsDevice device;
        Plane[] cullPlanes = new Plane[4];

        public ScanWave(ContentManager content, GraphicsDevice device)
        {
            Instance = this;
            this.device = device;

            shader = (ScanWaveShader)content.Load<Shader>(@"Models\Shaders\ScanWaveShader"); 
            circle = MeshUtility.CreateCircle(device, shader, null); 

            // These two planes depend only on the fixed 128 offset, so they are built once here.
            cullPlanes[0] = new Plane(Vector3.UnitX, 128);
            cullPlanes[1] = new Plane(Vector3.UnitZ, 128);
        }

        public void Draw(Camera camera)
        {
            if (!Visible) return;

			// These two depend on the current map size, so they are rebuilt on every draw.
			cullPlanes[2] = new Plane(-Vector3.UnitX, Detour.Sc.WidthInUnits - 128);
			cullPlanes[3] = new Plane(-Vector3.UnitZ, Detour.Sc.HeightInUnits - 128);

            Matrix invCamera = camera.View * camera.Projection;
        
            for (int i = 0; i < 4; i++)
            {
                // The device gets the planes after they are transformed by the camera's
                // view-projection matrix, so they are recomputed each frame as the camera moves.
                device.ClipPlanes[i].Plane = Plane.Transform(cullPlanes[i], invCamera);
                device.ClipPlanes[i].IsEnabled = true;
            }

            circle.Draw(camera, ref world, Detour.Gm.ALocalGamer.PositionColorColor);

            // Turned off right away so that later draws are not clipped by these planes.
            device.ClipPlanes.DisableAll();
        }

        public void SetParameters(Player player, float percent, float maxRadius)
        {
            // A percent of zero or below hides the wave and leaves the previous world matrix and
            // shader values as they were.
            Visible = percent > 0;
            if (!Visible) return;

            Vector3 loc = new Vector3(Detour.Sc.WidthInUnits / 2, 500, Detour.Sc.HeightInUnits / 2);
            if (player != null && player.FactoryTile != null)
            {
                loc = player.FactoryTile.LocationWorld;
                loc.Y = 500;
            }

            // Radius grows linearly with percent: with maxRadius 3 and percent 0.5, the scale is 3
            // × 0.5 × 4 = 6 times TileSpacing.
            world = Matrix.CreateScale(maxRadius * percent * Scenario.TileSpacing * 4) * 
                Matrix.CreateTranslation(loc);

            // A null player keeps whatever colour the shader last had.
            if (player != null)
                ((Shader)shader).Color = player.PositionColorColor.ToVector3();
            ((Shader)shader).Alpha = percent;
            shader.MaxClip = new Vector2(Detour.Sc.WidthInUnits, Detour.Sc.HeightInUnits);
        }
    }
}
