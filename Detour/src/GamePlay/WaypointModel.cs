/*
 * One-shot animated model that plays out its queued interpolation and removes itself when that
 * finishes. It can optionally drive a screen-space radial blur centred on itself, and fade its
 * lights with the interpolation's fade value. Repath is empty, so it only follows what was queued
 * in Interps.
 */
using System;
using Detour.Communicators;
using Detour.Graphics;
using Detour.Interp;
using PalmEngine.Rendering;
using Microsoft.Xna.Framework.Graphics;

using Microsoft.Xna.Framework;

namespace Detour.GamePlay
{
    public class WaypointModel : WaypointVehicle
    {
        public bool RadialBlurEffect = false;
        public bool FadeOutLight = false;

        public WaypointModel(Player owner, Vector3 location, int modelId, Color teamColor)
            : base(owner, location, modelId, teamColor)
        {
        }
        
        public WaypointModel(Player owner, Point boardLocation, Color teamColor)
            : base(/* owner */ owner, /* wloc  */ BoardToWorld(boardLocation.X, boardLocation.Y), /* modelid */ DetourModel.StreetSweeperModel.ModelId, /* teamColor */ teamColor)
        {
        }

        public override void PreRemoval()
        {
            base.PreRemoval();
        }

        public override void Update()
        {
            base.Update();

            if (RadialBlurEffect)
            {
                // Projects the model origin through view and projection, divides by W and maps the
                // result to 0..1 screen coordinates with Y flipped; a point at the screen centre
                // gives (0.5, 0.5).
                Vector3 pos = Vector3.Transform(Vector3.Zero, Interps.Mat);
                Vector4 objPos = Vector4.Transform(new Vector4(pos, 1), Renderer.Camera.View);
                objPos = Vector4.Transform(objPos, Renderer.Camera.Projection);
                Vector2 vec2 = new Vector2(objPos.X / objPos.W / 2 + 0.5f, -objPos.Y / objPos.W / 2 + 0.5f);

                // Strength falls with distance from the centre: a corner is about 0.707 away,
                // times 1.2 is 0.85, leaving a strength of 0.15.
                float distFromCenter = Vector2.Distance(vec2, new Vector2(0.5f, 0.5f)) * 1.2f;
                distFromCenter = MathHelper.Clamp(1 - distFromCenter, 0, 1);

                // The log curve keeps the blur near full until Fade is almost 0: Fade 0.1 gives
                // ln(1.1)*10 ≈ 0.95.
                float fade = MathHelper.Clamp((float)Math.Log(Interps.Fade + 1) * 10, 0, 1);
                Renderer.RadialBlurEffect = new Vector3(vec2.X, vec2.Y, distFromCenter * fade);
            }

            if (FadeOutLight)
            {
                if (TheModel.Count > 0)
                {
                    // Only the lights of the first part of the first model are faded.
                    DetourModel m = TheModel[0].GetModelPart(0);
                    for (int i = 0; i < m.Lights.Length; i++)
                    {
                        Light l = m.Lights[i];
                        l.Color = l.CreationColor * Interps.Fade;
                    }
                }
            }

            if (Interps.IsDone)
            {
                if (RadialBlurEffect)
                {
                    // Resets the blur to a neutral centre with zero strength before removal.
                    Renderer.RadialBlurEffect = new Vector3(0.5f, 0.5f, 0);
                }
                SuggestRemoval();
            }

            if (Detour.IsPostGame)
            {
                // After the game the blur is forced off on every frame.
                Renderer.RadialBlurEffect = new Vector3(0.5f, 0.5f, 0);
            }
        }

        public override void Repath()
        {
        }

        
    }
}
