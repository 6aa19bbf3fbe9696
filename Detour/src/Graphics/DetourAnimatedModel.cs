using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Input;
using Engine=PalmEngine.Rendering;

namespace Detour.Graphics 
{
    // Complex objects in scenes (such as a truck) are typically composed of multiple models.
    // This class aggregates them into a single object.
    public class DetourAnimatedModel
    {
        /// <summary>
        /// Opaque slot for callers to attach their own data; nothing in this class reads it.
        /// </summary>
        public object ClientData;

        private Engine.Model _model;
        public Engine.Model model
        {
            get
            {
                return _model;
            }
            set
            {
                _model = value;
            }
        }
        /// <summary>
        /// Index of the one part created with the emitter flag set; the other parts get false.
        /// </summary>
        private int emitterPart;
        private Matrix world;
        /// <summary>
        /// Per-part transforms relative to the whole model, paired by index with parts.
        /// </summary>
        private Matrix[] partWorlds;
        /// <summary>
        /// One scene instance per model part. A slot is null while that part's drawing is disabled,
        /// so loops over it skip null slots.
        /// </summary>
        private DetourModel[] parts;
        private Engine.Scene scene;

        public DetourAnimatedModel(Engine.Scene scene, int modelId)
        {
            Init(scene, modelId, 0);
        }

        public DetourAnimatedModel(Engine.Scene scene, int modelId, int emitterPart)
        {
            Init(scene, modelId, emitterPart);
        }

        // This function will make use default values of relative to local positions as: world = identity, parts[i].world = identity, and parts[i].drawingEnabled = true
        private void Init(Engine.Scene scene, int modelId, int emitterPart)
        {
            model = DetourModel.ModelIDToModel[modelId];

            // initially set relative positions to their world positions
            Matrix m = Matrix.Identity;
            // Both arrays are sized from the model's part count, so every part index below must
            // stay under this length.
            int modelPartsLen = model.ModelParts.Length;
            partWorlds = new Matrix[modelPartsLen];
            parts = new DetourModel[modelPartsLen];
            world = m;
            this.scene = scene;
            this.emitterPart = emitterPart;

            model = DetourModel.ModelIDToModel[modelId];
            for (int i = 0; i < modelPartsLen; i++)
            {
                partWorlds[i] = m;
                // The scene instance is created already placed at m, so it is in position before
                // any World is assigned.
                parts[i] = scene.CreateInstance<DetourModel>(model, ref m, (emitterPart == i));
                parts[i].ModelPart = i;
            }        
        }

        /// <summary>
        /// Prepends a translation of 50 along local Z to every part's offset. Repeated calls
        /// accumulate, e.g. two calls give 100.
        /// </summary>
        public void OffsetTowardRightSide()
        {
            for (int i = 0; i < partWorlds.Length; i++)
            {
                partWorlds[i] = Matrix.CreateTranslation(0, 0, 50) * partWorlds[i];
                // Order here is part * world, the same as in the World setter.
                if (parts[i] != null)
                    parts[i].World = partWorlds[i] * world;
            }
        }

        public Microsoft.Xna.Framework.Matrix World
        {
            get
            {
                return world;
            }

            // Setting World moves every part at once, keeping its relative offset.
            set
            {
                world = value;
                for (int i = 0; i < parts.Length; i++)
                {
                    if (parts[i] != null)
                        parts[i].World = partWorlds[i] * world;
                }
            }
        }

        /// <summary>
        /// Places each instance at m directly. partWorlds and world are left untouched, so the next
        /// World set or SetPartMatrix restores the relative layout.
        /// </summary>
        public void SetAllPartsToMatrix(ref Matrix m)
        {
            for(int i = 0; i < parts.Length; i++)
            {
                if (parts[i] != null)
                    parts[i].World = m;
            }
        }

        public Vector3 TeamColor
        {
            set
            {
                for (int i = 0; i < parts.Length; i++)
                {
                    if (parts[i] != null)
                        parts[i].TeamColor = value;
                }
            }
        }

        public float Alpha
        {
            set
            {
                for(int i = 0; i < parts.Length; i++)
                {
                    if (parts[i] != null)
                        parts[i].Alpha = value;
                }
            }
        }

        public Vector3 Tint
        {
            set
            {
                for (int i = 0; i < parts.Length; i++)
                {
                    if (parts[i] != null)
                        parts[i].Tint = value;
                }
            }
        }

        public DetourModel GetModelPart(int modelPartIdx)
        {
            return parts[modelPartIdx];
        }

        // modelPartIdx is the index of the part of the model
        public void SetDrawingEnabled(int modelPartIdx, bool enabled)
        {
            if (parts[modelPartIdx] != null && !enabled)
            {
                parts[modelPartIdx].Dispose();
                parts[modelPartIdx] = null;
            }

            if (parts[modelPartIdx] == null && enabled) 
            {
                Matrix m = partWorlds[modelPartIdx] * world;
                parts[modelPartIdx] = scene.CreateInstance<DetourModel>(model, ref m, (emitterPart == modelPartIdx));
                parts[modelPartIdx].ModelPart = modelPartIdx;                
            }
        }

        /// <summary>
        /// Leaves every slot null. A later SetDrawingEnabled(i, true) can still recreate a part,
        /// because the scene and offsets are kept.
        /// </summary>
        public void Dispose()
        {
            for(int i = 0; i < parts.Length; i++)
            {
                if (parts[i] != null)
                {
                    parts[i].Dispose();
                    parts[i] = null;
                }
            }
        }

        public Matrix GetPartMatrix(int idx)
        {
            return partWorlds[idx];
        }

        public void SetPartMatrix(int idx, ref Matrix m)
        {
            SetPartMatrix(idx, ref m, true);
        }

        /// <summary>
        /// The World assignment runs before the enable or disable step and is skipped when parts[idx]
        /// is null; a part enabled here is then created at the new matrix.
        /// </summary>
        public void SetPartMatrix(int idx, ref Matrix m, bool setDrawingEnabled)
        {
            partWorlds[idx] = m;
            if (parts[idx] != null)
                parts[idx].World = partWorlds[idx] * world;
            SetDrawingEnabled(idx, setDrawingEnabled);
        }
    }
}
