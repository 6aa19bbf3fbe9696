using System;

using System.Windows.Forms;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;



using PalmEngine;

using Detour.Screens;
using Detour.Constructions;
using Detour.ScreenComponents;
using Detour.Graphics;
using Detour.Communicators;

using Detour.Properties;
using Detour.Screens.Blueprints;

namespace Detour.Screens {
    /// <summary>
    /// The editor popup used to set the properties of a tile, such as the gold mine capacity and the owning player position.
    /// </summary>
    public class EditorTileOptions : ScreenBase {

        //==================
        // The options
        //==================

        public static float[] GoldMineCapacityChoices = new float[] { 5, 10, 50, 100, 250, 500, 1000, 5000, 10000, 1000000 };

	/// <summary>
	/// Labels pair by index with GoldMineCapacityChoices, so both arrays must stay the same length
	/// and order. "Unlimited" is shown for the value 1000000.
	/// </summary>
	public static String[] GoldMineCapacityChoiceLabels = new String[] { "5", "10", "50", "100", "250", "500", "1000", "5000", "10000", "Unlimited"};
	


        /// <summary>
        /// The gold mine capacity selector
        /// </summary>
	private NumberSelectionComponent GoldMineCapacityChoice;

	/// <summary>
	/// Used to position the player next to the tile
	/// </summary>
	private NumberSelectionComponent PlayerPosChoice;
	/// <summary>
	/// The value is the index into PlayerPosChoiceLabels and matches the order of
	/// Player.PlayerPositionType from None to Four.
	/// </summary>
	public static float[] PlayerPosChoices = new float[] { 0,1,2,3,4 };

	public static String[] PlayerPosChoiceLabels = new String[] { "None", "One", "Two", "Three", "Four" };
	
	
	//==================
	// Screen interface
	//==================
	
	/// <summary>
	/// The singleton
	/// </summary>
	public static EditorTileOptions Singelton = new EditorTileOptions(null);


	private Tile targetTile;

	
	/// <summary>
	/// Puts up this popup.
	/// </summary>
	/// <param name="p"></param>
	public static void Popup( Player p ) {
		// ThePlayer must be set first because SetupMenuItems reads ThePlayer.FocusTile.
		Singelton.ThePlayer = p;
		Singelton.SetupMenuItems();
		// This must run after SetupMenuItems, because it reads PlayerPosChoice, which
		// SetupMenuItems creates.
		Singelton.SetupButtons(p);
		GameWrapperEditor.Singelton.SwitchTo(Singelton, ReasonType.PoppingUp, p );
		
	}
	
	/// <summary>
	/// Constructor
	/// </summary>
	/// <param name="parent"></param>
	public EditorTileOptions( ScreenComponent parent ) : base( parent, "EditorTileOptions" ) {
		IsPopupScreen = true;
		SetBackground( null, Resources.editoptions_background_texture, null );
		TheMenuBackgroundElement.PositionAndTarget = DefaultPopupPosition;
		Use3DBackground = false;
	}
	
	/// <summary>
	/// Replaces the default button setup
	/// </summary>
	public override void SetupMenuItems() {

		//Get target tile, defaults to focus tile
		Tile target = ThePlayer.FocusTile;
		// The tile is kept so the callbacks edit this tile even after the player's focus moves.
		this.targetTile = target;

		base.SetupMenuItems();

		SetupDefaultPopupMenuScreenComponents( "GUI\\Factoryselect", "editor_tileprop_title" );
		this.MainMenuTitle.Y += 10;

		//Move the whole list over to the right a little bit
		MainMenuButtonsList.X += 180;
		MainMenuButtonsList.Y += 10;

		//Goldmines have their capacity set by the level designer
		if ( target.IsAddonMine ) {
			// The capacity selector exists only for mine tiles. SetTileGoldmineCapacity reads it,
			// so it is reached only from this selector.
			GoldMineCapacityChoice = new NumberSelectionComponent(MainMenuButtonsList,
					"goldmine_capacity", GoldMineCapacityChoices,
					GoldMineCapacityChoiceLabels, true, SetTileGoldmineCapacity );
			GoldMineCapacityChoice.SetToolTip( "goldmine_capacity_tooltip" );
			GoldMineCapacityChoice.OwnerPlayer = Gm.ALocalGamer;
			GoldMineCapacityChoice.CurrentValue = target.GoldMineCapacity;
		}

		PlayerPosChoice = new NumberSelectionComponent(MainMenuButtonsList,
				"player_position", PlayerPosChoices, 
				PlayerPosChoiceLabels, true, SetTileOwner );
		PlayerPosChoice.SetToolTip( "player_position_tooltip" ); 

		PlayerPosChoice.OwnerPlayer = Gm.ALocalGamer;

		//Set the default values for all ScreenComponents
		if ( target.Owner == Player.PlayerPositionType.None ) {
			// An owner outside None to Four leaves the selector at its previous value.
			PlayerPosChoice.CurrentValue = 0f;
		} else if( target.Owner == Player.PlayerPositionType.One ) {
			PlayerPosChoice.CurrentValue = 1f;
		} else if( target.Owner == Player.PlayerPositionType.Two ) {
			PlayerPosChoice.CurrentValue = 2f;
		} else if( target.Owner == Player.PlayerPositionType.Three ) {
			PlayerPosChoice.CurrentValue = 3f;
		} else if( target.Owner == Player.PlayerPositionType.Four ) {
			PlayerPosChoice.CurrentValue = 4f;
		} 

		// The OK button is added only on PC. Elsewhere the popup is left through Escape.
		if( Detour.IsPC ) {
			new TextButtonComponent(MainMenuButtonsList, "okcancelpopup_ok", EditTileOkButtonCallback, GameWrapperEditor.Singelton );
		}

		BOrBackButtonTarget = null;

		MoveToFirstMenuItem();
	}
	
