/*
 * Draws each frame as a sequence of passes chosen by the EnabledPasses flags. A shadow depth pass
 * fills the shadow map, a mirrored reflection pass fills a half-size map, and a bloom pass fills a
 * quarter-size buffer that is then blurred. The main depth and colour passes follow, then
 * post-processing adds bloom, applies refraction and copies the result to the screen. The scene
 * comes from the renderScene delegate, which Draw(Pass, ...) calls once per pass after selecting
 * the matching shader technique. Render targets, the sprite batch and the post-process shader are
 * static and shared by all instances.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using PalmEngine.Particles;
using Microsoft.Xna.Framework.Content;

namespace PalmEngine.Rendering
{
    public class Renderer
    {
        /// <summary>
        /// Clear colour for the shadow map and the depth buffer.
        /// </summary>
        public static Color GrClearColor = Color.Black;
        public static Vector3 ShadowViewDirection = new Vector3(0.333f, 0.333f, 0.333f);

        public delegate void RenderSceneDelegate(Pass pass, ref Camera camera);

        /// <summary>
        /// Set this after changing WindowWidth and WindowHeight; the next pass drawn recreates
        /// every render target at that size and clears the flag.
        /// </summary>
        public static bool CommitGraphicsChanges = false;

        public static int WindowWidth;
        public static int WindowHeight = 0;

        /// <summary>
        /// The reflection pass runs only once ReflectionPlane has been assigned.
        /// </summary>
        bool reflectionUsed = false;

        Plane reflectionPlane;

        RenderSceneDelegate renderScene;

        GraphicsDevice device;
        ContentManager content;

        /// <summary>
        /// Shared by all instances: it stops later constructors from creating targets again and
        /// tells the CreateRenderTargets methods to dispose the old set first.
        /// </summary>
        static bool rtCreated = false;

        /// <summary>
        /// Sizes per side relative to the back buffer: shadowmap, framebuffer and depthbuffer are
        /// full size, reflectionmap half and bloombuffer a quarter; the shadow map stores single
        /// floats.
        /// </summary>
        static RenderTarget2D shadowmap,
                              reflectionmap,
                              framebuffer,
                              bloombuffer,
                              depthbuffer;

        static Texture2D prevFramebuffer;

        /// <summary>
        /// Set to the camera passed to each public Draw call.
        /// </summary>
        public static Camera Camera = null;
        public Camera ShadowCamera = new Camera();
        Camera reflectionCamera = new Camera();
        Matrix reflectionMatrix = Matrix.Identity;

        LightingShader lightShader;
        WaterShader waterShader;
        static PostprocessShader postprocessShader;
        static RefractionShader refractionShader;

        static SpriteBatch spriteBatch;

        public bool DrawParticles = true;
        public bool DrawComplex = true;
        /// <summary>
        /// Bit flags tested with &amp;; only the colour pass is on by default.
        /// </summary>
        public Pass EnabledPasses = Pass.Color;

        public Renderer(RenderSceneDelegate renderScene, GraphicsDevice device, ContentManager content)
        {
            this.renderScene = renderScene;
            this.device = device;
            this.content = content;

            // Only the first Renderer builds the shared resources, using its own device; later
            // ones reuse them.
            if (!rtCreated)
            {
                // rtCreated is still false here, so no earlier targets are disposed.
                CreateRenderTargets();
                spriteBatch = new SpriteBatch(device);

                try
                {
                    // Tries the path under Models first and falls back to the plain Shaders path
                    // if that load throws.
                    postprocessShader = (PostprocessShader)content.Load<Shader>("Models\\Shaders\\PostprocessShader");
                }
                catch (Exception)
                {
                    postprocessShader = (PostprocessShader)content.Load<Shader>("Shaders\\PostprocessShader");
                }

                rtCreated = true;
            }
        }

        public Plane ReflectionPlane
        {
            get
            {
                return reflectionPlane;
            }

            set
            {
                // Assigning a plane turns reflection on; this property never turns it off.
                reflectionUsed = true;
                reflectionPlane = value;
                reflectionMatrix = Matrix.CreateReflection(value);
            }
        }

        public static Vector3 RadialBlurEffect
        {
            // Needs a Renderer constructed first, since the static post-process shader is loaded
            // there.
            set
            {
                postprocessShader.RadialBlurEffect = value;
            }
        }

        public static RenderTarget2D GetFramebuffer()
        {
            return framebuffer;
        }

        /// <summary>
        /// Any exception thrown during the frame is caught at the end, and the rest of the frame is
        /// skipped without being reported.
        /// </summary>
        public void Draw(ref Camera camera)
        {
            try
            {
                // A size change flagged between frames is applied before any pass draws.
                if (CommitGraphicsChanges)
                {
                    CreateRenderTargets(WindowWidth, WindowHeight);
                    CommitGraphicsChanges = false;
                }

                Camera = camera;

                if ((EnabledPasses & Pass.Depth) != 0)
                {
                    // When depth is the only enabled pass, the shadow view renders to the current
                    // target and is not bound to the lighting shader.
                    if (EnabledPasses != Pass.Depth)
                        device.SetRenderTarget(0, shadowmap);

                    device.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, GrClearColor, 1, 0);

                    Draw(Pass.Depth, ref ShadowCamera);

                    device.SetRenderTarget(0, null);

                    // The lighting shader is fetched lazily and retried each frame until GetShader
                    // returns one; the blur offsets and weights are set only on that first
                    // success.
                    if (lightShader == null)
                    {
                        lightShader = Shader.GetShader<LightingShader>();

                        if (lightShader != null)
                        {
                            float[] weights;
                            Vector2[] offsets;

                            GaussianBlurShader.CalculateParameters(0.00012f, 0.00012f, 16, out offsets, out weights, 8f);

                            lightShader.FilterOffset = offsets;
                            lightShader.FilterWeight = weights;
                        }
                    }

                    if (lightShader != null && EnabledPasses != Pass.Depth)
                    {
                        // The shadow map target was unbound just above, before its texture is read
                        // here.
                        lightShader.ShadowMap = shadowmap.GetTexture();
                        // XNA row-vector order: view first, then projection, matching the shadow
                        // camera used to draw the map.
                        lightShader.ShadowViewProjection = ShadowCamera.View * ShadowCamera.Projection;
                    }
                }

                if ((EnabledPasses & Pass.Reflection) != 0 && reflectionUsed)
                {
                    // The reflection camera copies the main camera's projection and culling choice
                    // and puts the reflection matrix in front of its view, so points are mirrored
                    // across the plane before the main view applies.
                    reflectionCamera.DoViewCulling = camera.DoViewCulling;
                    reflectionCamera.Projection = camera.Projection;
                    reflectionCamera.View = reflectionMatrix * camera.View;

                    if (EnabledPasses != Pass.Reflection)
                        device.SetRenderTarget(0, reflectionmap);

                    device.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Color.White, 1, 0);

                    device.ClipPlanes[0].IsEnabled = true;
                    // Because Projection is assigned above and that setter always marks the camera
                    // dirty, this branch runs on every reflection pass.
                    if (reflectionCamera.CameraDirty)
                    {
                        // Set Clip Plane
                        device.ClipPlanes[0].Plane = Plane.Transform(new Plane(reflectionPlane.Normal, reflectionPlane.D + 30.0f),
                                                                     reflectionCamera.View * reflectionCamera.Projection);

                        reflectionCamera.CameraDirty = false;
                    }

                    Draw(Pass.Reflection, ref reflectionCamera);

                    device.ClipPlanes[0].IsEnabled = false;

                    // When other passes follow, the reflection map becomes the water shader's
                    // reflection texture; that shader is looked up lazily.
                    if (EnabledPasses != Pass.Reflection)
                    {
                        device.SetRenderTarget(0, null);

                        if (waterShader == null)
                        {
                            waterShader = Shader.GetShader<WaterShader>();
                        }

                        if (waterShader != null)
                        {
                            waterShader.ReflectionMap = reflectionmap.GetTexture();
                        }
                    }
                }

                if ((EnabledPasses & Pass.Bloom) != 0)
                {
                    // Bloom geometry and particles go into the quarter-size buffer before it is
                    // blurred.
                    device.SetRenderTarget(0, bloombuffer);
                    device.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Color.Black, 1, 0);

                    Draw(Pass.Bloom, ref camera);

                    if (DrawParticles)
                    {
                        Shader.Begin();

                        ParticleEffect.Draw(ref camera);

                        Shader.End();
                    }

                    device.SetRenderTarget(0, null);

                    // Blurs the bloom buffer in place, reading its own texture and writing back
                    // into it.
                    GaussianBlurShader.BlurPass(device, bloombuffer, bloombuffer.GetTexture(), 1);

                    // An extra post-process pass runs on the blurred buffer only when
                    // BloomBlurAmount is positive.
                    if (postprocessShader.BloomBlurAmount > 0)
                    {
                        // The texture is taken before the buffer is bound again, because it is
                        // both the source and the target of this draw.
                        Texture2D blurBuffer = bloombuffer.GetTexture();
                        device.SetRenderTarget(0, bloombuffer);
                        spriteBatch.Begin(SpriteBlendMode.None, SpriteSortMode.Deferred, SaveStateMode.None);

                        Shader.Begin();
                        Shader.CurrentTechnique = TechniqueIndex.Color;

                        EffectPassCollection impPasses = postprocessShader.PreparePartPass();

                        impPasses[0].Begin();

                        spriteBatch.Draw(blurBuffer, Vector2.Zero, Color.TransparentWhite);

                        spriteBatch.End();

                        impPasses[0].End();

                        Shader.End();

                        device.SetRenderTarget(0, null);
                    }
                 }

                if ((EnabledPasses & Pass.Color) != 0)
                {
                    // Scene depth from the main camera goes into depthbuffer first; the refraction
                    // step reads it back as texture 1.
                    device.SetRenderTarget(0, depthbuffer);
                    device.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, GrClearColor, 1, 0);

                    Draw(Pass.Depth, ref camera);

                    if ((EnabledPasses & (Pass.Refraction | Pass.Bloom)) != 0)
                    {
                        device.SetRenderTarget(0, framebuffer);
                    }
                    else
                    {
                        device.SetRenderTarget(0, null);
                    }

                    // Only targets the framebuffer when refraction or bloom is on. Otherwise the
                    // colour pass draws directly to the screen.
                    device.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Microsoft.Xna.Framework.Graphics.Color.DarkBlue, 1, 0);

                    Draw(Pass.Color, ref camera);

                    // Transparent geometry draws after the opaque colour pass, so it lands over
                    // it.
                    if ((EnabledPasses & Pass.Transparents) != 0)
                    {
                        Draw(Pass.Transparents, ref camera);
                    }

                    if (DrawParticles)
                    {
                        // Particles use the transparents technique and draw last into the colour
                        // target.
                        Shader.CurrentTechnique = TechniqueIndex.Transparents;
                        Shader.Begin();

                        ParticleEffect.Draw(ref camera);

                        Shader.End();
                    }
                }

                // Bloom is added over the framebuffer, which is still bound, with depth test and
                // writes off. The quarter-size texture is stretched to the framebuffer rectangle,
                // so at 1280×720 a 320×180 bloom image covers all 1280×720 pixels.
                if ((EnabledPasses & (Pass.Refraction | Pass.Bloom)) != 0)
                {
                    spriteBatch.Begin(SpriteBlendMode.Additive);

                    device.RenderState.DepthBufferWriteEnable = false;
                    device.RenderState.DepthBufferEnable = false;

                    spriteBatch.Draw(bloombuffer.GetTexture(), new Rectangle(0, 0, framebuffer.Width, framebuffer.Height), Color.White);
                    spriteBatch.End();

                    // Unbinding the framebuffer lets its texture be read by the refraction step or
                    // the final copy.
                    device.SetRenderTarget(0, null);
                }

                if ((EnabledPasses & Pass.Refraction) != 0)
                {
                    // Snapshot of the composited frame, used both as the refraction shader's
                    // background and as the image copied back below.
                    Texture2D framebufferTexture = framebuffer.GetTexture();

                    if (refractionShader == null)
                    {
                        refractionShader = Shader.GetShader<RefractionShader>();
                    }

                    if (refractionShader != null)
                    {
                        refractionShader.Framebuffer = framebufferTexture;
                    }
                    
                    // The framebuffer is rebound and refilled from its own snapshot through
                    // post-process pass 1, with depthbuffer on sampler 1, before refractive
                    // geometry and particles draw over it.
                    device.SetRenderTarget(0, framebuffer);

                    device.Textures[1] = depthbuffer.GetTexture();

                    spriteBatch.Begin(SpriteBlendMode.None, SpriteSortMode.Deferred, SaveStateMode.None);

                    Shader.Begin();
                    Shader.CurrentTechnique = TechniqueIndex.Color;

                    EffectPassCollection impPasses = postprocessShader.PreparePartPass();

                    impPasses[1].Begin();

                    // The bloom composite switched depth off; refractive geometry drawn after this
                    // needs it back on.
                    device.RenderState.DepthBufferEnable = true;
                    device.RenderState.DepthBufferWriteEnable = true;

                    spriteBatch.Draw(framebufferTexture, Vector2.Zero, Color.TransparentWhite);

                    spriteBatch.End();

                    impPasses[1].End();

                    Shader.End();

                    Draw(Pass.Refraction, ref camera);

                    if (DrawParticles)
                    {
                        Shader.Begin();

                        ParticleEffect.Draw(ref camera);

                        Shader.End();
                    }

                    // Unbound again so the final copy can read the finished framebuffer.
                    device.SetRenderTarget(0, null);
                }
                else if ((EnabledPasses & Pass.Bloom) != 0)
                {
                    // Without refraction's pass 1 to turn depth back on, it is turned on here.
                    device.RenderState.DepthBufferEnable = true;
                    device.RenderState.DepthBufferWriteEnable = true;
                }

                // Put the frame buffer on screen using a sprite.
                if ((EnabledPasses & (Pass.Refraction | Pass.Bloom)) != 0)
                {
                    spriteBatch.Begin(SpriteBlendMode.None, SpriteSortMode.Deferred, SaveStateMode.None);

                    EffectPassCollection impPasses = null;

                    // With radial blur on, the copy to the screen goes through post-process pass
                    // 0; otherwise it is a plain sprite copy.
                    if (postprocessShader.RadialBlur)
                    {
                        Shader.Begin();
                        Shader.CurrentTechnique = TechniqueIndex.Color;

                        impPasses = postprocessShader.PreparePartPass();

                        impPasses[0].Begin();
                    }

                    spriteBatch.Draw(framebuffer.GetTexture(), Vector2.Zero, Color.TransparentWhite);
                    spriteBatch.End();

                    if (postprocessShader.RadialBlur)
                    {
                        impPasses[0].End();

                        Shader.End();
                    }
                }

                // The main camera counts as clean once a whole frame has used it.
                camera.CameraDirty = false;
            }
            catch
            {
            }
        }

        void Draw(Pass pass, ref Camera camera)
        {
            // Checked again here, so a size change flagged partway through a frame is applied
            // before the next pass.
            if (CommitGraphicsChanges)
            {
                CreateRenderTargets(WindowWidth, WindowHeight);
                CommitGraphicsChanges = false;
            }

            // Each pass selects its technique on the shared Shader state before the delegate draws
            // the scene.
            Shader.CurrentTechnique = PassToTechniqueIndex(pass);

            renderScene(pass, ref camera);
        }

        public static TechniqueIndex PassToTechniqueIndex(Pass pass)
        {
            switch (pass)
            {
                // Combined flags or unknown values fall through to the colour technique.
                default:
                case Pass.Color:
                    return TechniqueIndex.Color;

                case Pass.Depth:
                    return TechniqueIndex.Depth;

                case Pass.Transparents:
                    return TechniqueIndex.Transparents;

                case Pass.Reflection:
                    return TechniqueIndex.Reflection;

                case Pass.Refraction:
                    return TechniqueIndex.Refraction;

                case Pass.Bloom:
                    return TechniqueIndex.Bloom;
            }
        }

        RenderTarget2D CreateRenderTarget(GraphicsDevice device, int width, int height, SurfaceFormat format, RenderTargetUsage usage)
        {
            // One mip level, with the back buffer's multisample type and quality so the targets
            // match it.
            return new RenderTarget2D(device, width, height, 1, format, device.PresentationParameters.MultiSampleType, device.PresentationParameters.MultiSampleQuality, usage);
        }

        /// <summary>
        /// Sizes every target from the current back buffer by shifting: at 1280×720, reflectionmap
        /// is 640×360 and bloombuffer 320×180.
        /// </summary>
        public void CreateRenderTargets()
        {
            if (rtCreated)
            {
                shadowmap.Dispose();
                reflectionmap.Dispose();
                framebuffer.Dispose();
                bloombuffer.Dispose();
                depthbuffer.Dispose();
            }

            int width = device.PresentationParameters.BackBufferWidth, height = device.PresentationParameters.BackBufferHeight;

            shadowmap = CreateRenderTarget(device, width, height, SurfaceFormat.Single, RenderTargetUsage.DiscardContents);
            reflectionmap = CreateRenderTarget(device, width >> 1, height >> 1, SurfaceFormat.Color, RenderTargetUsage.DiscardContents);
            framebuffer = CreateRenderTarget(device, width, height, SurfaceFormat.Color, RenderTargetUsage.DiscardContents);
            bloombuffer = CreateRenderTarget(device, width >> 2, height >> 2, SurfaceFormat.Color, RenderTargetUsage.DiscardContents);
            depthbuffer = CreateRenderTarget(device, width, height, SurfaceFormat.Color, RenderTargetUsage.DiscardContents);
        }

        /// <summary>
        /// Same as the public overload but sized from the given width and height, which Draw passes
        /// as WindowWidth and WindowHeight.
        /// </summary>
        void CreateRenderTargets(int nWidth, int nHeight)
        {
            if (rtCreated)
            {
                shadowmap.Dispose();
                reflectionmap.Dispose();
                framebuffer.Dispose();
                bloombuffer.Dispose();
                depthbuffer.Dispose();
            }

            shadowmap = CreateRenderTarget(device, nWidth, nHeight, SurfaceFormat.Single, RenderTargetUsage.DiscardContents);
            reflectionmap = CreateRenderTarget(device, nWidth >> 1, nHeight >> 1, SurfaceFormat.Color, RenderTargetUsage.DiscardContents);
            framebuffer = CreateRenderTarget(device, nWidth, nHeight, SurfaceFormat.Color, RenderTargetUsage.DiscardContents);
            bloombuffer = CreateRenderTarget(device, nWidth >> 2, nHeight >> 2, SurfaceFormat.Color, RenderTargetUsage.DiscardContents);
            depthbuffer = CreateRenderTarget(device, nWidth, nHeight, SurfaceFormat.Color, RenderTargetUsage.DiscardContents);
        }
    }
}
