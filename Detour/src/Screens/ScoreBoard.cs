/*
 * Popup shown over the game for one chosen player. Popup stores the target player and background,
 * builds the menu and switches to the screen. The buttons then mute or unmute that player's voice,
 * open the guide, or kick the player. OnEnter and OnLeave toggle the local player's ScoreBoardFlag
 * while the popup is up.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Detour.GamePlay;
using Detour.Graphics;
using Detour.Screens;
using Detour.ScreenComponents;
using Detour.Sfx;
using Detour.Properties;
using Detour.Communicators;
using Detour.NetFacade;

namespace Detour.Screens {
  public class ScoreBoard : ScreenBase {
    public static ScoreBoard Singelton = new ScoreBoard(null);

    public Player SelectedPlayer = null;

    /// <summary>
    /// SetupMenuItems reads SelectedPlayer, so this must set it before the menu is built or the
    /// screen is entered.
    /// </summary>
    public void Popup(ScreenBase caller, Player p, Player targetPlayer) {
      BackgroundScreen = caller;
      SelectedPlayer = targetPlayer;
      SetupMenuItems();
      SwitchTo(this, p);
    }

    public ScoreBoard(ScreenComponent parent)
      : base(parent, "ScoreBoard") {
      this.IsPopupScreen = true;
      this.Use3DBackground = false;
      BOrBackButtonTarget = null; // who cares
      SetBackground(null, Resources.scoreboard_background, null);

      TheMenuBackgroundElement.PositionAndTarget = DefaultPopupPosition;
    }

    public override void SetupMenuItems() {
      base.SetupMenuItems();

      SetDefaultPopupTooltipPosition();
      SetupDefaultPopupMenuScreenComponents(Resources.pausedgame_background, SelectedPlayer.GamerTag, true);

      // AI players skip the voice and gamercard buttons, which are the buttons here that rely on
      // TheGamer.
      if (!SelectedPlayer.IsAI) {
        // When the player is not muted by the local user the button labelled mute is shown,
        // and its callback turns voice sending off.
        if (!SelectedPlayer.TheGamer.IsMutedByLocalUser) {
          new TextButtonComponent(MainMenuButtonsList, "scoreboard_mute",
                                                   this.MuteCallback).SetToolTip("scoreboard_mute_tooltip");
        } else {
          new TextButtonComponent(MainMenuButtonsList, "scoreboard_un_mute",
                                                   this.UnMuteCallback).SetToolTip("scoreboard_un_mute_tooltip");
        }

        new TextButtonComponent(MainMenuButtonsList, "scoreboard_view_gamercard",
                                   this.GamercardCallback).SetToolTip("scoreboard_view_gamercard_tooltip");
       
      }
      

      // Kick is offered only to the leader box and never against the party leader.
      if (Gm.IsLeaderBox && !SelectedPlayer.IsPartyLeader) {
        new TextButtonComponent(MainMenuButtonsList, "scoreboard_kick",
                                   this.KickCallback).SetToolTip("scoreboard_kick_tooltip");
      }

      // Back now returns to the game wrapper screen instead of the null target set in the
      // constructor.
      BOrBackButtonTarget = GameWrapperClient.Singelton;
      MoveToFirstMenuItem();
    }

    public override void OnEnter() {
      base.OnEnter();
      // Cleared while the popup is shown and set again on leave.
      ThePlayer.ScoreBoardFlag = false;

      SetButtonState(null, null, null, null, null, null, null);
      BackgroundScreen = GameWrapperClient.Singelton;
      SetupMenuItems();
    }

    public override bool OnLeave() {
      ThePlayer.ScoreBoardFlag = true;
      return base.OnLeave();
    }

    public override void Draw(bool idle) {
      base.Draw(idle);

      VerifySignedIn();
    }

    public override void Update(bool idle) {
      // Keeps the expected music playing on each update while the popup is open.
      Gm.IfExpectedMusicPlay("bgm", "splash");

      base.Update(idle);
    }

    public void MuteCallback(ScreenComponent source, Player p, ScreenComponent nextScreen) {
      p.TheGamer.EnableSendVoice(SelectedPlayer.TheGamer, false);      
    }

    public void UnMuteCallback(ScreenComponent source, Player p, ScreenComponent nextScreen) {
      p.TheGamer.EnableSendVoice(SelectedPlayer.TheGamer, true);
    }

    public void GamercardCallback(ScreenComponent source, Player p, ScreenComponent nextScreen) {
      // Any exception from opening the guide is swallowed, and the screen carries on.
      try {
        SteamGuide.SGuide.ShowGuide();
      } catch {
      }
    }

    public void KickCallback(ScreenComponent source, Player p, ScreenComponent nextScreen) {
      // Broadcasts through the communicator registered under KickPlayer.Id, marks the player
      // abandoned, then leaves to the game wrapper with a cancel reason.
      Communicators.Communicator.Communicators[(int)KickPlayer.Id].Broadcast(SelectedPlayer);
      SelectedPlayer.isAbandoned = true;
      SwitchTo(GameWrapperClient.Singelton, ReasonType.Cancel, p);
    }
  }
}
