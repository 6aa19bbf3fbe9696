/*
 * Runs a dynamite charge as a vehicle that sits in one of a target tile's bomb slots and counts
 * down to a blast. Its constructor claims the first free slot, moves to that slot's offset for the
 * tile's ground model, and starts a fuse particle emitter; if no slot is free, it asks to be
 * removed at once. Update counts BombTime down to zero, then removes itself and clears the terrain
 * and places a cloud, unless a protected truck stands on the tile. PreRemoval frees the slot so a
 * later charge can use it.
 */
namespace Detour.GamePlay
{
    using PalmEngine.Particles;
    using System.Collections.Generic;


    using Graphics;
    using Xna = Microsoft.Xna.Framework;

    public class Dynamite : Vehicle
    {
        /// <summary>
        /// Fuse length in seconds.
        /// </summary>
        public static float StartingBombTime = 7.0f;
        public float BombTime = StartingBombTime;
        public Tile Target;
        private SplineEmitter fuseEmitter = null;
        /// <summary>
        /// Keyed by ground model id; each list holds four offsets, and slot index i uses offset i.
        /// </summary>
        public static Dictionary<int, List<Xna.Vector3>> ModelBombPointLists = new Dictionary<int, List<Xna.Vector3>>();
        static Dynamite() {
            List<Xna.Vector3> bps;

            bps = new List<Xna.Vector3>();
            bps.Add(new Xna.Vector3(+60, -20, +60));
            bps.Add(new Xna.Vector3(-60, -20, -60));
            bps.Add(new Xna.Vector3(-60, -20, +60));
            bps.Add(new Xna.Vector3(+60, -20, -60));
            ModelBombPointLists.Add(DetourModel.GrassModel.ModelId, bps);

            bps = new List<Xna.Vector3>();
            bps.Add(new Xna.Vector3(+70, 0, +70));
            bps.Add(new Xna.Vector3(-70, 0, -70));
            bps.Add(new Xna.Vector3(-70, 0, +70));
            bps.Add(new Xna.Vector3(+70, 0, -70));
            ModelBombPointLists.Add(DetourModel.TreesModel.ModelId, bps);

            bps = new List<Xna.Vector3>();
            bps.Add(new Xna.Vector3(+70, 0, +70));
            bps.Add(new Xna.Vector3(-70, 0, -70));
            bps.Add(new Xna.Vector3(-70, 0, +70));
            bps.Add(new Xna.Vector3(+70, 0, -70));
            ModelBombPointLists.Add(DetourModel.TurretBaseModel.ModelId, bps);

        }
        public static bool IsPlaceableTile(Tile t)
        {
            // Null tiles are never placeable.
            return t != null && ( t.IsRoadway || t.IsAnyTurret || t.IsBridge || t.IsDonutShop || t.IsRocky || t.IsTunnel || t.IsTrees || t.IsCity);
        }
        public Dynamite(Player owner, Tile target) :
            base(owner, new Xna.Vector3(target.LocationBoard.X * Scenario.TileSpacing,500,BoardToWorld(target.LocationBoard.Y)),DetourModel.DynamiteModel.ModelId, owner.PositionColorColor)
        {
            // The base call starts the charge 500 units above the target tile, and the slot offset
            // is added below.
            this.Target = target;
            Gm.PlayLocalSfx(this.BoardTile, "action_dynamite");
            DontRemoveOnTileChange = true;
            // Takes the first empty slot. Ground models with no entry use the grass offsets, and
            // when every slot is taken the loop ends and the charge suggests its own removal.
            for (int i = 0; i < target.BombSlots.Length; ++i)
            {
                if (target.BombSlots[i] == null)
                {
                    List<Xna.Vector3> bombPoints = null;
                    if (ModelBombPointLists.ContainsKey(target.GroundModelId))
                        bombPoints = ModelBombPointLists[target.GroundModelId];
                    else
                        bombPoints = ModelBombPointLists[DetourModel.GrassModel.ModelId];
                    target.BombSlots[i] = this;
                    this.LocationWorld += bombPoints[i];
                    // The emitter is created only after the offset is applied, so the fuse sits at
                    // the slot's position, and its path comes from the dynamite model's spline
                    // data.
                    fuseEmitter = DetourModel.DynamiteModel.ParticleEffects[0].CreateEmitter<SplineEmitter>(Xna.Matrix.CreateTranslation(LocationWorld));
                    fuseEmitter.Positions = (DetourModel.DynamiteModel.Data.Data[0] as PalmEngine.Spline).Positions;
                    fuseEmitter.AnimationTime = 20.0f;
                    return;
                }
            }
            // target full
            SuggestRemoval();
        }
        public override void Update()
        {
            // Nothing changes once a winner exists.
            if (Gm.HasWinner)
                return;
            base.Update();
            // Starting from 7.0, at about 0.016 s per frame the fuse runs out after roughly 440
            // frames.
            BombTime -= DeltaT;
            if (BombTime <= 0)
            {
                SuggestRemoval();
                Gm.PlayLocalSfx(BoardTile, "action_smallexplode");
                // Radius 0 means trucks on this tile. Any one with protection left cancels the
                // blast, but the removal and sound above have already happened, so no terrain is
                // cleared and no cloud is placed.
                var tk = Sc.NearbyTrucks(BoardX, BoardY, 0);
                foreach (var t in tk)
                {
                    if (t.ProtectTruckSeconds > 0)
                        return;
                }
                Missile.ClearFiveByFiveHasBeenHitFlags(Target);
                Owner.DidntCauseAnyExplosions = false;
                // On factories and in turret defense mode the terrain is left alone, though the
                // cloud is still placed.
                if (!Target.IsFactory && !Gm.IsTurretDefense)
                    Missile.BombClearTerrain(Owner, Target, false);
                PlaceCloud();
            }
        }
        public void PlaceCloud()
        {
            // The cloud sits at the tile's center on the default surface height, not at the slot
            // offset.
            Sc.PlaceCloud(Owner, new Xna.Vector3(BoardToWorld(BoardX), Tile.DefaultSurfaceHeight, BoardToWorld(BoardY)));
            
        }
        public override void PreRemoval()
        {
            // Frees this charge's slot before the base cleanup, so the tile accepts new dynamite.
            for (int i = 0; i < Target.BombSlots.Length; ++i)
            {
                if (Target.BombSlots[i] == this)
                    Target.BombSlots[i] = null;
            }
            base.PreRemoval();
        }

    }
}
