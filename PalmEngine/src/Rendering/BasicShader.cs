/*
 * Plain shader wrapper with no extra parameters and no instancing; ShaderReader falls back to it
 * when no matching type exists.
 */
using Microsoft.Xna.Framework.Graphics;

namespace PalmEngine.Rendering
{
    public class BasicShader : Shader
    {
        public BasicShader(Effect effect)
            : base(effect)
        { }

        public override bool SupportsInstancing
        {
            get { return false; }
        }
    }
}
