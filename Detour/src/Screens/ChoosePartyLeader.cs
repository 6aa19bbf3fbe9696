using System.Windows.Forms;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;

using PalmEngine;

using Detour.Screens;
using Detour.ScreenComponents;
using Detour.Constructions;
using Detour.Communicators;
using Detour.Properties;

namespace Detour.Screens {
/// <summary>
/// A popup used to hand the party leadership to another player
/// </summary>
public class ChoosePartyLeader : ScreenBase {
	/// <summary>
	/// The singleton
	/// </summary>
	public static ChoosePartyLeader Singelton = new ChoosePartyLeader(null);
	
	
	/// <summary>
	/// The title label component
	/// </summary>
	private LabelComponent TitleLabel;


	/// <summary>
	/// Constructor
	/// </summary>
	/// <param name="parent"></param>
	public ChoosePartyLeader( ScreenComponent parent ) : base( parent, "ChoosePartyLeader" ) {
		// Built once for the singleton with no parent. BackgroundScreen is set by whoever switches
		// here.
		IsPopupScreen = true;
		SetBackground( null, Resources.partyleader_background_texture, null );
		TheMenuBackgroundElement.PositionAndTarget = DefaultPopupPosition;
	}
	
	
	/// <summary>
	/// Replaces the default button setup
	/// </summary>
	public override void SetupMenuItems() {
		base.SetupMenuItems();

		SetupDefaultPopupMenuScreenComponents("GUI\\Factoryselect", "partyleader_title");

		//Add buttons for each player
		for ( int i = 0; i < Gm.Players.Count; ++i ) {
			Player p = Gm.Players[i];
			// AI players and the current leader are left out, so every button names a human player
			// who can take over.
			if ( !p.IsAI && !p.IsPartyLeader ) {
				TextButtonComponent comp = new TextButtonComponent( MainMenuButtonsList, 
																		p.GamerTag,
																		ChangeLeader, true );
				// ChangeLeader reads the target player back from ClientObject.
				comp.ClientObject = p;
			}
		}

		BOrBackButtonTarget = BackgroundScreen;
		MoveToFirstMenuItem();
	}
	
	
	/// <summary>
	/// Rebuilds the buttons each time this screen is entered
	/// </summary>
	public override void OnEnter() {
		base.OnEnter();
		
		// In this way the screen background is gone and only the popped up screen is displayed
		this.SetButtonState( "", null, null, null, null, null, null );
		
		// The list is rebuilt on every entry so it reflects players who joined or left, or a
		// leader changed since the last visit.
		SetupMenuItems();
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
	/// Goes back to the previous screen
	/// </summary>
	/// <param name="idle"></param>
	public override void Update( bool idle ) {
		Gm.IfExpectedMusicPlay( "menu", "splash" );

		// A right click cancels back to the lobby before base.Update handles any other input this
		// frame.
		if (Gm.IsMouseRightClicked()) {
			Gm.PlayMenuClick();
			
			//Return straight to the lobby
			SwitchTo( BackgroundScreen, ReasonType.Cancel, ThePlayer );
			
		}
		base.Update( idle );
	}

	public void ChangeLeader( ScreenComponent source, Player p, ScreenComponent nextScreen ) {

		Player leader = source.ClientObject as Player;

		// The flags change on every machine, this one too, when the leader's broadcast arrives (a
		// leader that cleared its own flag first could no longer broadcast). This box stops hosting
		// now, so no lobby positions naming it leader follow the change.
		Gm.IsLobbyHost = false;
		//Inform all listeners of the party leader change
		Communicator.Communicators[PartyLeaderChange.Id].TellHost(p, leader );

		//Return to the lobby
		SwitchTo( BackgroundScreen, ReasonType.LeaderChanged, p );
	}	
	
	/// <summary>
	/// When the return to lobby button is clicked.
	/// </summary>
	/// <param name="p"></param>
	public void ReturnToLobby( ScreenComponent source, Player p, ScreenComponent nextScreen ) {
		SwitchTo(BackgroundScreen, ReasonType.Cancel, p);		
	}
}
}
