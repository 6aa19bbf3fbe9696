/*
 * Lists the blend modes a particle effect can be drawn with; their order and numeric values
 * matter.
 */
using System.Xml.Serialization;
using System.IO.IsolatedStorage;
using System.Runtime.Serialization.Formatters.Binary;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework;

namespace PalmEngine.Particles
{
	public enum ParticleBlendMode
	{
		AlphaBlend,
		AlphaBlendPalette,
		AdditiveBlend,
        /// <summary>
        /// Members declared before Refraction are the ones drawn during the transparent technique.
        /// </summary>
        Refraction,
        Bloom,
	}
}
