/*
 * Holds what is built on a tile: a model id, a vertical offset, and rotation and elevation angles.
 * It reads and writes these in the scenario text format. Setting either angle normalizes it
 * through Tile.FixRotation and then notifies the parent tile, so Parent must be set first; this
 * includes Load's "rot" entry. Store writes a "const" block whose model, rot and voff keys are the
 * ones Load reads back.
 */
using System;

using System.Windows.Forms;


using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;

using PalmEngine;

using Detour.Screens;
using Detour.Graphics;
using Detour.Constructions;

namespace Detour.Constructions {
	/// <summary>
	/// A construction placed on a tile
	/// </summary>
	public class Construction : DetourBase, LoadStoreI {

		//==============
		// Orientation
		//==============
		public Vector4 TeamColor = Vector4.One;
		
		public Tile Parent;
		public int ModelId;
		public float VertOffset = 0;

		private float _rotationRads = 0;  //Rotation from default; 0 -> 0 degrees; pi/2 -> 90 degree, etc.
		private float _elevationRads = 0; //Elevation from default; 0 -> 0 degrees, pi/4 -> 45 degree, etc.
		public Construction( Tile parent ) {
			this.Parent = parent;
		}
		
		public Construction( Tile parent, int m ) {
			this.Parent = parent;
			this.ModelId = m;
		}

		//====================================
		// Model orientation controll
		//====================================
		public float RotationRads {
			get { return _rotationRads; }
			// The setter calls Parent, so a construction built with a null tile throws when either
			// angle is assigned.
			set { _rotationRads = Tile.FixRotation(value); Parent.TellAllLocalNonAIPlayersThatTileStateChanged(); }
		}
	
		public float ElevationRads {
			get { return _elevationRads; }
			set { _elevationRads = Tile.FixRotation( value ); Parent.TellAllLocalNonAIPlayersThatTileStateChanged(); }
		}
		
		/// <summary>
		/// Called before drawing
		/// </summary>
		public virtual void Update() {
		}
		
		
		/// <summary>
		/// Allows the game component to draw itself.
		/// </summary>
		public virtual void Draw( ref Matrix view, ref Microsoft.Xna.Framework.Matrix projection) {
		}

		public virtual void Draw( ref Matrix world, ref Matrix view, ref Matrix projection ) {
		}


		//=========================
		// Built in types
		//=========================
		/// <summary>
		/// Is this construction the factory?
		/// </summary>
		public bool IsFactory {
			get { return ModelId == DetourModel.FactoryModel.ModelId; }
		}

		public virtual void Nullify() {
			
		}

		public void Load( ScenarioLoadState st, bool ignored ) {
			Load( st );
		}
		
		
		public void Load( ScenarioLoadState st ) {
		
			while( st.NotEnd() ) {
				if ( st.Iz( "model" ) ) {
					string mstring = st.ParseStringToEOL();
					
					//legacy
					if ( mstring.EndsWith( "roadblock" ) ) {
						// This runs before the id is resolved, whichever branch then picks it. A
						// later "voff" entry still overrides the 70.
						VertOffset = 70;
					}
										
					// A missing name or an unparsable number lands in the catch. If no suffix
					// matches there, ModelId keeps its previous value.
					try {
						if ( mstring.StartsWith("Model") ) {
							ModelId = DetourModel.ModelNameToMID[ mstring ];
						} else {
							ModelId = Int32.Parse( mstring );
						}
					} catch {
						if ( mstring.EndsWith( "factory" ) ) {
							ModelId = DetourModel.FactoryModel.ModelId;
						} else if ( mstring.EndsWith( "roadblock" ) ) {
							ModelId = DetourModel.RoadblockModel.ModelId;
						} else if ( mstring.EndsWith( "_blank" ) ) {
							ModelId = DetourModel.WaterModel.ModelId;
						}
					}
				} else if ( st.Iz( "rot" ) ) {
					// Assigning through the property normalizes the angle and notifies the tile.
					this.RotationRads = st.ParseFloat();
				} else if ( st.Iz( "voff" ) ) {
					VertOffset = st.ParseFloat();
				}
				// The reader advances after every entry, so unknown keys are skipped.
				st.Next();
			}
			
		}
		
		public void Store( System.IO.TextWriter w ) {
			w.WriteLine( "     const" );
			// Elevation and team color are not written, so they do not survive a store and load.
			ScenarioLoadState.WriteInt(w, "      model", ModelId);
			ScenarioLoadState.WriteFloat(w, "      rot", RotationRads);
			ScenarioLoadState.WriteFloat(w, "      voff", VertOffset);
			w.WriteLine( "     end const" );
		}
		
	}
}
