/*
 * Builds one shared mesh effect from embedded HLSL at runtime. Vertices are transformed by World,
 * View and Projection, and each pixel is the sampled texture multiplied by Color and Alpha, with
 * alpha blending on. GetInstance compiles the effect on first use and returns the same MeshShader
 * afterwards.
 */
using Microsoft.Xna.Framework.Graphics;

using Microsoft.Xna.Framework;

namespace PalmEngine.Rendering
{
    public class MeshShader : Shader
    {
        public override bool SupportsInstancing
        {
            get { return false; }
        }

        /// <summary>
        /// Color tints the texture and Alpha scales its opacity; the texture must be bound to
        /// sampler register s0.
        /// </summary>
        static string effectCode = @"
sampler Texture : register(s0);
float4x4 World;
float4x4 View;
float4x4 Projection;
float3 Color;
float3 ViewPosition;
float Alpha;

void VertexShader(
    float4 position : POSITION0,
    float2 texCoord : TEXCOORD0,
    out float4 oPosition : POSITION0,
    out float2 oTexCoord : TEXCOORD0
    )
{
    float4 worldPosition = mul(position, World);
	float4 viewPosition = mul(worldPosition, View);
	oPosition = mul(viewPosition, Projection);    

    oTexCoord = texCoord;
}

float4 PixelShader(
    float2 texCoord : TEXCOORD0) : COLOR0
{
    return tex2D(Texture, texCoord) * float4(Color, Alpha);
}

technique RenderMesh
{
    pass Color
    {
        AlphaBlendEnable = true;
        AlphaTestEnable = false;

        VertexShader = compile vs_1_1 VertexShader();
        PixelShader = compile ps_1_1 PixelShader();
    }
}
";

        static MeshShader instance = null;
        /// <summary>
        /// Lazily creates the single instance with the device of the first call; later calls ignore
        /// their device argument and return the cached instance.
        /// </summary>
        public static MeshShader GetInstance(GraphicsDevice device)
        {
            if (instance == null)
            {
                CompiledEffect compiled = Effect.CompileEffectFromSource(effectCode, null, null, CompilerOptions.None, TargetPlatform.Windows);
                byte[] code = Effect.CompileEffectFromSource(effectCode, null, null, CompilerOptions.None, TargetPlatform.Xbox360).GetEffectCode();
                code = compiled.GetEffectCode();

                // The effect is built from the Windows-target bytecode with its own new
                // EffectPool, so its parameters are not shared with other effects.
                Effect effect = new Effect(device, code, CompilerOptions.None, new EffectPool());
                instance = new MeshShader(effect);
            }

            return instance;
        }

        /// <summary>
        /// Private, so instances only come from GetInstance.
        /// </summary>
        private MeshShader(Effect effect) : base(effect) { }
    }
}
