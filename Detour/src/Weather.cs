/*
 * Keeps the current weather and applies its lighting, fog and sky to the shared shaders.
 * Initialize must run first: it stores the content manager, fills the settings table from the
 * "Weather" asset and loads the icons. Setting Current then looks up the matching setting and
 * pushes it into the lighting and water shaders. The string and icon helpers map a weather type to
 * display text and a texture for menus.
 */
namespace Detour
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.Graphics;
    using PalmEngine;
    using PalmEngine.Rendering;
    using System;
    using System.Collections.Generic;

    public static class Weather
    {
        private static LightingShader lightingShader = null;
        /// <summary>
        /// Mirrors the Light0Direction last applied through Current; it stays zero until a weather
        /// setting has been applied.
        /// </summary>
        public static Vector3 LightDirection = Vector3.Zero;
        private static WaterShader waterShader = null;
        /// <summary>
        /// Filled once by setupWeather and keyed by the parsed enum value of each setting's Name.
        /// </summary>
        private static Dictionary<WeatherType, WeatherSetting> weatherSettings = new Dictionary<WeatherType, WeatherSetting>();
        public static Texture2D WeatherIconDay;
        public static Texture2D WeatherIconDawn;
        public static Texture2D WeatherIconNight;
        public static Texture2D WeatherIconMoonlit;
        public static Texture2D WeatherIconStorm;
        private static ContentManager content;
        /// <summary>
        /// Starts as None until a weather is successfully applied.
        /// </summary>
        private static WeatherType current = WeatherType.None;

        /// <summary>
        /// Menu and None have no case of their own and, like any other unmatched value, fall back
        /// to the day string.
        /// </summary>
        public static string WeatherTypeToString(WeatherType t)
        {
            switch (t)
            {
                case WeatherType.Day:
                    return global::Detour.Properties.Resources.editoptions_board_weather_day;

                case WeatherType.Night:
                    return global::Detour.Properties.Resources.editoptions_board_weather_night;

                case WeatherType.Storm:
                    return global::Detour.Properties.Resources.editoptions_board_weather_storm;

                case WeatherType.Dawn:
                    return global::Detour.Properties.Resources.editoptions_board_weather_dawn;

                case WeatherType.Dull:
                    return global::Detour.Properties.Resources.editoptions_board_weather_dull;

                case WeatherType.Evening:
                    return global::Detour.Properties.Resources.editoptions_board_weather_evening;

                case WeatherType.Overcast:
                    return global::Detour.Properties.Resources.editoptions_board_weather_overcast;

                case WeatherType.Romantic:
                    return global::Detour.Properties.Resources.editoptions_board_weather_romantic;

                case WeatherType.Summer:
                    return global::Detour.Properties.Resources.editoptions_board_weather_summer;

                case WeatherType.Cloudy:
                    return global::Detour.Properties.Resources.editoptions_board_weather_cloudy;

                case WeatherType.CloudyNight:
                    return global::Detour.Properties.Resources.editoptions_board_weather_cloudynight;
            }
            return global::Detour.Properties.Resources.editoptions_board_weather_day;
        }

        public static void Initialize(GraphicsDevice device, ContentManager content)
        {
            Weather.content = content;
            WeatherSettings settings = content.Load<WeatherSettings>("Weather");
            setupWeather(settings);
            // The icons are loaded through Detour.Gm.Content rather than the content parameter.
            WeatherIconDay = Detour.Gm.Content.Load<Texture2D>(@"GUI\icon_day");
            WeatherIconDawn = Detour.Gm.Content.Load<Texture2D>(@"GUI\icon_dawn");
            WeatherIconNight = Detour.Gm.Content.Load<Texture2D>(@"GUI\icon_night");
            WeatherIconMoonlit = Detour.Gm.Content.Load<Texture2D>(@"GUI\icon_moonlit");
            WeatherIconStorm = Detour.Gm.Content.Load<Texture2D>(@"GUI\icon_storm");
        }

        /// <summary>
        /// Names are parsed case-insensitively. If any entry throws, such as an unknown name or a
        /// duplicate key, the loop stops silently; earlier entries stay stored and later ones are
        /// skipped.
        /// </summary>
        private static void setupWeather(WeatherSettings settings)
        {
            try
            {
                for (int i = 0; i < settings.Weather.Length; i++)
                {
                    WeatherSetting w = settings.Weather[i];
                    WeatherType key = (WeatherType)Enum.Parse(typeof(WeatherType), w.Name, true);
                    // Normalizing before the Add means the stored setting always holds unit-length
                    // light directions.
                    w.Light0Direction.Normalize();
                    w.Light1Direction.Normalize();
                    weatherSettings.Add(key, w);
                }
            }
            catch
            {
            }
        }

        public static WeatherType Current
        {
            get
            {
                return current;
            }
            set
            {
                // Shaders are fetched lazily and retried on every set while missing. Until both
                // exist, the assigned value is ignored and current stays as it was.
                if (lightingShader == null)
                {
                    lightingShader = Shader.GetShader<LightingShader>();
                }
                if (waterShader == null)
                {
                    waterShader = Shader.GetShader<WaterShader>();
                }
                if ((waterShader != null) && (lightingShader != null))
                {
                    // Re-assigning the current value does nothing. Assigning None while current is
                    // None also does nothing; otherwise None is stored and applied as Day.
                    if (current != value)
                    {
                        current = value;
                        if (current == WeatherType.None)
                        {
                            current = WeatherType.Day;
                        }
                        // A type with no loaded setting uses the Day setting's values while
                        // current keeps the requested type.
                        WeatherSetting setting = weatherSettings.ContainsKey(current) ? weatherSettings[current] : weatherSettings[WeatherType.Day];
                        waterShader.SkyMap = content.Load<Texture2D>(setting.SkyMap);
                        lightingShader.SideColor = setting.SideColor;
                        lightingShader.CentreColor = setting.CentreColor;
                        lightingShader.Light0Direction = LightDirection = setting.Light0Direction;
                        lightingShader.Light0Color = setting.Light0Color;
                        lightingShader.Light1Direction = setting.Light1Direction;
                        lightingShader.Light1Color = setting.Light1Color;
                        lightingShader.FogColor = setting.FogColor;
                        lightingShader.FogDistance = setting.FogDistance;
                    }
                }
            }
        }

        public static Texture2D Icon
        {
            get
            {
                return IconFromType(Current);
            }
        }

        /// <summary>
        /// Evening uses the night icon and Night the moonlit one. Storm, Cloudy and Dull share the
        /// storm icon, Dawn and Romantic share the dawn icon, and every other value, including
        /// None, uses the day icon.
        /// </summary>
        public static Texture2D IconFromType(WeatherType w)
        {
            if (w == WeatherType.Evening)
            {
                return WeatherIconNight;
            }
            if (((w == WeatherType.Storm) || (w == WeatherType.Cloudy)) || (w == WeatherType.Dull))
            {
                return WeatherIconStorm;
            }
            if ((w == WeatherType.Dawn) || (w == WeatherType.Romantic))
            {
                return WeatherIconDawn;
            }
            if (w == WeatherType.Night)
            {
                return WeatherIconMoonlit;
            }
            return WeatherIconDay;
        }

        /// <summary>
        /// Menu and None sit below zero, outside the values that WeatherTypeToString and
        /// IconFromType list explicitly.
        /// </summary>
        public enum WeatherType
        {
            Menu = -2,
            None = -1,
            Day = 0,
            Night = 1,
            Storm = 2,
            Dawn = 3,
            Summer = 4,
            Cloudy = 5,
            Overcast = 6,
            CloudyNight = 7,
            Romantic = 8,
            Dull = 9,
            Evening = 10
        }
    }
}
