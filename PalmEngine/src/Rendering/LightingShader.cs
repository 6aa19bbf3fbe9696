/*
 * Wraps the scene lighting effect: Initialise looks its parameters up by name once, and write-only
 * properties push values into them. Each setter checks for a null parameter, so an effect that
 * lacks one ignores that setting. IsTechniqueValid picks the render passes this shader joins,
 * using CastsShadows and a blueprint flag shared by all instances. Lights wraps up to six elements
 * of the effect's light array.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace PalmEngine.Rendering
{
    public class LightingShader : Shader
    {
        EffectParameter shadowViewProjection;
        EffectParameter shadowMap;

        EffectParameter filterOffset;
        EffectParameter filterWeight;
        EffectParameter lookupShadowsP;

        EffectParameter diffuseColor;

        EffectParameter fogColor;
        EffectParameter fogDistance;
        EffectParameter fogMap;

        EffectParameter boardSize;

        EffectParameter sideColor;
        EffectParameter centreColor;

        EffectParameter light0Direction;
        EffectParameter light0Color;
        EffectParameter light1Direction;
        EffectParameter light1Color;

        // Lights
        public const int MaxLights = 6;
        /// <summary>
        /// Static, so switching blueprint drawing on or off affects every LightingShader at once.
        /// </summary>
        static bool drawBlueprint;

        /// <summary>
        /// Filled in Initialise with MaxLights entries; each does nothing when the effect has no
        /// Lights array.
        /// </summary>
        public LightingShader.Light[] Lights;

        public LightingShader(Effect effect) : base(effect)
        {
        }

        /// <summary>
        /// Only the colour and reflection techniques report instancing support.
        /// </summary>
        public override bool SupportsInstancing
        {
            get
            {
                return CurrentTechnique == TechniqueIndex.Color ||
                CurrentTechnique == TechniqueIndex.Reflection;
            }
        }

        public override bool IsTechniqueValid
        {
            get
            {
                // Objects feed the shadow map through the depth technique, so it follows
                // CastsShadows.
                if (CurrentTechnique == TechniqueIndex.Depth)
                    return CastsShadows;

                // In blueprint mode only the transparents technique is valid; outside it,
                // transparents are skipped.
                if (CurrentTechnique == TechniqueIndex.Transparents)
                {
                    return drawBlueprint;
                }

                // Refraction is never drawn with this shader.
                if (CurrentTechnique == TechniqueIndex.Refraction)
                    return false;

                return base.IsTechniqueValid && !drawBlueprint;
            }
        }

        protected override void Initialise(Effect effect)
        {
            base.Initialise(effect);

            // In XNA a lookup of a name the effect doesn't define returns null, which the null
            // checks in the setters below rely on.
            shadowMap = effect.Parameters["ShadowMap"];
            fogMap = effect.Parameters["FogMap"];
            boardSize = effect.Parameters["BoardSize"];
            shadowViewProjection = effect.Parameters["ShadowViewProjection"];
            filterOffset = effect.Parameters["FilterOffset"];
            filterWeight = effect.Parameters["FilterWeight"];
            lookupShadowsP = effect.Parameters["LookupShadows"];
            diffuseColor = effect.Parameters["DiffuseColor"];

            sideColor = effect.Parameters["SideColor"];
            centreColor = effect.Parameters["CentreColor"];
            
            light0Direction = effect.Parameters["Light0Direction"];
            light0Color = effect.Parameters["Light0Color"];
            light1Direction = effect.Parameters["Light1Direction"];
            light1Color = effect.Parameters["Light1Color"];

            fogColor = effect.Parameters["FogColor"];
            fogDistance = effect.Parameters["FogDistance"];

            // Shadow casting starts on for every instance.
            CastsShadows = true;

            // Lights.

            EffectParameter ls = effect.Parameters["Lights"];

            Lights = new Light[MaxLights];

            for (int i = 0; i < MaxLights; i++)
            {
                // Light i binds to element i of the effect's Lights array, or gets null and stays
                // inert when that array is absent.
                Lights[i] = new Light((ls != null) ? ls.Elements[i] : null);
            }
        }

        /// <summary>
        /// Maps onto the inherited pass index: enabled selects pass 0, disabled selects pass 1.
        /// </summary>
        public bool TeamColorEnabled
        {
            get
            {
                return pass == 0;
            }

            set
            {
                pass = value ? 0 : 1;
            }
        }

        public bool CastsShadows { get; set; }

        /// <summary>
        /// Kept here as well, so the getter reports the last value even when the effect has no
        /// LookupShadows parameter.
        /// </summary>
        bool lookupShadows = true;

        public bool LookupShadows
        {
            get { return lookupShadows; }

            set
            {
                lookupShadows = value;

                if (lookupShadowsP != null)
                {
                    lookupShadowsP.SetValue(value);
                }
            }
        }

        public bool DrawBlueprint { get { return drawBlueprint; } set { drawBlueprint = value; } }

        // Properties

        public Matrix ShadowViewProjection
        {
            // Renderer sets this to the shadow camera's view times projection after rendering the
            // shadow map.
            set
            {
                if (shadowViewProjection != null)
                {
                    shadowViewProjection.SetValue(value);
                }
            }
        }

        public Texture2D ShadowMap
        {
            // Renderer sets this to the shadow map texture right after the depth pass, unless
            // depth is the only enabled pass.
            set
            {
                if (shadowMap != null)
                {
                    shadowMap.SetValue(value);
                }
            }
        }

        public Texture2D FogMap
        {
            set
            {
                // Any exception raised while setting the fog texture is swallowed.
                try
                {
                    if (fogMap != null)
                    {
                        fogMap.SetValue(value);
                    }
                }
                catch { }
            }
        }

        public Vector2 BoardSize
        {
            set
            {
                if (boardSize != null)
                {
                    boardSize.SetValue(value);
                }
            }
        }

        public Vector2[] FilterOffset
        {
            // Renderer sets this and FilterWeight once, from
            // GaussianBlurShader.CalculateParameters, when it first obtains this shader.
            set
            {
                if (filterOffset != null)
                {
                    filterOffset.SetValue(value);
                }
            }
        }

        public float[] FilterWeight
        {
            set
            {
                if (filterWeight != null)
                {
                    filterWeight.SetValue(value);
                }
            }
        }

        public Vector3 DiffuseColor
        {
            set
            {
                if (diffuseColor != null)
                {
                    diffuseColor.SetValue(value);
                }
            }
        }

        public Vector3 SideColor
        {
            set
            {
                if (sideColor != null)
                {
                    sideColor.SetValue(value);
                }
            }
        }

        public Vector3 CentreColor
        {
            set
            {
                if (centreColor != null)
                {
                    centreColor.SetValue(value);
                }
            }
        }

        public Vector3 Light0Direction
        {
            set
            {
                if (light0Direction != null)
                {
                    light0Direction.SetValue(value);
                }
            }
        }

        public Vector3 Light0Color
        {
            set
            {
                if (light0Color != null)
                {
                    light0Color.SetValue(value);
                }
            }
        }

        public Vector3 Light1Direction
        {
            set
            {
                if (light1Direction != null)
                {
                    light1Direction.SetValue(value);
                }
            }
        }

        public Vector3 Light1Color
        {
            set
            {
                if (light1Color != null)
                {
                    light1Color.SetValue(value);
                }
            }
        }

        public float FogDistance
        {
            set
            {
                if (fogDistance != null)
                {
                    fogDistance.SetValue(value);
                }
            }
        }

        public Vector3 FogColor
        {
            set
            {
                if (fogColor != null)
                {
                    fogColor.SetValue(value);
                }
            }
        }

        // Lights
        public class Light
        {
            /// <summary>
            /// Taken from the Position and Color members of one light structure element; both stay
            /// null when the constructor gets null.
            /// </summary>
            EffectParameter lightDirection;
            EffectParameter lightColor;

            internal Light(EffectParameter light)
            {
                if (light == null)
                    return;

                lightDirection = light.StructureMembers["Position"];
                lightColor = light.StructureMembers["Color"];
            }

            /// <summary>
            /// Writes the structure's Position member.
            /// </summary>
            public Vector3 Position
            {
                set
                {
                    if (lightDirection != null)
                    {
                        lightDirection.SetValue(value);
                    }
                }
            }

            public Vector3 Color
            {
                set
                {
                    if (lightColor != null)
                    {
                        lightColor.SetValue(value);
                    }
                }
            }
        }
    }
}
