/*
 * Drives the particle effect. Initialise looks up the effect's scalar, vector and texture
 * parameters and wraps the first four elements of its Tint and Size keyframe arrays; the
 * write-only properties then push values straight into the effect. LoadContent loads the packed
 * particle sprite sheet and the palette, and derives the width of one sprite cell. Particles take
 * part in the transparent, refraction and bloom techniques.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using PalmEngine.Particles;
using System.IO;

namespace PalmEngine.Rendering
{
    public class ParticleShader : Shader
    {
        /// <summary>
        /// Write-only view of one element of the effect's Tint array, setting that element's Time
        /// and Tint structure members.
        /// </summary>
        public class TintKeyframe
        {
            EffectParameter time;
            EffectParameter tint;

            internal TintKeyframe(EffectParameter tintKeyframe)
            {
                time = tintKeyframe.StructureMembers["Time"];
                tint = tintKeyframe.StructureMembers["Tint"];
            }

            public float Time { set { time.SetValue(value); } }
            public Vector4 Tint { set { tint.SetValue(value); } }
        }

        /// <summary>
        /// Same as TintKeyframe but with a scalar Value, used for the Size curve.
        /// </summary>
        public class Keyframe
        {
            EffectParameter time;
            EffectParameter val;

            internal Keyframe(EffectParameter keyframe)
            {
                time = keyframe.StructureMembers["Time"];
                val = keyframe.StructureMembers["Value"];
            }

            public float Time { set { time.SetValue(value); } }
            public float Value { set { val.SetValue(value); } }
        }

        EffectParameter currentTime;
        EffectParameter maxLife;
        EffectParameter rotationMax, rotationMin;
        EffectParameter gravity;
        EffectParameter upVector;
        EffectParameter frame, lastFrame;

        EffectParameter spriteTexture, paletteTexture;
        EffectParameter cellWidth;

        public TintKeyframe[] Tint;
        public Keyframe[] Size;

        public ParticleShader(Effect effect) : base(effect) { }

        public override bool SupportsInstancing
        {
            get { return false; }
        }

        public override bool IsTechniqueValid
        {
            // Particles draw in the transparent, refraction and bloom techniques, and in no other.
            get { return Shader.CurrentTechnique == TechniqueIndex.Transparents
                         || Shader.CurrentTechnique == TechniqueIndex.Refraction
                         || Shader.CurrentTechnique == TechniqueIndex.Bloom; }
        }

        public float CurrentTime { set { currentTime.SetValue(value); } }
        /// <summary>
        /// Frame and TotalFrames check for null, so effects that lack Frame or CellWidth still
        /// work; the other setters assume their parameter exists.
        /// </summary>
        public int Frame { set { if (frame != null) frame.SetValue(value); } }
        /// <summary>
        /// CellWidth is the fraction of the texture width that one frame takes up; for example, 8
        /// frames give 1/8 = 0.125.
        /// </summary>
        public int TotalFrames { set { if (cellWidth != null) cellWidth.SetValue(1.0f/value); } }

        public Vector3 Gravity { set { gravity.SetValue(value); } }
        public Vector3 UpVector { set { upVector.SetValue(value); } }

        public Texture2D SpriteTexture { set { spriteTexture.SetValue(value); } }
        public Texture2D PaletteTexture { set { paletteTexture.SetValue(value); } }

        public float RotationMax { set { rotationMax.SetValue(value); } }
        public float RotationMin { set { rotationMin.SetValue(value); } }
        public float MaxLife { set { maxLife.SetValue(value); } }

        protected override void Initialise(Effect effect)
        {
            base.Initialise(effect);

            currentTime = effect.Parameters["CurrentTime"];
            rotationMax = effect.Parameters["RotationMax"];
            rotationMin = effect.Parameters["RotationMin"];
            gravity = effect.Parameters["Gravity"];
            upVector = effect.Parameters["UpVector"];
            frame = effect.Parameters["Frame"];
            lastFrame = effect.Parameters["LastFrame"];

            spriteTexture = effect.Parameters["SpriteTexture"];
            maxLife = effect.Parameters["MaxLife"];
            paletteTexture = effect.Parameters["PaletteTexture"];

            cellWidth = effect.Parameters["CellWidth"];

            // Exactly four keyframes per curve are wrapped, so the effect's Tint and Size arrays
            // need at least four elements.
            Tint = new TintKeyframe[4];
            Size = new Keyframe[4];

            EffectParameter tintParam = effect.Parameters["Tint"];
            EffectParameter sizeParam = effect.Parameters["Size"];

            for (int i = 0; i < 4; i++)
            {
                Tint[i] = new TintKeyframe(tintParam.Elements[i]); 
                Size[i] = new Keyframe(sizeParam.Elements[i]);
            }
        }

        protected internal override void LoadContent(ContentManager content, string path)
        {
            // ShaderReader passes a path that is already one level above the shader asset's
            // folder; this climbs one more level before looking for the Particles folder.
            path = Path.Combine(path, "../");
            PackedSprite sprite = content.Load<PackedSprite>(Path.Combine(path, "Particles\\Particles"));
            // Sets CellWidth to cell width divided by texture width. For example, a 512-pixel-wide
            // sheet with 64-pixel cells gives 1 / (512 / 64) = 0.125. This is the same parameter
            // TotalFrames writes, so whichever runs last wins.
            effect.Parameters["CellWidth"].SetValue(1.0f / ((float)sprite.Texture.Width / (float)sprite.Size.X));
            SpriteTexture = sprite.Texture;

            PaletteTexture = content.Load<Texture2D>(Path.Combine(path, "Particles\\TestPalette"));
        }
    }
}
