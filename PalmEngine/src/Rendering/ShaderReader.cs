/*
 * Content reader that turns a compiled shader asset into a Shader object. It reads a type name, a
 * source file path and the effect, then builds the matching Shader subclass around the effect,
 * falling back to BasicShader. Finally it lets the shader load its own content and records the
 * source file if that file exists on disk.
 */
using System;
using Microsoft.Xna.Framework.Content;
using System.IO;
using Microsoft.Xna.Framework.Graphics;
using System.Reflection;

namespace PalmEngine.Rendering
{
    public class ShaderReader : ContentTypeReader<Shader>
    {
        protected override Shader Read(ContentReader input, Shader existingInstance)
        {
            string shaderTypeName = input.ReadString();
            string sourceFile = input.ReadString();

            Effect fx = input.ReadObject<Effect>();

            // Type.GetType with only a namespace-qualified name searches the calling assembly and
            // mscorlib, so the name must match a class in PalmEngine.Rendering; if it doesn't, the
            // name of the first technique is tried.
            Type shaderType = Type.GetType("PalmEngine.Rendering." + shaderTypeName);
            if (shaderType == null)
                shaderType = Type.GetType("PalmEngine.Rendering." + fx.Techniques[0].Name);

            if (shaderType != null)
            {
                try
                {
                    ConstructorInfo info = shaderType.GetConstructors()[0];
                    // The first constructor must take just the Effect. A TargetInvocationException
                    // is unwrapped so the constructor's own exception reaches the caller.
                    existingInstance = (Shader)info.Invoke(new object[] { fx });
                }
                catch (TargetInvocationException ex)
                {
                    throw ex.InnerException;
                }
            }
            else
                existingInstance = new BasicShader(fx);

            // Content paths are resolved one level above the asset's folder; for example, asset
            // "Shaders\Water" yields "Shaders\..", which is the content root.
            existingInstance.LoadContent(input.ContentManager, Path.Combine(Path.GetDirectoryName(input.AssetName), ".."));

            if (File.Exists(sourceFile))
                existingInstance.SetSourceFile(sourceFile);

            return existingInstance;
        }
    }
}
