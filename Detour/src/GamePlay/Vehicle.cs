/*
 * Base for every moving game object: it keeps a world position, velocity, timers and one animated
 * model per local human viewer. Update freezes non-missiles while EMPed, starts the engine sound,
 * moves by velocity, and counts down the lifetime. It then refreshes the per-viewer models and
 * pushes one world matrix to them. Each model records its viewer in ClientData, and
 * UpdateModelsList adds or drops models as fog visibility changes. Removal runs through
 * NeedsRemoval and PreRemoval, which disposes the sound and models and hands the vehicle to its
 * owner's defunct list.
 */
namespace Detour.GamePlay
{
    using Graphics;
    using Sfx;
    using System;
    using System.Collections.Generic;
    using Xna = Microsoft.Xna.Framework;

    public class Vehicle : DetourBase, SfxSource
    {

        public enum VehicleState
        {
            InGarage,
            Stuck,
            Moving,
            Turning,
            Stopped,
            Winner,
            SubWinner
        }

        public enum VehicleTypes
        {
            Truck,
            Sweeper,
            Police,
            Missile,
            TimeBomb,
            Nails,
            PlanerImage
        }

        public string EngineSoundCueName;
        public SfxItem EngineSoundSfxItem;
        /// <summary>
        /// While positive, Update returns early for every vehicle except missiles, and
        /// RotateToMatchVelocity tilts randomly.
        /// </summary>
        public float EMPTimer;
        public float ExplosionTime = 2.5f;
        public float ExplodingTimer;
        public float FreezeyTime;       // slow down
        public float HitPoints = 1.0f;
        public bool IsExploding;
        public Xna.Vector3 LocationWorld;
        public static bool HasAnnouncedChallengeWinLoose = false;

        public int ModelId;
        public Player Owner;
        public bool EmpImmune;
        public bool DontRemoveOnTileChange;
        /// <summary>
        /// Dynamite on this vehicle's tile does not blast while this is positive.
        /// </summary>
        public float ProtectTruckSeconds;
        /// <summary>
        /// Guard that makes PreRemoval run only once.
        /// </summary>
        public bool IsRemoving;

        public float Alpha
        {
            set
            {
                // Only models that exist now get the new alpha; models made later take theirs from
                // the team color.
                foreach (var m in TheModel)
                    m.Alpha = value;
            }
        }

        public float TheScale = 0.75f;
        public float TimeToRemoval
        {
            get
            {
                return _timeToRemoval;
            }
            set
            {
                _timeToRemoval = value;
            }
        }
        /// <summary>
        /// Default lifetime in seconds before Update suggests removal.
        /// </summary>
        float _timeToRemoval = 80.0f;
        public float Shields = 1;
        public Xna.Vector3 Rotation;
        public List<DetourAnimatedModel> TheModel = new List<DetourAnimatedModel>();
        public VehicleState TheState;
        
        /// <summary>
        /// Host messages carry this value so every box can find the same vehicle; the host gives
        /// out new values from NextId.
        /// </summary>
        public int Id;      // used in comms
        public static int NextId = 1;
        
        public Xna.Vector3 Velocity;
        public Xna.Graphics.Color OwnerTint = Xna.Graphics.Color.White;
        public float TemporaryHaltTime;
        /// <summary>
        /// Board cell derived from the world X and Z coordinates.
        /// </summary>
        public int BoardX { get { return WorldToBoard(LocationWorld.X); } }
        public int BoardY { get { return WorldToBoard(LocationWorld.Z); } }

        public Xna.Point LocationBoard
        { get { return new Xna.Point(BoardX, BoardY); } }
        public Xna.Vector4 TeamColor = Xna.Graphics.Color.White.ToVector4();


        public Player.PlayerThemeType Skin = Player.PlayerThemeType.Default;

        public Tile BoardTile {
            get
            {
                // Negative world coordinates are rejected before conversion, and any cell outside
                // the board's width or height gives null.
                if (LocationWorld.X < 0.0f || LocationWorld.Z < 0)
                    return null;
                int bx = BoardX;
                if (bx >= Sc.WidthInTiles || bx < 0)
                    return null;
                int by = BoardY;
                if (by >= Sc.HeightInTiles || by < 0)
                    return null;
                return Sc.Board[by][bx];
            }
        }
        public void SetMatricies(ref Xna.Matrix w)
        {
            for (int x = 0; x < TheModel.Count; ++x)
            {
                // World is reset to identity and the full transform is applied through the model
                // parts instead.
                TheModel[x].World = Xna.Matrix.Identity;
                TheModel[x].SetAllPartsToMatrix(ref w);
            }
        }

        protected bool _needsRemoval = false;
        public virtual bool NeedsRemoval { get { return _needsRemoval; }
            set
            {
                if (_needsRemoval != value)
                {
                    _needsRemoval = value; 
                }
            }
        }
        

