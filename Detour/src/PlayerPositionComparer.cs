/*
 * Orders players by gamer tag for display lists.
 */
namespace Detour {
  using System;
  using System.Collections.Generic;

  public class PlayerPositionComparer : IComparer<Player> {
    public int Compare(Player x, Player y) {
      var xStr = x.GamerTag;
      var yStr = y.GamerTag;

      // Only when both players have a gamer does a party leader's tag get a leading run of 'a', so
      // it sorts early.
      if (x.TheGamer != null && y.TheGamer != null) {
        if (x.IsPartyLeader) {
          xStr = "aaaaaaaaaaaaaaaa" + xStr;
        }
        if (y.IsPartyLeader) {
          yStr = "aaaaaaaaaaaaaaaa" + yStr;
        }
      }
      return xStr.CompareTo(yStr);
    }
  }
}
