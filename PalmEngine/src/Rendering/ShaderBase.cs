/*
 * Numbers the rendering techniques and derives a Pass bit flag from each index, so a set of passes
 * can be combined and tested as one mask.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

using Light = PalmEngine.Rendering.Light;

namespace PalmEngine.Rendering
{
	public enum TechniqueIndex
	{
		Color = 0,
		Depth = 1,
		Transparents = 2,
        Reflection = 3,
        Refraction = 4,
        Bloom = 5,
	}

	public enum PIXOption
	{
		DisallowProfiling = 1,
	}

	public enum Pass
	{
		Color = 1 << (int)TechniqueIndex.Color,
		Depth = 1 << (int)TechniqueIndex.Depth,
		Transparents = 1 << (int)TechniqueIndex.Transparents,
        Reflection = 1 << (int)TechniqueIndex.Reflection,
        Refraction = 1 << (int)TechniqueIndex.Refraction,
        Bloom = 1 << (int)TechniqueIndex.Bloom,
		/// <summary>
		/// All covers all six technique bits, and NoShadow is every bit except Depth.
		/// </summary>
		All = Color | Depth | Transparents | Reflection | Refraction | Bloom,
		NoShadow = All & ~Depth,
	}
}
