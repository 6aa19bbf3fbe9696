/*
 * Draws the animated 3D scene behind the menus: a fixed backdrop model, plus a prop truck that now
 * and then drives across it and shakes the camera. The constructor loads both models, sets up the
 * main and shadow cameras, and gives the renderer drawScene as the callback for each pass. Update
 * runs the truck cycle through shared timers, where -1 means inactive: an idle countdown, a sound
 * lead-in, a one-second drive, and a camera wobble that starts partway through the drive.
 * DrawMenu3DBackgroundScreen turns the wobble into the camera look-at and renders the scene with
 * menu weather and menu post-processing settings.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using PalmEngine.Rendering;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Detour.Graphics;

namespace Detour.Screens
{
    public class MenuBackground
    {
        private Vector3 EyePoint = new Vector3(-1210, 410, -360);
        private Vector3 LookAt = new Vector3(4570, 414, 792);



        private Vector3 ShadowView = new Vector3(12770,3214,-408);
        /// <summary>
        /// Set by the constructor; the draw method returns early while it is null.
        /// </summary>
        public static MenuBackground Singleton = null;
        Model model = null;
        Camera camera = null;
        Camera shadowCamera = null;
        Renderer renderer = null;
        GrassShader grassShader;
        PostprocessShader postprocessShader;
        GraphicsDevice device;
        
        Model truckModel = null;
        /// <summary>
        /// Drive length in seconds; truckTimer holds the seconds into the drive, or -1 when no
        /// truck is shown.
        /// </summary>
        float truckTime = 1f;
        float truckTimer = -1;
        /// <summary>
        /// Seconds until the next drive: 47 for the first, then 60 to 360 chosen in Update.
        /// </summary>
        float truckFrequencySec = 47;
        /// <summary>
        /// Counts down the gap between the drive-by sound and the truck appearing; -1 when idle.
        /// </summary>
        float truckPresoundDelay = -1;
        bool truckRLDirection;
        Vector3 truckStartPos = new Vector3(-717, 221, -1197);
        Vector3 truckEndPos = new Vector3(-769, 221, 1055);

        float dt;


        /// <summary>
        /// Counts down from cameraWobbleTime to 0 while the camera shakes; -1 when still.
        /// </summary>
        float cameraWobbleTimer = -1;
        float cameraWobbleTime = 2.5f;

        public MenuBackground(GraphicsDevice device, ContentManager content)
        {
            Singleton = this;
            this.device = device;
            model = content.Load<Model>("Models\\FBX\\bg_menubackground");
            truckModel = content.Load<Model>("Models\\FBX\\bg_prop_truck");

            camera = new Camera();
            camera.DoViewCulling = false;
            SetupCamera();

            // The renderer calls drawScene once for each pass it draws.
            renderer = new Renderer(drawScene, device, content);


            renderer.ReflectionPlane = new Plane(Vector3.Up, -80);
            shadowCamera = new Camera();
            shadowCamera.View = Matrix.CreateLookAt(new Vector3(-258.7953f, -433.466f, 10.9657f), new Vector3(-259.6783f, -433.9072f, 11.12573f), Vector3.Up);
            shadowCamera.Projection = Matrix.CreateOrthographic(4000, 1600, -3000, 300);

            shadowCamera.DoViewCulling = false;
            renderer.ShadowCamera = shadowCamera;

            grassShader = Shader.GetShader<GrassShader>();
            postprocessShader = Shader.GetShader<PostprocessShader>();

            // Set only after every resource exists; drawing does nothing until then.
            isLoaded = true;

        }

        public void SetupCamera()
        {
            if (camera != null)
            {
                // For example, a 1280 by 720 screen gives an aspect ratio of about 1.78; the near
                // plane is at 8 and the far plane at 150000.
                float aspectRatio = (float)Detour.Gm.ScreenRect.Width / (float)Detour.Gm.ScreenRect.Height;
                camera.View = Matrix.CreateLookAt(EyePoint, LookAt, Vector3.Up);
                camera.Projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(25f), aspectRatio, 8, 150000f);
            }
        }





        volatile bool isLoaded = false;
        public void DrawMenu3DBackgroundScreen()
        {
            try
            {
                if (Singleton == null || !isLoaded)
                    return;

                // The shadow camera sits 10000 units back along the normalized sun direction from
                // a fixed point and looks back at that point.
                var sundir = new Vector3(0.930261f, 0.200000f, 0.000000f);
                sundir.Normalize();
                Vector3 start = new Vector3(-259.6783f, -433.9072f, 11.12573f);
                Vector3 end = start + sundir * 10000;

                shadowCamera.View = Matrix.CreateLookAt(end, start, Vector3.Up);
                shadowCamera.Projection = Matrix.CreateOrthographicOffCenter(-15000, 7000, -5000, 2000, -22000, 10000);
                shadowCamera.DoViewCulling = false;


                renderer.EnabledPasses = Pass.Bloom | Pass.Depth | Pass.Color | Pass.Transparents;

                // clear the fog-of-war
                FogOfWar.ClearFogOfWar(device);

                
                if (cameraWobbleTimer != -1)
                {
                    // The offsets scale with the timer to the fourth power (vertical) and squared
                    // (depth), so the shake fades as the timer drops. Its phase starts at 0
                    // because cameraWobbleTime minus the timer is 0 at the start. At a timer of 1,
                    // the peaks are 30 units vertically and 10 in depth.
                    LookAt = new Vector3(4570, 414 -  (cameraWobbleTimer * cameraWobbleTimer * cameraWobbleTimer * cameraWobbleTimer * 30 * (float)Math.Sin((cameraWobbleTime - cameraWobbleTimer) * 12)), 
                                            792 + (cameraWobbleTimer * cameraWobbleTimer * 10 * (float)Math.Sin((cameraWobbleTime - cameraWobbleTimer) * 6.7f)));
                }
                else
                {
                    LookAt = new Vector3(4570, 414, 792);
                }


                // Every frame the eye is set to these fixed values, replacing the initial EyePoint
                // used by SetupCamera.
                EyePoint.X = -1250;
                EyePoint.Y = 420;
                EyePoint.Z = -320;



                camera.View = Matrix.CreateLookAt(EyePoint, LookAt, Vector3.Up);
                camera.Position = EyePoint;

                grassShader.Size = 1.8f;

                model.Effect.Color = Vector3.One;
                postprocessShader.RadialBlurEffect = new Vector3(0.23f, 0.26f, 0);  // xy is the blur center, z is blur amount
                postprocessShader.BloomBlurAmount = 0.8f;

                renderer.DrawParticles = false;

                // Menu weather applies only to this render; restoring the old value leaves the
                // game's weather unchanged.
                var oldWeather = Weather.Current;
                Weather.Current = Weather.WeatherType.Menu;
                renderer.Draw(ref camera);
                Weather.Current = oldWeather;
                renderer.DrawParticles = Detour.Gm.ShowParticles;

                // Bloom blur goes back to zero after the menu render, so later drawing starts with
                // none.
                postprocessShader.BloomBlurAmount = 0;

                // Holding F11 requests a screenshot.
                ScreenshotUtility.SaveScreenshot(Detour.Gm.GraphicsDevice, Detour.Gm.CurrentKeyboardState.IsKeyDown(Keys.F11));

            }
            catch
            {
            }
        }




        /// <summary>
        /// Only one phase advances per call, checked in order: drive, sound lead-in, then idle
        /// countdown.
        /// </summary>
        public void Update()
        {
            if (cameraWobbleTimer != -1)
            {
                cameraWobbleTimer -= (float)Detour.Gt.ElapsedGameTime.TotalSeconds;
                if (cameraWobbleTimer <= 0)
                    cameraWobbleTimer = -1;
            }

            if (truckTimer != -1)
            {
                truckTimer += (float)Detour.Gt.ElapsedGameTime.TotalSeconds;
                if (truckTimer >= truckTime)
                {
                    truckTimer = -1;
                    // The next gap is 60 * (1 + r * 5) seconds for r in [0, 1); r = 0.5 gives 210
                    // seconds.
                    truckFrequencySec = 60 * (1 + (float)Detour.Rand.NextDouble() * 5);
                }
                else if (truckTimer > 0.7 && cameraWobbleTimer == -1)
                {
                    cameraWobbleTimer = cameraWobbleTime;
                }
            }
            else if (truckPresoundDelay != -1)
            {
                truckPresoundDelay -= (float)Detour.Gt.ElapsedGameTime.TotalSeconds;
                if (truckPresoundDelay <= 0)
                {
                    truckPresoundDelay = -1;
                    truckTimer = 0;
                }
            }
            else
            {
                truckFrequencySec -= (float)Detour.Gt.ElapsedGameTime.TotalSeconds;
                if (truckFrequencySec <= 0)
                {
                    // The direction is a coin flip. The same sound plays either way, followed by a
                    // 2.5 s lead-in for start-to-end or 2.0 s for end-to-start.
                    truckRLDirection = Detour.Rand.NextDouble() > 0.5;
                    if (truckRLDirection)
                    {
                        truckPresoundDelay = 2.5f;
                        Detour.Gm.PlayGlobalSfx("ambient_cardriveby");
                    }
                    else
                    {
                        truckPresoundDelay = 2.0f;
                        Detour.Gm.PlayGlobalSfx("ambient_cardriveby");
                    }

                }
            }
        }


        /// <summary>
        /// The truck moves linearly by truckTimer / truckTime, turned a quarter turn about Y to
        /// face its direction and scaled by 4.5. At a timer of 0.5 going start-to-end, it is at
        /// (-743, 221, -71).
        /// </summary>
        void drawScene(Pass currentPass, ref Camera camera)
        {
            Shader.Begin();
            model.Draw(camera, ref DetourModel.IdentityMat, Color.White);

            if (truckTimer != -1)
            {
                if (truckRLDirection)
                {
                    var mat = Matrix.CreateRotationY(MathHelper.PiOver2 * -1) * Matrix.CreateScale(4.5f) * Matrix.CreateTranslation(truckStartPos + (truckEndPos - truckStartPos) * (truckTimer / truckTime));
                    truckModel.Draw(camera, ref mat, Color.White);
                }
                else
                {
                    var mat = Matrix.CreateRotationY(MathHelper.PiOver2) * Matrix.CreateScale(4.5f) * Matrix.CreateTranslation(truckEndPos + (truckStartPos - truckEndPos) * (truckTimer / truckTime));
                    truckModel.Draw(camera, ref mat, Color.White);
                }

            }
            Shader.End();
        }
    }
}