        public virtual void SuggestRemoval()
        {
            // On a non-leader box, trucks, police and sweepers ignore this and wait for a host
            // message such as VehicleDestroyed; other vehicles are removed locally.
            if (Gm.IsLeaderBox || (!(this is Truck) && !(this is Police) && !(this is Sweeper)))
            {
                NeedsRemoval = true;
            }
        }

        public Vehicle(Player owner, Xna.Vector3 location, int modelId, Xna.Graphics.Color teamColor)
        {
            this.Owner = owner;
            this.LocationWorld = location;
            this.ModelId = modelId;
            
            // OwnerTint follows the owner's position color, and teamColor is stored separately for
            // new models.
            OwnerTint = owner == null ? Xna.Graphics.Color.White : owner.PositionColorColor;
            TeamColor = teamColor.ToVector4();
            // Models for visible local viewers are created right away, not only on the first
            // Update.
            UpdateModelsList();
        }

        public void UpdateEngineSound()
        {
            if (EngineSoundCueName != null && EngineSoundSfxItem == null)
            {
                // Started once; the item stays alive until PreRemoval disposes it.
                EngineSoundSfxItem = Gm.PlayLocalSfx(this, EngineSoundCueName);
            }
        }
        public virtual void Scroll()
        {
            // A scroll shifts the vehicle one tile in +Z.
            LocationWorld += new Xna.Vector3(0, 0, Scenario.TileSpacing);
        }
        public virtual void Update()
        {
            // When the timer passes zero it is clamped to 0 and the update goes on in the same
            // frame. For example, 0.01 minus a DeltaT of 0.016 gives -0.006, which becomes 0.
            // While it stays positive, non-missiles skip movement and the lifetime countdown
            // entirely.
            if (EMPTimer != 0)
            {
                EMPTimer -= DeltaT;
                if (EMPTimer < 0)
                    EMPTimer = 0;
                else if (EMPTimer > 0 && !(this is Missile))
                    return;
            }
            UpdateEngineSound();
            UpdatePositionByVelocity();
            TimeToRemoval -= DeltaT;
            if (TimeToRemoval <= 0.0f)
            {
                this.SuggestRemoval();
                // The return skips the model refresh and matrix for this frame.
                return;
            }
            

            UpdateModelsList();
            // Scale, then rotation about Z and Y, then translation. ScrollOffset is added only to
            // the drawn position, so LocationWorld keeps board coordinates.
            Xna.Matrix m = Xna.Matrix.CreateScale(TheScale) *
                Xna.Matrix.CreateRotationZ(Rotation.Z) * Xna.Matrix.CreateRotationY(Rotation.Y) *
                Xna.Matrix.CreateTranslation(LocationWorld + new Xna.Vector3(0, 0, Sc.ScrollOffset));
            SetMatricies(ref m);
        }

       

        /// <summary>
        /// Removes the models of viewers that can no longer see this vehicle
        /// and adds a model for each local human player that can see it but has none yet.
        /// </summary>
       
        public void UpdateModelsList()
        {
            for (int x = 0; x < TheModel.Count; ++x)
            {
                // A model is dropped when its viewer can't see the vehicle, when the vehicle is
                // marked for removal and not exploding, or when it is exploding with
                // ExplodingTimer still positive. After a removal, x steps back because RemoveAt
                // shifts later entries down.
                if (!IsVisibleToViewer(TheModel[x].ClientData as Player) || (NeedsRemoval && !IsExploding) || (NeedsRemoval && IsExploding && ExplodingTimer > 0))
                {
                    if (RemoveModelForPlayer(TheModel[x].ClientData as Player))
                        --x;
                }
            }
            
            for (int y = 0; y < Gm.Players.Count; ++y)
            {
                Player p = Gm.Players[y];
                // New models go only to local human viewers, and never after removal is marked.
                if (p.IsLocal && !p.IsAI && !NeedsRemoval && IsVisibleToViewer(p))
                {
                    bool alreadyExists = false;

                    for(int x=0;x<TheModel.Count;++x)
                    {
                        if (TheModel[x].ClientData as Player == p)
                        {
                            alreadyExists = true;
                        }
                    }
                    if (!alreadyExists)
                    {
                        InstanciateModelForPlayer(p, new Xna.Graphics.Color(this.TeamColor));
                    }
                }
            }
            
           
        }
        public virtual bool  RemoveModelForPlayer(Player player)
        {
            // When removal is marked, the first call runs PreRemoval, which disposes and clears
            // every model, so the search below then finds nothing and returns false.
            if (NeedsRemoval)
                PreRemoval();
            for (int x = 0; x < TheModel.Count; ++x)
            {
                if (TheModel[x].ClientData as Player == player)
                {
                    TheModel[x].Dispose();
                    TheModel.RemoveAt(x);
                    return true;
                }
            }
            return false;
        }
        public virtual void  InstanciateModelForPlayer(Player p, Xna.Graphics.Color teamColor)
        {
            DetourAnimatedModel m;
            // Dynamite models are made with an extra -1 argument.
            if(ModelId == DetourModel.DynamiteModel.ModelId)
                m = new DetourAnimatedModel(p.scene, ModelId, -1);
            else
                m = new DetourAnimatedModel(p.scene, ModelId);
            
            m.TeamColor = teamColor.ToVector3();
            // Alpha comes from the color's A byte: 255 gives 1.0 and 128 about 0.5.
            m.Alpha = ((float)teamColor.A) / 255.0f;

            m.ClientData = p;
            TheModel.Add(m);
        }
        public void UpdatePositionByVelocity()
        {
            // A halt overrides a freeze: with both active the factor is 0.25. At a speed of 100
            // and DeltaT 0.1, the vehicle moves 10 units, 5 when frozen, or 2.5 when halted.
            var motionModRend = 1.0f;
            if (FreezeyTime > 0)
                motionModRend = .5f;
            if (TemporaryHaltTime > 0)
                motionModRend = .25f;
            LocationWorld += Velocity * Detour.DeltaT * motionModRend;
        }
        public virtual bool IsVisibleToViewer(Player viewingPlayer)
        {
            // A vehicle is always visible off the board, to viewers sharing the owner's position,
            // and once there is a winner; otherwise a null viewer sees it, and anyone else needs
            // the tile to be clear of fog.
            if (Sc.IsOffBoard(BoardX, BoardY) || (Owner != null && Owner.VirtualPosition == viewingPlayer.VirtualPosition) || Gm.HasWinner)
                return true;
            return viewingPlayer == null || viewingPlayer.IsNotFoggy(Sc.Board[BoardY][BoardX]);
        }

