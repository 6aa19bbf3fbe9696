using System.Collections.Generic;
using Microsoft.Xna.Framework.Net;

namespace Detour.NetFacade
{
    /// <summary>
    /// One machine in a session; several local gamers can share it.
    /// </summary>
    public interface INetworkMachine
    {
        //
        // Summary:
        //     Gets the gamers participating in this network machine.
        //
        // Returns:
        //     The gamers taking part in this session.
        List<IGamer> Gamers { get; }

        /// <summary>
        /// Removes the machine with all of its gamers from the session.
        /// </summary>
        void RemoveFromSession();
    }
}
