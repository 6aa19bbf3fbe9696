/*
 * Shows the choice between a custom and a ranked online game. The custom choice sets HostOrJoin to
 * a player-match session and switches to it, and back leads to the main menu.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Net;

using Detour;
using Detour.Screens;
using Detour.ScreenComponents;
using Detour.Screens.Elements;
using Detour.Properties;

namespace Detour.Screens {
  public class CustomOrRanked : ScreenBase {
    public static CustomOrRanked  Singelton = new CustomOrRanked(null);

    public CustomOrRanked(ScreenComponent parent) : base(parent, "CustomOrRanked") {
      SetBackground();
    }

    public override void SetupMenuItems() {
      base.SetupMenuItems();

      // Clears earlier children first so the two buttons are not added again when the menu is
      // rebuilt.
      DisposeAllChildern();
      SetupDefaultMenuScreenComponents("custom_or_ranked_title");

      TextButtonComponent result = new TextButtonComponent(MainMenuButtonsList, "custom_or_ranked_custom", CustomCallback);
      result.SetToolTip("custom_or_ranked_custom_tooltip", "pc_custom_or_ranked_custom_tooltip");

      result = new TextButtonComponent(MainMenuButtonsList, "custom_or_ranked_ranked", RankedCallback);
      result.SetToolTip("custom_or_ranked_ranked_tooltip", "pc_custom_or_ranked_ranked_tooltip");

      BOrBackButtonTarget = MainMenu.Singelton;
      MoveToFirstMenuItem();
    }

    public override void Draw(bool idle) {
      base.Draw(idle);
      VerifySignedIn();
    }

    public override void Update(bool idle) {
      // Keeps the menu music going while this screen is shown.
      Gm.IfExpectedMusicPlay("menu", "splash");

      base.Update(idle);
    }


    public void CustomCallback(ScreenComponent source, Player p, ScreenComponent nextScreen) {
      // The session type is set before the switch so HostOrJoin sets up a player-match session.
      HostOrJoin.Singelton.NetworkSessionStyle = NetworkSessionType.PlayerMatch;
      SwitchTo(HostOrJoin.Singelton, p);

    }

    public void RankedCallback(ScreenComponent source, Player p, ScreenComponent nextScreen) {

    }
  }
}
