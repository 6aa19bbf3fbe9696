using Microsoft.Xna.Framework.GamerServices;
using System.Globalization;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Graphics;

namespace Detour.NetFacade
{
    /// <summary>
    /// Profile data obtained through IGamer.EndGetProfile.
    /// </summary>
    public interface IGamerProfile
    {
        //
        // Gets the profile picture (avatar) for this gamer.
        Texture2D GamerPicture { get; }
        //
        // Gets the gamer score for this gamer.
        int GamerScore { get; }
        //
        // Gets the GamerZone value from the gamer profile. This value is set by Xbox
        // Live.
        GamerZone GamerZone { get; }
        //
        // Gets a value that indicates whether the gamer profile is disposed.
        bool IsDisposed { get; }
        //
        // Gets the gamer motto from the gamer profile.
        string Motto { get; }
        //
        // Gets the RegionInfo object for this gamer.
        RegionInfo Region { get; }
        //
        // Gets the current reputation for this gamer, a value from 0 through 5.
        float Reputation { get; }
        //
        // Gets the number of games this gamer has played, according to the gamer profile.
        int TitlesPlayed { get; }
        //
        // Gets the total number of achievements earned by this gamer.
        int TotalAchievements { get; }
        //
        // Releases the unmanaged resources that are used by the profile object.
        void Dispose();
    }
}