	/// <summary>
	/// Guarantees we don't display the all black background
	/// </summary>
	public override void OnEnter() {
		base.OnEnter();
		// In this way the screen background is gone and only the popped up screen is displayed
		this.SetButtonState( "", null, null, null, null, null, null );
	}
	
	/// <summary>
	/// Leaves the screen
	/// </summary>
	/// <returns></returns>
	public override bool OnLeave() {
		return base.OnLeave();	
	}
	
	//========================================================
	
	/// <summary>
	/// Constructs the screen's interaction
	/// </summary>
	/// <param name="p"></param>
	public void SetupButtons( Player p ) {
		this.BackgroundScreen = GameWrapperEditor.Singelton;

		Point coords = p.FocusCoords;
		Tile focusTile = Sc.Board[coords.Y][coords.X];
		bool ownerEditable = focusTile.CanChangeOwnership;
		// Tiles that cannot change ownership keep the owner selector visible but inactive.
		PlayerPosChoice.Active = ownerEditable;
	}
	
	
	/// <summary>
	/// Draws the screen
	/// </summary>
	/// <param name="idle"></param>
	public override void Draw( bool idle ) {
		base.Draw( idle );
		
		VerifySignedIn();
	}
	
	
	
	/// <summary>
	/// Updates the screen and returns to the editor when escape is pressed.
	/// </summary>
	/// <param name="idle"></param>
	public override void Update( bool idle ) {

		Gm.IfExpectedMusicPlay( "editor", "splash" );

		base.Update( idle );
		
		//Escape like functions
		if (IsUseable()) {
			foreach (Player p in Gm.Players) {
				// Only the first local player pressing Escape closes the popup. The break stops a
				// second SwitchTo in the same frame.
				if (p.IsLocal && p.IsPressed(KeyBinding.BindingCode.Escape) ) {
					Gm.PlayMenuClick();
					SwitchTo( GameWrapperEditor.Singelton, ReasonType.Cancel, p );
					break;
				}
			}
		}
	}

	public void SetTileOwner( ScreenComponent source, Player p, ScreenComponent nextScreen ) {
		Tile target = this.targetTile;
		float v = this.PlayerPosChoice.CurrentValue;
		// Values outside 0 to 4 leave the owner unchanged.
		if ( v == 0 ) {
			target.Owner = Player.PlayerPositionType.None;
		} else if ( v == 1 ) {
			target.Owner = Player.PlayerPositionType.One;
		} else if ( v == 2 ) {
			target.Owner = Player.PlayerPositionType.Two;
		} else if ( v == 3 ) {
			target.Owner = Player.PlayerPositionType.Three;
		} else if ( v == 4 ) {
			target.Owner = Player.PlayerPositionType.Four;
		}
	}	

	public void SetTileGoldmineCapacity( ScreenComponent source, Player p, ScreenComponent nextScreen ) {
		Vector3 backupLookat = this.targetTile.LocationWorld;
		Point backupFocus = this.targetTile.LocationBoard;

		Sc.IsDamagedInEditor = true;

		// Symmetry levels up to 3 visit only index 0 (the tile itself). Higher levels also visit
		// index 2.
		for ( int i = 0; i < (Gm.ALocalGamer.SymmetryLevel <= 3 ? 2 : 4); i += 2 ) {
			Point loc = Blueprint.GetSymmetricLocation( Gm.ALocalGamer.SymmetryLevel, backupFocus, i );

			// GetSymmetricLocation gives board coordinates. Moving the focus there lets
			// p.FocusTile resolve the mirrored tile.
			p.LookAtPoint = new Vector3( BoardToWorld(loc.X), 0, BoardToWorld(loc.Y) );
			p.FocusCoords = loc;

			Tile target = p.FocusTile;
			if ( target.IsAddonMine ) {
				// Capacity and remaining capacity are both set, so the mine starts full at the new
				// size.
				target.GoldMineCapacity = target.GoldMineCapacityLeft = this.GoldMineCapacityChoice.CurrentValue;
			}
		}

		// The camera look-at and the focus coordinates are both restored to the edited tile.
		p.LookAtPoint = backupLookat;
		p.FocusCoords = backupFocus;
	}	

	public void EditTileOkButtonCallback( ScreenComponent source, Player p, ScreenComponent nextScreen ) {
		SwitchTo( GameWrapperEditor.Singelton, ReasonType.Ok, p );
	}

}
}
