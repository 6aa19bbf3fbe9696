// Stand-in for the Steam client: one local user per game process, whose id and persona name come from
// environment settings; other users, lobbies and achievements live in a folder that the game processes
// on this machine share; P2P packets go over UDP on 127.0.0.1. No Steam servers, no avatars.
//
// Settings: STEAMLINK_USER_ID   account number of the local user (default 1)
//           STEAMLINK_USER_NAME persona name (default "Player" + the account number)
//           STEAMLINK_DIR       the shared folder (default <temp folder>/SteamLink)
// Folder:   users/<steamid>.user          name, UDP port and process id of each user
//           users/<steamid>.achievements  the achievements a user has stored, one a line
//           lobbies/<lobbyid>/lobby       owner, member limit and lobby data (written by the owner)
//           lobbies/<lobbyid>/members/<steamid>.member  process id, join time and member data
//                                                      (each written by its own member)
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace SteamLink
{
    public partial class SteamClient
    {
        static SteamClient local;

        /// <summary>
        /// The Steam user of this process, made from the environment settings on first use.
        /// </summary>
        public static SteamClient Local
        {
            get
            {
                if (local == null)
                {
                    string s = Environment.GetEnvironmentVariable("STEAMLINK_USER_ID");
                    uint account = string.IsNullOrEmpty(s) ? 1 : uint.Parse(s);
                    string name = Environment.GetEnvironmentVariable("STEAMLINK_USER_NAME");
                    if (string.IsNullOrEmpty(name))
                        name = "Player" + account;
                    string folder = Environment.GetEnvironmentVariable("STEAMLINK_DIR");
                    if (string.IsNullOrEmpty(folder))
                        folder = Path.Combine(Path.GetTempPath(), "SteamLink");
                    local = new SteamClient(IndividualID(account), name, folder);
                    // Like the Steam client when a game closes: its lobbies are left.
                    AppDomain.CurrentDomain.ProcessExit += (sender, e) => local.Shutdown();
                }
                return local;
            }
        }

        public readonly ulong SteamID;
        public readonly string PersonaName;
        readonly string folder;
        readonly int pid = Process.GetCurrentProcess().Id;
        readonly HashSet<string> achievements = new HashSet<string>();
        readonly Dictionary<ulong, string> names = new Dictionary<ulong, string>();
        readonly Queue<SteamEvent> events = new Queue<SteamEvent>();

        public SteamClient(ulong steamID, string personaName, string folder)
        {
            SteamID = steamID;
            PersonaName = personaName;
            this.folder = folder;
            Directory.CreateDirectory(Path.Combine(folder, "users"));
            Directory.CreateDirectory(Path.Combine(folder, "lobbies"));
            OpenSocket();
            WritePairs(UserFile(steamID, ".user"), new List<string> { "name=" + personaName, "port=" + port, "pid=" + pid });
            if (File.Exists(UserFile(steamID, ".achievements")))
                achievements.UnionWith(File.ReadAllLines(UserFile(steamID, ".achievements")));
        }

        /// <summary>
        /// The Steam app this runs as: none, the stand-in runs no Steam app (k_uAppIdInvalid).
        /// </summary>
        public uint AppID { get { return 0; } }

        // Steam ids: universe (8 bits, 1 = public), account type (4 bits), instance (20 bits),
        // account number (32 bits).
        public static ulong IndividualID(uint account) { return 0x0110000100000000UL | account; }
        static ulong LobbyID(uint account) { return 0x0186000000000000UL | account; }

        /// <summary>
        /// Whether the id is a well-formed Steam id of a user or a lobby.
        /// </summary>
        public static bool IsValidID(ulong id)
        {
            ulong type = (id >> 52) & 0xF;
            return (id >> 56) == 1 && (uint)id != 0 && (type == 1 || type == 8);
        }

        /// <summary>
        /// Reads the packets that have arrived, times out P2P connects, looks at the lobbies this user is
        /// in, then hands over every callback queued since the last call.
        /// </summary>
        public List<SteamEvent> RunCallbacks()
        {
            ReceivePackets();
            CheckConnects();
            RefreshJoinedLobbies();
            List<SteamEvent> r = new List<SteamEvent>(events);
            events.Clear();
            return r;
        }

        public string GetFriendPersonaName(ulong steamID)
        {
            if (steamID == SteamID)
                return PersonaName;
            string name;
            if (!names.TryGetValue(steamID, out name))
            {
                if (!ReadPairs(UserFile(steamID, ".user")).TryGetValue("name", out name))
                    return "[unknown]";
                names[steamID] = name;
            }
            return name;
        }

        /// <summary>
        /// No user has an avatar here: -1, as Steam answers for none.
        /// </summary>
        public int GetMediumFriendAvatar(ulong steamID) { return -1; }

        // No image handle is ever given out, so no image has a size or pixels.
        public bool GetImageSize(int image, out uint width, out uint height)
        {
            width = height = 0;
            return false;
        }

        public bool GetImageRGBA(int image, byte[] dest, int destSize) { return false; }

        /// <summary>
        /// Starts a game connection to a server at ip:port; there are no game servers and no auth
        /// tickets here, so the ticket written is empty.
        /// </summary>
        public int InitiateGameConnection(uint serverIP, ushort serverPort, bool secure) { return 0; }

        /// <summary>
        /// Asks for the internet game servers of an app: the stand-in knows no game servers.
        /// </summary>
        public void RequestInternetServerList(uint appID) { }

        public void SetAchievement(string name)
        {
            achievements.Add(name);
        }

        public void StoreStats()
        {
            List<string> all = new List<string>(achievements);
            all.Sort(StringComparer.Ordinal);
            WritePairs(UserFile(SteamID, ".achievements"), all);
        }

        void Shutdown()
        {
            foreach (ulong lobby in new List<ulong>(joined.Keys))
                LeaveLobby(lobby);
        }

        string UserFile(ulong steamID, string ext) { return Path.Combine(Path.Combine(folder, "users"), steamID + ext); }

        // Key=value lines; an absent file reads as empty.
        static Dictionary<string, string> ReadPairs(string path)
        {
            Dictionary<string, string> r = new Dictionary<string, string>();
            string[] lines;
            try { lines = File.ReadAllLines(path); }
            catch (IOException) { return r; }
            foreach (string line in lines)
            {
                int eq = line.IndexOf('=');
                if (eq > 0)
                    r[line.Substring(0, eq)] = line.Substring(eq + 1);
            }
            return r;
        }

        // Written beside and renamed over the old file, so other processes never read half a file.
        void WritePairs(string path, List<string> lines)
        {
            string tmp = path + "." + pid + ".tmp";
            File.WriteAllLines(tmp, lines);
            if (File.Exists(path))
                File.Replace(tmp, path, null);
            else
                File.Move(tmp, path);
        }

        static bool IsRunning(int processID)
        {
            try
            {
                Process.GetProcessById(processID).Dispose();
                return true;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }
    }
}
