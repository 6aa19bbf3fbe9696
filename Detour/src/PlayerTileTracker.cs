/*
 * Keeps one player's view of a single board tile: its fog level, a temporary movement-cost
 * penalty, and the model, animated model and artifact used to draw it. Fog and the penalty both
 * decay inside Update, which subtracts DeltaT on each call. The model setters dispose whatever
 * they replace, and CalcAndSetModelMatrix reads the current model to place it in the world,
 * including the moving parts of a factory.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;


using PalmEngine;
using PalmEngine.Particles;

using Detour;
using Detour.Screens;
using Detour.GamePlay;
using Detour.Graphics;


namespace Detour
{
    public class PlayerTileTracker : DetourBase
    {
        public Point Position;
        public Player Owner;
        public int ExtraMovementCost = 0;
        public float ExtraMovementCostCountdown = 0;
		
		/// <summary>
		/// Counter that no code here reads or changes.
		/// </summary>
		public int MineTakoverCount;

        private DetourModel _theModel = null;
        private DetourAnimatedModel _theAnimatedModel = null;
		
        public float Rotation;

        private int cantest;
		
        private Vector3 _theColor = Vector3.One;
        public Vector3 TheColor
		{
			get
			{
				return _theColor;
			}
			set
			{
				if( _theColor != value )
				{
					_theColor = value;
					if( TheArtifact != null )
					{
						TheArtifact.TeamColor = _theColor;
					}
				}
			}
		} // colorize artifacts
		
			
		/// <summary>
		/// Reports the id of whichever model is held, preferring the static model, and 0 when
		/// neither is set.
		/// </summary>
		public int ModelId()
		{
			if( _theModel != null )
				return _theModel.ModelID;
			else if( _theAnimatedModel != null )
				return _theAnimatedModel.model.ModelId;
			return 0;
		}
		
		public static float FOG_PER_SECOND = 0.4f;
        public DetourModel TheModel
        {
            get { return _theModel; }
            // Disposes the old static model and any animated model, so a tracker holds at most one
            // of the two kinds.
            set
            {
                if (_theModel != null)
                    _theModel.Dispose();
				if( _theAnimatedModel != null )
				{
					_theAnimatedModel.Dispose();
					_theAnimatedModel = null;
				}
                _theModel = value;
            }
        }

        public DetourAnimatedModel TheAnimatedModel
        {
            get { return _theAnimatedModel; }
            // Mirror of the TheModel setter: installing an animated model disposes and clears the
            // static one.
            set
            {
                if( _theAnimatedModel != null )
                    _theAnimatedModel.Dispose();
                if (_theModel != null)
				{
                    _theModel.Dispose();
					_theModel = null;
				}
                _theAnimatedModel = value;
            }
        }

        public DetourModel _theArtifact = null;
        public DetourModel TheArtifact
        {
            get { return _theArtifact; }
            set
            {
                if (_theArtifact != null)
                    _theArtifact.Dispose();
                _theArtifact = value;
            }
        }
        public float TheArtifactVertOffset = 0;

        public float TheArtifactRotation = 0;
        public float TheArtifactElevation = 0;


        public TimedEmitter EmpSparks;

        /// <summary>
        /// AI owners start with no model, since they never draw their tiles.
        /// </summary>
        public PlayerTileTracker(Player owner, Point position)
        {
            Owner = owner;
            Position = position;
            if (!owner.IsAI)
                TheModel = DetourModel.GetInstance(Owner.scene, DetourModel.GrassModel.ModelId);
        }

        #region Fog of war
        public float FogLevel = 0;
        public float VisualFogLevel = 0;

        /// <summary>
        /// A level of 0 or below counts as foggy; fog is cleared by raising the level and decays
        /// back toward 0.
        /// </summary>
        public bool IsFoggy
        {
            get
            {
                return FogLevel <= 0;
            }
        }

        public void SetFoggy()
        {
            FogLevel = 0;
        }

        /// <summary>
        /// With FOG_PER_SECOND at 0.4, a level of 1 lasts 1 / 0.4 = 2.5 units of DeltaT before the
        /// tile is foggy again. The owner is told the tile changed, and the far end of a bridge
        /// also clears the tracker at the bridge's other end.
        /// </summary>
        public void ClearFog()
        {
            FogLevel = 1;
            if (Sc.IsOnBoard(ref Position))
            {                
                Tile theTile = Sc.Board[Position.Y][Position.X];
                Owner.ScenarioTileStateChanged(theTile, false);
                if (theTile.IsBridgeFarEnd)
                {
                    Tile otherEnd = theTile.OtherEndOfBridge;
                    if (otherEnd != null)
                        Owner.TileTrackers[otherEnd.BoardY][otherEnd.BoardX].FogLevel = 1;
                }
            }
        }

        /// <summary>
        /// Same as ClearFog but with a level of 4.5, which at 0.4 per unit lasts 11.25 units of
        /// DeltaT.
        /// </summary>
        public void ClearFogLots()
        {
            FogLevel = 4.5f;
            if (Sc.IsOnBoard(ref Position))
            {
                Tile theTile = Sc.Board[Position.Y][Position.X];
                Owner.ScenarioTileStateChanged(theTile, false);
                if (theTile.IsBridgeFarEnd)
                {
                    Tile otherEnd = theTile.OtherEndOfBridge;
                    if (otherEnd != null)
                        if (Owner.TileTrackers != null)
                            Owner.TileTrackers[otherEnd.BoardY][otherEnd.BoardX].FogLevel = 4.5f;
                }
            }

        }
        #endregion Fog of war

        /// <summary>
        /// Applies the penalty to every on-board tile in a square around this tile, from -distance
        /// to +distance on each axis; distance 1 covers a 3x3 block of 9 trackers, and tiles past
        /// the board edge are skipped.
        /// </summary>
        public void SetExtraMovementCost(int extra, float time, int distance)
        {
            for (int i = -distance; i <= distance; i++)
                for (int j = -distance; j <= distance; j++)
                {
                    int nx = Position.X + j;
                    int ny = Position.Y + i;
                    if (Sc.IsOnBoard(nx, ny))
                    {
                        Owner.TileTrackers[ny][nx].ExtraMovementCost = extra;
                        if (Owner.TileTrackers != null)
                            Owner.TileTrackers[ny][nx].ExtraMovementCostCountdown = time;
                    }
                }
        }

        #region Timer
        /// <summary>
        /// Fog only decays for human owners; the movement penalty counts down for all owners and
        /// both cost and countdown drop to 0 once the countdown runs out.
        /// </summary>
        public void Update()
        {
            if (!Owner.IsAI)
                UpdateFog();
            if (ExtraMovementCostCountdown > 0)
            {
                ExtraMovementCostCountdown -= DeltaT;
                if (ExtraMovementCostCountdown <= 0)
                {
                    ExtraMovementCostCountdown = 0;
                    ExtraMovementCost = 0 ;
                }
            }
        }

        public void UpdateFog()
        {
            FogLevel -= FOG_PER_SECOND * DeltaT;
            if (FogLevel < 0)
                FogLevel = 0;
        }


        #endregion Timer



        /// <summary>
        /// Offsets used in the factory cannon's joint matrix.
        /// </summary>
        int canx = 13;
        int cany = -234;
        int canz = -3;      
        /// <summary>
        /// Sets world matrices for drawing: an animated model is handled only when it is the
        /// factory model, otherwise the static model and any artifact are placed.
        /// </summary>
        public void CalcAndSetModelMatrix()
        {
            float height = 400 ; //  origin elevation 
            float wHeight = 20 ; //  origin elevation  if water
			
			if( _theAnimatedModel != null )
			{
				if( _theAnimatedModel.model.ModelId == DetourModel.FactoryModel.ModelId )
				{
					// The factory's owner is the first player whose FactoryTile sits at this
					// tracker's position; it supplies team color, door height and cannon turn.
					Player factoryOwner = null;
					for( int i = 0; i < Gm.Players.Count; i++ )
					{
						Player p = Gm.Players[i];
						if( p.FactoryTile != null && p.FactoryTile.BoardX == Position.X && p.FactoryTile.BoardY == Position.Y )
						{
							factoryOwner = p;
							break;
						}
					}
					if( factoryOwner != null )
					{
						Matrix factoryMatrix = Tile.CreateWorldMatrix((int)Position.X, (int)Position.Y, this.Rotation, height, false);
						Matrix jointMatrix = factoryMatrix;
						
						TheAnimatedModel.TeamColor = factoryOwner.PositionColorColor.ToVector3();
						
						jointMatrix = factoryMatrix * Matrix.CreateTranslation( 0, factoryOwner.FactoryDoorPosition, 0 );
						TheAnimatedModel.SetPartMatrix( 0, ref jointMatrix ); // door
						// The cannon is shifted by (canx, cany, canz), tilted 0.4 radians about X,
						// turned by the owner's cannon rotation plus this tile's rotation plus
						// ninety, then shifted back with an extra 15 on z before the factory
						// placement.
						jointMatrix =
                            Matrix.CreateTranslation( canx, cany, canz ) *
							Matrix.CreateRotationX( 0.4f ) *
							Matrix.CreateRotationY( factoryOwner.FactoryCannonRotation + Rotation + Tile.NINETY) *
							Matrix.CreateTranslation( -canx, -cany, -canz + 15 ) * factoryMatrix;
						TheAnimatedModel.SetPartMatrix( 1, ref jointMatrix ); // cannon
						jointMatrix = factoryMatrix;
						TheAnimatedModel.SetPartMatrix( 2, ref jointMatrix ); // mud cap 1
						jointMatrix = factoryMatrix;
						TheAnimatedModel.SetPartMatrix( 3, ref jointMatrix ); // mud cap 2
						jointMatrix = factoryMatrix;
						TheAnimatedModel.SetPartMatrix( 4, ref jointMatrix ); // mud cap 3
					}
					else
					{
						// Without an owner, parts 0 to 2 all take the plain factory placement.
						Matrix factoryMatrix = Tile.CreateWorldMatrix((int)Position.X, (int)Position.Y, this.Rotation, height, false);
						TheAnimatedModel.SetPartMatrix( 0, ref factoryMatrix ); // door
						TheAnimatedModel.SetPartMatrix( 1, ref factoryMatrix ); // cannon
						TheAnimatedModel.SetPartMatrix( 2, ref factoryMatrix ); // mud cap 1
					}
				}
			}
			else
			{
				// Water tiles sit 20 higher, at 420 instead of 400.
				if (TheModel.IsWater)
					height += wHeight;
	            bool editing = Gm.IsEditing || Gm.CurrentScreen.BackgroundScreen == GameWrapperEditor.Singelton;
	            TheModel.World = Tile.CreateWorldMatrix((int)Position.X, (int)Position.Y, this.Rotation, height, editing );
				
				// The artifact is tilted by its elevation about Z and turned about Y, placed on
				// the tile with zero tile rotation, then raised by TheArtifactVertOffset.
				if (TheArtifact != null)
					TheArtifact.World = Matrix.CreateRotationZ( this.TheArtifactElevation ) * Matrix.CreateRotationY(TheArtifactRotation) * Tile.CreateWorldMatrix((int)Position.X, (int)Position.Y, 0, height, editing) * Matrix.CreateTranslation(0, TheArtifactVertOffset, 0);
			}
        }

        /// <summary>
        /// Searches through all players in the game and returns a list of all vehicles.
        /// (So this is more than the list of all vehicles that the players 'own').
        /// </summary>
        internal List<Vehicle> GetListOfVehicles()
        {
            // Collects every player's vehicles in player order into a new list, so changes to the
            // list do not touch the players' own collections.
            List<Vehicle> res = new List<Vehicle>();
            for (int i = 0; i < Gm.Players.Count(); i++)
            {
                Player p = Gm.Players[i];
                foreach (Vehicle v in p.Vehicles)
                    res.Add(v);
            }

            return res;
        }
    }
}
