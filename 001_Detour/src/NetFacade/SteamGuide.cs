namespace Detour.NetFacade {
    /// <summary>
    /// Stub guide overlay: it always reports hidden and never reports trial mode.
    /// </summary>
    public class SteamGuide : IGuide {
        public static SteamGuide SGuide = null;
        
        public SteamGuide(){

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
    }
}
