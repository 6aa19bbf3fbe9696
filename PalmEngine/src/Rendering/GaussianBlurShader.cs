/*
 * Performs a separable Gaussian blur with an effect compiled at run time from the embedded HLSL.
 * Both static entry points call EnsureInstance, which builds one shared shader instance on first
 * use. Static fields also hold the sprite batch, the intermediate render target and the resolved
 * back buffer, so every caller shares them. Initialise looks up the effect parameters and
 * precomputes horizontal and vertical 16-tap offsets and weights from the back buffer size. Each
 * blur draws the source into the intermediate target with horizontal taps, then draws that result
 * into the destination with vertical taps.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PalmEngine.Rendering
{
    public class GaussianBlurShader : Shader
    {
        /// <summary>
        /// Must equal the 16-element BlurOffset and BlurWeight arrays and the loop count in
        /// effectCode.
        /// </summary>
        private const int BLURSAMPLES = 16;

        private EffectParameter blurOffsetP;
        private EffectParameter blurWeightP;
        private EffectParameter blurAmountP;

        float[] blurWeightV;
        float[] blurWeightH;
        Vector2[] blurOffsetV;
        Vector2[] blurOffsetH;

        public override bool SupportsInstancing { get { return false; } }

        /// <summary>
        /// Loads the effect code from memory into an instance of the Gaussian Blur shader.
        /// </summary>
        private static void EnsureInstance(GraphicsDevice device)
        {
            if (GaussianBlurShader.instance == null)
            {
                // Only the Windows-target compile result is used to create the effect below.
                CompiledEffect compiledEffect = Effect.CompileEffectFromSource(effectCode, null, null, CompilerOptions.None, TargetPlatform.Windows);
                Effect.CompileEffectFromSource(effectCode, null, null, CompilerOptions.None, TargetPlatform.Xbox360).GetEffectCode();
                
                Effect effect = new Effect(device, compiledEffect.GetEffectCode(), CompilerOptions.None, new EffectPool());
                GaussianBlurShader.instance = new GaussianBlurShader(effect);
            }
        }

        /// <summary>
        /// The constructor initialises the properties of this class.
        /// </summary>
        public GaussianBlurShader(Effect effect)
            : base(effect)
        {
            // Every construction replaces the shared instance, so the shader built last is the one
            // the static methods draw with.
            GaussianBlurShader.instance = this;
        }
        protected override void Initialise(Effect effect)
        {
            this.blurOffsetP = effect.Parameters["BlurOffset"];
            this.blurWeightP = effect.Parameters["BlurWeight"];
            this.blurAmountP = effect.Parameters["BlurAmount"];

            // Offsets step one back-buffer pixel along x; for example, a 1280-wide buffer gives dx
            // = 1/1280 in texture coordinates. The value 8 is the curve's spread in sample-index
            // units.
            CalculateParameters(1.0f / effect.GraphicsDevice.PresentationParameters.BackBufferWidth, 0, BLURSAMPLES, out this.blurOffsetH, out this.blurWeightH, 8.0f);
            // The vertical pass uses the same scheme, stepping one pixel along y.
            CalculateParameters(0, 1.0f / effect.GraphicsDevice.PresentationParameters.BackBufferHeight, BLURSAMPLES, out this.blurOffsetV, out this.blurWeightV, 8.0f);
        }

        /// <summary>
        /// Applies the Gaussian blur shader with specified VALUE to texture stored
        /// in backbuffer.    
        /// </summary>
        public static void BlurBackbuffer(GraphicsDevice device, float blurAmount)
        {
            EnsureInstance(device);

            // Created once on the first call, at the back buffer's size at that time, and reused
            // afterwards.
            if (resolvedBackbuffer == null)
            {
                resolvedBackbuffer = new ResolveTexture2D(device,
                    device.PresentationParameters.BackBufferWidth,
                    device.PresentationParameters.BackBufferHeight,
                    1, SurfaceFormat.Color);
            }

            // Copies the current back buffer into a texture so it can be sampled as the blur
            // source.
            device.ResolveBackBuffer(resolvedBackbuffer);

            // The blurred image is written into this render target. It is then drawn unblended at
            // the origin onto whichever target is bound after BlurPass, which leaves the back
            // buffer selected.
            RenderTarget2D target = Renderer.GetFramebuffer();
            instance.BlurPass(target, resolvedBackbuffer, blurAmount);

            spriteBatch.Begin(SpriteBlendMode.None);
            
            spriteBatch.Draw(target.GetTexture(), Vector2.Zero, Microsoft.Xna.Framework.Graphics.Color.White);
            spriteBatch.End();
        }

        public static void BlurPass(GraphicsDevice device, RenderTarget2D target, Texture2D texture, float blurAmount)
        {
            EnsureInstance(device);

            instance.BlurPass(target, texture, blurAmount);
        }

        /// <summary>
        /// Performs the two pass blur.
        /// </summary>
        void BlurPass(RenderTarget2D target, Texture2D texture, float blurAmount)
        {
            Rectangle rect = new Rectangle(0, 0, target.Width, target.Height);
            // The shader multiplies every offset by this value, so 2 doubles the tap spacing while
            // the weights stay fixed.
            this.blurAmountP.SetValue(blurAmount);

            // BlurBackbuffer's final draw relies on this lazy creation having run inside BlurPass
            // first.
            if (spriteBatch == null)
            {
                spriteBatch = new SpriteBatch(this.GraphicsDevice);
            }

            // The intermediate target is rebuilt, and the old one disposed, whenever the
            // destination's size or format differs, so the horizontal pass always matches the
            // destination.
            if (blurTarget == null || blurTarget.Width != target.Width || blurTarget.Height != target.Height || blurTarget.Format != target.Format)
            {
                if (blurTarget != null)
                {
                    blurTarget.Dispose();
                }
                blurTarget = new RenderTarget2D(this.GraphicsDevice, target.Width, target.Height, 1, target.Format,
                    this.GraphicsDevice.PresentationParameters.MultiSampleType, this.GraphicsDevice.PresentationParameters.MultiSampleQuality);
            }

            // Horizontal pass
            this.GraphicsDevice.SetRenderTarget(0, blurTarget);
            this.DrawPass(blurWeightH, blurOffsetH, rect, texture);
            // The intermediate target must be unbound before GetTexture can return its contents.
            this.GraphicsDevice.SetRenderTarget(0, null);

            Texture2D tempTexture = blurTarget.GetTexture();

            // Vertical pass
            this.GraphicsDevice.SetRenderTarget(0, target);
            // Reads the horizontal result from the intermediate target, separate from the surface
            // being rendered.
            this.DrawPass(blurWeightV, blurOffsetV, rect, tempTexture);
            this.GraphicsDevice.SetRenderTarget(0, null);
        }

        /// <summary>
        /// Performs the blur pass.
        /// </summary>
        void DrawPass(float[] blurWeight, Vector2[] blurOffset, Rectangle position, Texture2D texture)
        {
            this.blurWeightP.SetValue(blurWeight);
            this.blurOffsetP.SetValue(blurOffset);

            // Immediate sort mode issues the sprite draw at once, while the effect pass begun
            // below is active, so the blur pixel shader does the shading. Blend mode None
            // overwrites the target.
            spriteBatch.Begin(SpriteBlendMode.None, SpriteSortMode.Immediate, SaveStateMode.None);
            effect.Begin();
            effect.CurrentTechnique.Passes[0].Begin();

            spriteBatch.Draw(texture, position, Microsoft.Xna.Framework.Graphics.Color.White);
            
            spriteBatch.End();
            effect.CurrentTechnique.Passes[0].End();
            effect.End();
        }

        public static void CalculateParameters(float dx, float dy, int sampleCount,
            out Vector2[] sampleOffsets,
            out float[] sampleWeights, float BlurAmount)
        {
            // Samples are filled in pairs: slots 2i and 2i+1 share the weight for index i and get
            // opposite offsets. With 16 samples, i = 0 puts both slots at the centre, and i = 1 to
            // 7 give offsets of 3.5, 5.5, and so on up to 15.5 steps. An odd count leaves the last
            // slot with zero weight and zero offset.
            sampleWeights = new float[sampleCount];
            sampleOffsets = new Vector2[sampleCount];
            sampleWeights[0] = 0.0f;
            sampleOffsets[0] = Vector2.Zero;
            float totalWeight = sampleWeights[0];

            float weight, offset;
            Vector2 offsetVector;
            for (int i = 0; i < sampleCount / 2; i++)
            {
                weight = GaussianCurve(i, BlurAmount);

                sampleWeights[i * 2] = weight;
                sampleWeights[i * 2 + 1] = weight;

                // Both slots of a pair are counted, including the two centre slots.
                totalWeight += weight * 2;

                // The centre pair needs a zero offset; later pairs start at 3.5 steps and are
                // spaced two steps apart.
                if (i <= 0)
                    offset = 0;
                else
                    offset = (i * 2) + (1.5f);

                offsetVector = new Vector2(dx * offset, dy * offset);

                sampleOffsets[i * 2] = offsetVector;
                sampleOffsets[(i * 2) + 1] = -offsetVector;
            }

            // Dividing by the total makes the weights sum to 1, so the blur keeps the image
            // brightness.
            for (int i = 0; i < sampleCount; i++)
            {
                sampleWeights[i] = sampleWeights[i] / totalWeight;
            }
        }

        static float GaussianCurve(float n, float BlurAmount)
        {
            // The leading factor is the same for every sample and cancels in the normalisation, so
            // only the exponential term, with spread BlurAmount, sets the relative weights.
            return (float)((1 / Math.Sqrt(2 * Math.PI * BlurAmount)) * Math.Exp(-(n * n) / (2 * BlurAmount * BlurAmount)));
        }

        static string effectCode =
"\r\n" +
"sampler Texture : register(s0) = sampler_state\r\n" +
"{\r\n" +
"\tMinFilter = point;\r\n" +
"\tMagFilter = point;\r\n" +
"};\r\n" +
"\r\n" +
"// Danger, #define BLURSAMPLES 16 bombs the C# build for XBox but not for Windows.  So we put the consatant in instead.\r\n" +
"float2 BlurOffset[16];\r\n" +
"float BlurWeight[16];\r\n" +
"float BlurAmount;\r\n" +
"\r\n" +
"float4 PixelShader(\r\n" +
"    float2 texCoord : TEXCOORD0) : COLOR0\r\n" +
"{\r\n" +
"    float4 color = float4(0,0,0,0);\r\n" +
"    for (int i = 0; i<16; i++)\r\n" +
"    {\r\n" +
"        color += tex2D(Texture, texCoord + (BlurOffset[i] * BlurAmount)) * BlurWeight[i];\r\n" +
"    }\r\n" +
"    return color;\r\n" +
"}\r\n" +
"\r\n" +
"technique RenderBlur\r\n" +
"{\r\n" +
"    pass RenderBlur\r\n" +
"    {\r\n" +
"        AlphaBlendEnable = false;\r\n" +
"        PixelShader = compile ps_2_0 PixelShader();\r\n" +
"    }\r\n" +
"}\r\n"
;

        static GaussianBlurShader instance = null;
        static ResolveTexture2D resolvedBackbuffer = null;
        static SpriteBatch spriteBatch = null;
        static RenderTarget2D blurTarget = null;
    }
}
