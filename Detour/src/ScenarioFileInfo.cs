/*
 * A plain data record describing one scenario file; SingleplayerIdx starts at -1 and TheUid at the
 * custom-map uid until something sets them.
 */
using System.Collections.Generic;

namespace Detour {
    public class ScenarioFileInfo {
        public string Name;
        public bool IsLocked;
        public bool Singleplayer;
        public bool Segment;
        public bool SingleplayerOnly;
        public bool IsMelterixMap;
        public bool IsTurretDefense;
        public int SingleplayerIdx = -1;
        public int TheUid = Scenario.UidForCustomMaps;
        public string GamerTag;
        public List<Player.PlayerColor> AIPlayerColors = new List<Player.PlayerColor>();
    }
}
