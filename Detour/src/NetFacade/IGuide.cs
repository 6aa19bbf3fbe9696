using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;

namespace Detour.NetFacade
{
    //
    // Summary:
    //     Provides functionality for the Xbox 360 guide user interface.
    public interface IGuide
    {
        //
        // Gets a value indicating whether the guide UI is visible.
        bool IsVisible { get; }
        //
        // Gets a value indicating whether GamerServices is running in trial mode.
        bool IsTrialMode { get; }
        //
        // Permits the gamer to see the guide user interface.
        void ShowGuide();
        //
        // Forwards the gamer to return to the title screen, then exits the Xbox 360
        // guide user interface.
        string UnShowGuide();
    }
}
