/*
 * Copies the current custom map file from the Leader Box to every client, together with its win,
 * coin, time and credit settings. A client request carries no data, and on the Leader Box
 * ProcessTellHostImpl turns it into a broadcast. BroadcastImpl reads the .scn file as text and
 * writes the settings followed by the text. ReceiveImpl reads them in the same order and saves the
 * text under the recent-maps folder. Unless the game type is survival or turret defense, it then
 * loads the map, applies the sent settings and signals the lobby.
 */
using System;
using System.IO;
using Detour.NetFacade;
using Detour.GamePlay;
using GameTypeType = Detour.Detour.GameTypeType;

namespace Detour.Communicators
{
    /// <summary>
    /// Send the Customer Mission map file to the clients.
    /// </summary>
    public class XmitMap : Communicator
    {
        public override string ToString()
        {
            return "XmitMap:Communicator";
        }

        /// <summary>
        /// Numeric identifier must be unique.
        /// </summary>
        public static ushort Id
        {
            get { return 18; }
        }

        /// <summary>
        /// An integer value that will go into the first part
        /// of a data packet to be sent to the Host.
        /// </summary>
        /// <returns></returns>
        public override ushort GetClientToServerId()
        {
            return Id;
        }

        
        public override bool ValidateTellHost( Player p, params object[] args )
        {
            return true;
        }

        /// <summary>
        /// Body of TellHost
        /// </summary>
        /// <param name="p"></param>
        /// <param name="args"></param>
        public override void TellHostImpl(Player p, params object[] args)
        {
        }

        /// <summary>
        /// Body of ProcessTellHost
        /// </summary>
        public override void ProcessTellHostImpl()
        {
            // Only the Leader Box answers the request; on any other machine it is ignored.
            if ( Gm.IsLeaderBox )
                this.Broadcast( null );
        }

        /// <summary>
        /// Leader Box initiated broadcast.
        /// </summary>
        /// <param name="p"></param>
        public override void BroadcastImpl(Player p, params object[] args)
        {
            string fullMapPath = Sc.FileNameToFullPath( Sc.Name + ".scn",
                Sc.SourceLocation );
            FileInfo mapfile = new FileInfo(fullMapPath);
            
            // If the file is missing, nothing at all is written for this message.
            if ( ! mapfile.Exists )
            {
                return;
            }

            ThePacketWriter.Write(Sc.Name);

            // Narrowed to a short and read back with ReadInt16, so the value must fit in 16 bits;
            // -1 survives the round trip.
            ThePacketWriter.Write((short)Sc.TrucksToWin);
            ThePacketWriter.Write(Sc.CoinsPerSecond);
            ThePacketWriter.Write(Sc.TimeLimitSeconds);
            ThePacketWriter.Write(Sc.StartCredits);

            StreamReader reader = null;
            string fullText = null;
            // The whole file is read into one string, and finally closes the reader even if
            // reading throws.
            try
            {
                reader = new StreamReader( mapfile.OpenRead() );
                fullText = reader.ReadToEnd();
            }
            finally
            {
                if ( reader != null )
                    reader.Close();
            }
            
            ThePacketWriter.Write(fullText);
        }

        /// <summary>
        /// ReceiveImpl ignores the sender.
        /// </summary>
        /// <param name="n"></param>
        public override void ReceiveImpl(IGamer n)
        {
            string mapName = ThePacketReader.ReadString();
            int trucksToWin = ThePacketReader.ReadInt16();
            float coinsPerSecond = ThePacketReader.ReadSingle();
            float timeLimitSeconds = ThePacketReader.ReadSingle();
            float startCredits = ThePacketReader.ReadSingle();
            
            string fullText = ThePacketReader.ReadString();

            // All fields are already consumed at this point, so a rejected name writes no file and
            // loads nothing.
            if ( ! IsPlainFileName( mapName ) )
            {
                return;
            }

            StreamWriter writer = null;
            try
            {
                string useFileName = Sc.FileNameToFullPath( mapName,
                    Scenario.ScenarioSource.RecentMaps );
                // .scn is added only when missing, so "bay" and "bay.scn" both end up as bay.scn.
                if ( ! useFileName.EndsWith(".scn") )
                    useFileName += ".scn";
                    
                Scenario.EnsureFilePath( Scenario.ScenarioSource.RecentMaps );
                // FileMode.Create replaces any existing copy with the same name.
                writer = new StreamWriter(File.Open(useFileName,
                   FileMode.Create, FileAccess.Write));
                writer.Write( fullText );
            }
            finally
            {
                if ( writer != null )
                    writer.Close();
            }

            // In these game types the map is saved but not loaded, and the lobby is not told that
            // a map arrived.
            if ( Gm.GameType == GameTypeType.SurvivalCompete ||
                Gm.GameType == GameTypeType.SurvivalEndless ||
                Gm.GameType == GameTypeType.TurretDefense )
            {
                return;
            }

            Sc.LoadFromFile( mapName, Scenario.ScenarioSource.RecentMaps,
                true, false );
                
            // Applied after LoadFromFile, so the host's settings are the values left in Sc.
            Sc.CoinsPerSecond = coinsPerSecond;
            Sc.TimeLimitSeconds = timeLimitSeconds;
            Sc.TrucksToWin = trucksToWin;
            Sc.StartCredits = startCredits;
            
            Gm.SetSessionMapNumber();
            
            // The lobby is signalled only after the map is loaded and its settings are in place.
            global::Detour.Screens.LobbyBase.LoadingMapTimer = 0.25f;
            global::Detour.Screens.LobbyBase.SetHasRecievedMap(true);
            
            return;
        }

        /// <summary>
        /// True when the name has no folder part and names a file
        /// directly inside the map folder.
        /// </summary>
        private static bool IsPlainFileName( string name )
        {
            // For example, "bay" passes, while "", ".." and "maps/bay" are rejected; the last
            // fails because '/' is an invalid file-name character.
            if ( string.IsNullOrEmpty( name ) || name == "." || name == ".." )
                return false;
            return name.IndexOfAny( Path.GetInvalidFileNameChars() ) < 0;
        }

    }
}
