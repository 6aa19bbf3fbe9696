namespace Detour.NetFacade {
    /// <summary>
    /// Stub guide overlay: it always reports hidden and never reports trial mode.
    /// </summary>
    public class SteamGuide : IGuide {
        public static SteamGuide SGuide = null;
        
        public SteamGuide(){
            SGuide = this;
        }
        
        public bool IsVisible {
            get {
                return false;
            }
        }
        public bool IsTrialMode {
            get {
                return false;
            }
        }
        // The Steam overlay draws itself over the game; the game has nothing to show or hide.
        public void ShowGuide() {
        }
        public string UnShowGuide() {
            return null;
        }
    }
}
