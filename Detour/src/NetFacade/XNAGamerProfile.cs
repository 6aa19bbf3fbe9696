/*
 * Adapts an XNA GamerServices GamerProfile to the game's IGamerProfile interface. Every property
 * reads straight through to the wrapped profile, with nothing cached, so values track the profile
 * as it is now. Dispose disposes the wrapped profile itself, not a copy.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using System.Globalization;
using Microsoft.Xna.Framework.GamerServices;

namespace Detour.NetFacade
{
    public class XNAGamerProfile : IGamerProfile
    {
        /// <summary>
        /// Set only by the constructor and never checked, so a null profile fails on the first
        /// property read.
        /// </summary>
        private Microsoft.Xna.Framework.GamerServices.GamerProfile GamProf;
        public XNAGamerProfile(GamerProfile gp)
        {
            GamProf = gp;
        }

        #region IGamerProfile Members

        public Texture2D GamerPicture
        {
            get { return GamProf.GamerPicture; }
        }

        public int GamerScore
        {
            get { return GamProf.GamerScore; }
        }

        public GamerZone GamerZone
        {
            get { return GamProf.GamerZone; }
        }
        
        public bool IsDisposed
        {
            get { return GamProf.IsDisposed; }
        }

        public string Motto
        {
            get { return GamProf.Motto; }
        }

        public RegionInfo Region
        {
            get { return GamProf.Region; }
        }

        public float Reputation
        {
            get { return GamProf.Reputation; }
        }

        public int TitlesPlayed
        {
            get { return GamProf.TitlesPlayed; }
        }

        public int TotalAchievements
        {
            get { return GamProf.TotalAchievements; }
        }
        #endregion

        #region IDisposable Members

        /// <summary>
        /// Disposes the wrapped profile itself, so any other holder of the same GamerProfile sees
        /// IsDisposed become true.
        /// </summary>
        public void Dispose()
        {
            GamProf.Dispose();
        }

        #endregion
    }
}