        public Player.BoardSideType FacingSide
        {
            get {
                var fv = Velocity;
                fv.Normalize();
                // Picks the dominant horizontal axis. X must strictly exceed |Z|, so ties go to
                // South or North by the sign of Z, and when no comparison holds the result is
                // North.
                if (fv.X > 0 && fv.X > Math.Abs(fv.Z))
                    return Player.BoardSideType.East;
                else if (fv.X < 0 && -fv.X > Math.Abs(fv.Z))
                    return Player.BoardSideType.West;
                else if (fv.Z > 0)
                    return Player.BoardSideType.South;
                return Player.BoardSideType.North;
            }
            set
            {
                // Sets a unit velocity, dropping any earlier speed; Forward is -Z and Backward +Z,
                // matching the getter's North and South.
                switch (value)
                {
                    case Player.BoardSideType.North:
                        Velocity = Xna.Vector3.Forward;
                        break;
                    case Player.BoardSideType.South:
                        Velocity = Xna.Vector3.Backward;
                        break;
                    case Player.BoardSideType.East:
                        Velocity = Xna.Vector3.Right;
                        break;
                    default:
                        Velocity = Xna.Vector3.Left;
                        break;
                }

            }
        }

        public void RotateToMatchVelocity()
        {
            if (EMPTimer > 0)
            {
                // Tilt randomly when EMPd
                Rotation.Z += (float)Detour.Rand.NextDouble() * 8.0f * DeltaT;
                Rotation.Y += (float)Detour.Rand.NextDouble() * 8.0f * DeltaT;
            }
            else
            {
                // Pitch is the vertical speed against the horizontal speed. Yaw is atan2(X, Z)
                // minus 90 degrees, so a velocity of (1,0,0) gives a yaw of 0 and +Z gives -π/2.
                Rotation.Z = (float)Math.Atan2(Velocity.Y, Math.Sqrt(Velocity.X * Velocity.X + Velocity.Z * Velocity.Z));
                Rotation.Y = (float)(Math.Atan2(Velocity.X, Velocity.Z) - (Math.PI / 2));
            }
            
        }



        public virtual void PreRemoval()
        {
            // Idempotent through IsRemoving, since RemoveModelForPlayer can call it on each pass.
            if (IsRemoving)
                return;
            IsRemoving = true;
            if (EngineSoundSfxItem != null)
            {
                EngineSoundSfxItem.Dispose();
                EngineSoundSfxItem = null;
            }
            foreach(var x in TheModel)
                x.Dispose();
            TheModel.Clear();
            if (Owner != null)
            {
                // The owner gets the vehicle on its defunct list once its sound and models are
                // gone.
                Owner.VehiclesDefunct.Add(this);
            }
        }



        public Xna.Vector3 SfxSourcePosition(SfxItem s)
        {
            // Sound position is flattened onto y = 0.
            return new Xna.Vector3(LocationWorld.X,0.0f, LocationWorld.Z);
        }

        public bool SfxSourceIsPositional()
        {
            return true;
        }

        public void SfxSourceDisposing(SfxItem s)
        {
            
        }

        
    }
}
