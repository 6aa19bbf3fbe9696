/*
 * Keeps model instances grouped by their HashKey, so each group is drawn with one call that
 * carries an array of world matrices. It also manages point lights, which fill slots 1 to 5 of the
 * lighting shader. Instances whose grouping changed wait on changedInstances until Draw moves them
 * to their new group or drops the dead ones. Draw then uploads the lights, culls each group
 * against the camera and draws it. The light list is static, so every Scene shares it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using PalmEngine.Particles;

namespace PalmEngine.Rendering
{
    /// <summary>
    /// A point light with a bounding sphere centred on its position, whose radius is the length of
    /// its colour; the sphere is rebuilt whenever either value changes.
    /// </summary>
    public class Light
    {
        /// <summary>
        /// These stay fixed after construction and keep the starting state while Position and Color
        /// change.
        /// </summary>
        public Vector3 CreationPosition { get; private set; }
        public Vector3 CreationColor { get; private set; }

        private BoundingSphere boundingSphere;

        private Vector3 position;
        public Vector3 Position
        {
            get { return position; }
            set
            {
                if (position != value)
                {
                    position = value;
                    // For example, colour (1, 1, 1) gives a radius of √3 ≈ 1.73. The sphere is
                    // only rebuilt when the new value actually differs.
                    boundingSphere = new BoundingSphere(position, color.Length());
                }
            }
        }
        private Vector3 color;
        public Vector3 Color
        {
            get { return color; }
            set
            {
                if (color != value)
                {
                    color = value;
                    boundingSphere = new BoundingSphere(position, color.Length());
                }
            }
        }

        private Light() { }
        public Light(Vector3 position, Vector3 color)
        {
            CreationPosition = position;
            CreationColor = color;

            this.position = position;
            this.color = color;

            boundingSphere = new BoundingSphere(position, color.Length());
        }
    }

    public sealed class Scene
    {
        /// <summary>
        /// Groups of instances keyed by HashKey; all instances in a group are drawn with the first
        /// one's model and shader parameters.
        /// </summary>
        Dictionary<String, InstanceList> equalInstances = new Dictionary<string, InstanceList>();
        /// <summary>
        /// Instances waiting to be regrouped; both Draw and RemoveAllInstances empty this stack.
        /// </summary>
        internal Stack<ModelInstance> changedInstances = new Stack<ModelInstance>();

        /// <summary>
        /// Light list bound to the lighting shader's light array, which SetupLights fills.
        /// </summary>
        internal class LightList : List<Light>
        {
            internal LightingShader.Light[] shaderLights;

            public LightList(LightingShader.Light[] lights)
            {
                shaderLights = lights;
            }

            public void SetupLights()
            {
                // Copies the first five lights into shader slots 1 to 5 and zeroes the colour of
                // unused slots; slot 0 is not written here. For example, with two lights, slots 1
                // and 2 get them and slots 3 to 5 go dark. The shader array needs at least six
                // entries.
                for (int i = 1; i < 6; i++)
                {
                    if (i <= this.Count)
                    {
                        shaderLights[i].Position = this[i - 1].Position;
                        shaderLights[i].Color = this[i - 1].Color;
                    }
                    else
                    {
                        shaderLights[i].Color = Vector3.Zero;
                    }
                }
            }
        }

        /// <summary>
        /// A group of same-key instances, plus a reusable buffer holding the world matrices that
        /// survive culling.
        /// </summary>
        internal class InstanceList : List<ModelInstance>
        {
            public int WorldInstanceCount = 0;
            /// <summary>
            /// Starts with room for 20 and only ever grows.
            /// </summary>
            public Matrix[] WorldInstances = new Matrix[20];

            public InstanceList()
            { }

            public new void Add(ModelInstance item)
            {
                base.Add(item);
                // Sets the back-reference so the instance knows its group; RemoveInstance clears
                // it.
                item.instanceList = this;
                WorldInstancesChanged();
            }

            public new void Remove(ModelInstance item)
            {
                base.Remove(item);
                WorldInstancesChanged();
            }

            internal void WorldInstancesChanged()
            {
                // Grows to Count + 6 once Count passes the capacity, so CollideWithCamera never
                // writes past the end. For example, the 21st instance resizes the buffer from 20
                // to 27.
                if (Count > WorldInstances.Length)
                    Array.Resize(ref WorldInstances, Count + 6);
            }

            public void CollideWithCamera(ref Camera camera)
            {
                // Fills WorldInstances from index 0 with the world matrices of instances that
                // intersect the frustum, or of all instances when culling is off. Only the first
                // WorldInstanceCount entries are valid.
                WorldInstanceCount = 0;
                for (int i = 0; i < Count; i++)
                {
                    if (!camera.DoViewCulling || this[i].BoundingSphere.Intersects(camera.ViewFrustrum))
                    {
                        WorldInstances[WorldInstanceCount] = this[i].world;
                        WorldInstanceCount++;
                    }
                }
            }
        }

        /// <summary>
        /// Static, so all Scene objects share one light list and one set of shader lights.
        /// </summary>
        internal static LightList lightList;

        /// <summary>
        /// Builds the list from the LightingShader's lights on first success, and retries on every
        /// call until such a shader exists. Returns whether lights are available.
        /// </summary>
        bool EnsureLightList()
        {
            if (lightList == null)
            {
                LightingShader lshader = Shader.GetShader<LightingShader>();
                if (lshader != null)
                    lightList = new LightList(lshader.Lights);
            }

            return lightList != null;
        }

        /// <summary>
        /// Creates a new light in this scene.
        /// </summary>
        /// <param name="position">position of the new light in world-coordinates</param>
        /// <param name="color">color of the new light</param>
        /// <returns>A new light, or null if there is no lighting shader.</returns>
        public Light CreateLight(Vector3 position, Vector3 color)
        {
            if (EnsureLightList())
            {
                Light newLight = new Light(position, color);
                lightList.Add(newLight);

                // Keeps at most five lights by evicting index 1, so the first light stays and the
                // new one, added last, survives. For example, lights A–E plus F drops B, leaving
                // A, C, D, E, F.
                if (lightList.Count >= 6)
                {
                    lightList.RemoveAt(1);
                }

                return newLight;
            }

            return null;
        }

        /// <summary>
        /// Removes the light from the scene.
        /// </summary>
        /// <param name="light"></param>
        /// <returns>True, if the light was removed.
        /// False, if the light didn't exist in the scene.</returns>
        public bool RemoveLight(Light light)
        {
            return EnsureLightList() && lightList.Remove(light);
        }

        /// <summary>
        /// Removes all lights in this scene.
        /// </summary>
        public void ClearAllLights()
        {
            // Does nothing if no light list exists yet; otherwise removes lights from the front
            // until the list is empty.
            if (lightList != null)
                while (lightList.Count > 0)
                    RemoveLight(lightList[0]);
        }


        public T CreateInstance<T>(Model model, ref Matrix world)
            where T : ModelInstance
        {
            return CreateInstance<T>(model, ref world, true);
        }

        public T CreateInstance<T>(Model model, ref Matrix world, bool createParticles)
            where T : ModelInstance
        {
            // Calls T's first public constructor with no arguments, so that constructor must be
            // parameterless.
            ModelInstance instance = (ModelInstance)typeof(T).GetConstructors()[0].Invoke(null);

            instance.scene = this;
            instance.model = model;
            instance.World = world;
            instance.LocalLight = model.LocalLight;

            AddInstance(instance);

            // With createParticles, one emitter slot is allocated per particle effect on the model
            // and emission is turned on.
            if (model.ParticleEffects.Length > 0)
            {
                if (createParticles)
                {
                    instance.emitters = new Emitter[model.ParticleEffects.Length];
                    instance.SetParticleEmission(true);
                }
            }

            if (createParticles)
            {
                // Each LightMarker in the model data becomes a scene light, which is also recorded
                // in the instance's own light list.
                for (int i = 0; i < model.Data.Data.Length; i++)
                {
                    if (model.Data.Data[i] is LightMarker)
                    {
                        LightMarker lightMarker = model.Data.Data[i] as LightMarker;
                        instance.lightList.Add(CreateLight(lightMarker.Position, lightMarker.Color));
                    }
                }
            }

            return instance as T;
        }

        internal void AddInstance(ModelInstance inst)
        {
            // Instances with the same HashKey share one group, which is created the first time the
            // key is seen.
            string key = inst.HashKey();

            if (!equalInstances.ContainsKey(key))
                equalInstances.Add(key, new InstanceList());

            equalInstances[key].Add(inst);
        }

        internal void RemoveInstance(ModelInstance inst)
        {
            // Searches all groups in turn. Returning straight after a removal also means the
            // dictionary is not enumerated again once a key has been removed from it.
            foreach (string key in equalInstances.Keys)
            {
                if (equalInstances[key].Contains(inst))
                {
                    equalInstances[key].Remove(inst);
                    inst.instanceList = null;
                    
                    if (equalInstances[key].Count == 0)
                        equalInstances.Remove(key);

                    return;
                }
            }
        }

        public void RemoveAllInstances()
        {
            if (equalInstances.Count == 0 && changedInstances.Count == 0)
                return;

            // The groups are copied to an array first, so the dictionary may change while
            // instances are disposed.
            InstanceList[] theInstances = new InstanceList[equalInstances.Values.Count];
            equalInstances.Values.CopyTo(theInstances, 0);
            
            for (int i = 0; i < theInstances.Length; i++)
                while (theInstances[i].Count > 0)
                    theInstances[i][theInstances[i].Count - 1].Dispose();

            equalInstances.Clear();

            // Instances still waiting to be regrouped are disposed as well.
            while (changedInstances.Count > 0)
                changedInstances.Pop().Dispose();
        }

        public void Draw(ref Camera camera)
        {
            // Lights are uploaded before any group is drawn.
            if (EnsureLightList())
                lightList.SetupLights();

            // always fix the InstanceList things!
            while (changedInstances.Count > 0)
            {
                // Each queued instance is taken out of its old group and re-added under its
                // current key unless it is dead, so the groups are current before drawing.
                ModelInstance m = changedInstances.Pop();
                m.modelEqualChanged = false;
                RemoveInstance(m);

                if(!m.dead)
                    AddInstance(m);
            }

            foreach (string key in equalInstances.Keys)
            {
                InstanceList l = equalInstances[key];
                // The first instance stands in for its whole group: its shader parameters, model,
                // model part and team colour are used for all members. Every group holds at least
                // one instance because RemoveInstance drops emptied groups.
                ModelInstance inst = l[0];
                inst.SetShaderParameters(ref inst.model.Effect);

                l.CollideWithCamera(ref camera);

                // Fully culled groups are skipped; a modelPart of -1 draws the whole model, and
                // any other value draws only that part.
                if (l.WorldInstanceCount != 0)
                    if (inst.modelPart == -1)
                        inst.model.Draw(camera, l.WorldInstances, l.WorldInstanceCount, inst.DrawingTeamColor);
                    else
                    {
                        inst.model.DrawModelPart(camera, l.WorldInstances, l.WorldInstanceCount, inst.modelPart, inst.DrawingTeamColor);
                    }
            }

            // Light slot 0's colour is zeroed after drawing; SetupLights never writes slot 0.
            if (lightList != null)
                lightList.shaderLights[0].Color = Vector3.Zero;
            
        }

        /// <summary>
        /// Sums the instance counts of all groups.
        /// </summary>
        public int AllInstancesCount()
        {
            int ret = 0;
            foreach (InstanceList l in equalInstances.Values)
                ret += l.Count;
            return ret;
        }
    }
}
