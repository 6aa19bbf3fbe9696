/*
 * Describes weather presets loaded through the XNA content pipeline. A WeatherSettings holds an
 * array of named WeatherSetting entries, and each entry gives a sky map, the sky gradient colours,
 * two directional lights and fog.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using System.Runtime.InteropServices;
using PalmEngine.Particles;


namespace PalmEngine
{
    public class WeatherSettings
    {
        public WeatherSetting[] Weather;

        /// <summary>
        /// Marked optional, so content with no SourceFile entry still deserialises.
        /// </summary>
        [ContentSerializer(Optional = true)]
        public string SourceFile;
    }

    public class WeatherSetting
    {
        public string Name;

        public string SkyMap;
        public Vector3 SideColor;
        public Vector3 CentreColor;

        public Vector3 Light0Direction;
        public Vector3 Light0Color;
        public Vector3 Light1Direction;
        public Vector3 Light1Color;

        public Vector3 FogColor;
        public float FogDistance;
    }
}
