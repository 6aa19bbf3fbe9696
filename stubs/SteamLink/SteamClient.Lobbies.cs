// Stand-in for the Steam client: lobbies, each a folder under <STEAMLINK_DIR>/lobbies shared by the game
// processes on this machine. Only the owner writes the lobby file and each member writes only its own
// member file, so no two processes write one file.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace SteamLink
{
    public partial class SteamClient
    {
        class Member
        {
            public ulong ID;
            public int Pid;
            public long Joined;
            public bool Alive;
            public Dictionary<string, string> Data = new Dictionary<string, string>();
        }

        class Lobby
        {
            public ulong Owner;
            public int MaxMembers;
            public Dictionary<string, string> Data = new Dictionary<string, string>();
            // Alive members first, each group in the order they joined.
            public List<Member> Members = new List<Member>();
            public int AliveCount { get { return Members.FindAll(m => m.Alive).Count; } }
        }

        // What was last read of each lobby listed or joined, as Steam keeps lobby data locally.
        readonly Dictionary<ulong, Lobby> known = new Dictionary<ulong, Lobby>();
        readonly List<ulong> lobbyList = new List<ulong>();
        // The lobbies this user is in, with the members last seen alive in each.
        readonly Dictionary<ulong, HashSet<ulong>> joined = new Dictionary<ulong, HashSet<ulong>>();
        readonly Random random = new Random();
        // The lobby folders are read at most four times a second, not on every frame.
        readonly Stopwatch sinceRefresh = Stopwatch.StartNew();

        public void CreateLobby(int maxMembers)
        {
            ulong id;
            do
            {
                id = LobbyID((uint)random.Next(1, int.MaxValue));
            } while (Directory.Exists(LobbyDir(id)));
            Directory.CreateDirectory(Path.Combine(LobbyDir(id), "members"));
            Lobby l = new Lobby();
            l.Owner = SteamID;
            l.MaxMembers = maxMembers;
            WriteLobby(id, l);
            events.Enqueue(new SteamEvent { Type = SteamEventType.LobbyCreated, Lobby = id, Result = 1 });
            Enter(id, l);
        }

        public void JoinLobby(ulong id)
        {
            Lobby l = ReadLobby(id);
            uint response = 1;
            if (l == null || l.AliveCount == 0)
                response = 2;
            else if (l.AliveCount >= l.MaxMembers && !joined.ContainsKey(id))
                response = 4;
            if (response != 1)
            {
                events.Enqueue(new SteamEvent { Type = SteamEventType.LobbyEntered, Lobby = id, Result = response });
                return;
            }
            Enter(id, l);
        }

        void Enter(ulong id, Lobby l)
        {
            if (!joined.ContainsKey(id))
            {
                Member me = new Member { ID = SteamID, Pid = pid, Joined = DateTime.UtcNow.Ticks, Alive = true };
                WriteMember(id, me);
                l.Members.Insert(l.AliveCount, me);
                known[id] = l;
                joined[id] = AliveIDs(l);
            }
            events.Enqueue(new SteamEvent { Type = SteamEventType.LobbyEntered, Lobby = id, Result = 1 });
        }

        public void LeaveLobby(ulong id)
        {
            if (!joined.Remove(id))
                return;
            File.Delete(MemberFile(id, SteamID));
            Lobby l = ReadLobby(id);
            known.Remove(id);
            if (l != null && l.AliveCount == 0)
            {
                try { Directory.Delete(LobbyDir(id), true); }
                catch (IOException) { }
            }
        }

        /// <summary>
        /// Lists the lobbies on this machine that have a member whose game is still running. Every
        /// lobby is near enough, so the distance filter changes nothing.
        /// </summary>
        public void RequestLobbyList(int distanceFilter)
        {
            lobbyList.Clear();
            foreach (string dir in Directory.GetDirectories(Path.Combine(folder, "lobbies")))
            {
                ulong id;
                if (!ulong.TryParse(Path.GetFileName(dir), out id))
                    continue;
                Lobby l = ReadLobby(id);
                if (l == null || l.AliveCount == 0)
                    continue;
                known[id] = l;
                lobbyList.Add(id);
            }
        }

        public int GetLobbyListCount() { return lobbyList.Count; }

        public ulong GetLobbyIDByIndex(int index)
        {
            return index >= 0 && index < lobbyList.Count ? lobbyList[index] : 0;
        }

        public string GetLobbyData(ulong id, string key)
        {
            Lobby l;
            string value;
            if (known.TryGetValue(id, out l) && l.Data.TryGetValue(key, out value))
                return value;
            return "";
        }

        /// <summary>
        /// Only the owner may set lobby data, as on Steam; for anyone else this does nothing.
        /// </summary>
        public bool SetLobbyData(ulong id, string key, string value)
        {
            Lobby l;
            if (!joined.ContainsKey(id) || !known.TryGetValue(id, out l))
                return false;
            // What was last read may not know yet that the lobby was handed to this user: the file does.
            if (l.Owner != SteamID)
                l = ReadLobby(id);
            if (l == null || l.Owner != SteamID)
                return false;
            l.Data[key] = value;
            WriteLobby(id, l);
            return true;
        }

        /// <summary>
        /// Only the owner may hand the lobby to another member, as on Steam; for anyone else this does nothing.
        /// </summary>
        public bool SetLobbyOwner(ulong id, ulong newOwner)
        {
            Lobby l;
            if (!joined.ContainsKey(id) || !known.TryGetValue(id, out l) || l.Owner != SteamID)
                return false;
            l.Owner = newOwner;
            WriteLobby(id, l);
            return true;
        }

        public string GetLobbyMemberData(ulong id, ulong member, string key)
        {
            Lobby l;
            string value;
            if (known.TryGetValue(id, out l))
            {
                Member m = l.Members.Find(x => x.ID == member);
                if (m != null && m.Data.TryGetValue(key, out value))
                    return value;
            }
            return "";
        }

        /// <summary>
        /// Sets data of the local user in a lobby it is in.
        /// </summary>
        public void SetLobbyMemberData(ulong id, string key, string value)
        {
            Lobby l;
            if (!joined.ContainsKey(id) || !known.TryGetValue(id, out l))
                return;
            Member me = l.Members.Find(x => x.ID == SteamID);
            me.Data[key] = value;
            WriteMember(id, me);
        }

        public ulong GetLobbyOwner(ulong id)
        {
            Lobby l;
            return known.TryGetValue(id, out l) ? l.Owner : 0;
        }

        // Re-reads the lobbies this user is in and queues a chat update for each member who came or went, and a
        // data update when the lobby data was changed (by its owner).
        void RefreshJoinedLobbies()
        {
            if (sinceRefresh.ElapsedMilliseconds < 250)
                return;
            sinceRefresh.Restart();
            foreach (ulong id in new List<ulong>(joined.Keys))
            {
                Lobby l = ReadLobby(id);
                if (l == null)
                    continue;
                if (!SameData(known[id].Data, l.Data))
                    events.Enqueue(new SteamEvent { Type = SteamEventType.LobbyDataUpdate, Lobby = id, Result = 1 });
                known[id] = l;
                HashSet<ulong> before = joined[id];
                HashSet<ulong> now = AliveIDs(l);
                foreach (Member m in l.Members)
                {
                    if (m.Alive && !before.Contains(m.ID))
                        events.Enqueue(new SteamEvent { Type = SteamEventType.LobbyChatUpdate, Lobby = id, User = m.ID, Result = 1 });
                }
                foreach (ulong gone in before)
                {
                    if (!now.Contains(gone))
                    {
                        uint change = l.Members.Exists(m => m.ID == gone) ? 4u : 2u;
                        events.Enqueue(new SteamEvent { Type = SteamEventType.LobbyChatUpdate, Lobby = id, User = gone, Result = change });
                    }
                }
                joined[id] = now;
            }
        }

        static bool SameData(Dictionary<string, string> a, Dictionary<string, string> b)
        {
            string v;
            if (a.Count != b.Count)
                return false;
            foreach (KeyValuePair<string, string> kv in a)
            {
                if (!b.TryGetValue(kv.Key, out v) || v != kv.Value)
                    return false;
            }
            return true;
        }

        static HashSet<ulong> AliveIDs(Lobby l)
        {
            HashSet<ulong> r = new HashSet<ulong>();
            foreach (Member m in l.Members)
            {
                if (m.Alive)
                    r.Add(m.ID);
            }
            return r;
        }

        // Null when the lobby is gone. A member whose game no longer runs is kept but not alive. When the
        // recorded owner is not alive, the member alive the longest owns the lobby, as Steam hands it on.
        Lobby ReadLobby(ulong id)
        {
            Dictionary<string, string> pairs = ReadPairs(Path.Combine(LobbyDir(id), "lobby"));
            if (!pairs.ContainsKey("owner"))
                return null;
            Lobby l = new Lobby();
            l.Owner = ulong.Parse(pairs["owner"]);
            l.MaxMembers = int.Parse(pairs["max"]);
            foreach (KeyValuePair<string, string> kv in pairs)
            {
                if (kv.Key.StartsWith("data."))
                    l.Data[kv.Key.Substring(5)] = kv.Value;
            }
            string[] files;
            try { files = Directory.GetFiles(Path.Combine(LobbyDir(id), "members"), "*.member"); }
            catch (IOException) { return null; }
            foreach (string f in files)
            {
                Dictionary<string, string> mp = ReadPairs(f);
                if (!mp.ContainsKey("pid"))
                    continue;
                Member m = new Member();
                m.ID = ulong.Parse(Path.GetFileNameWithoutExtension(f));
                m.Pid = int.Parse(mp["pid"]);
                m.Joined = long.Parse(mp["joined"]);
                m.Alive = m.Pid == pid || IsRunning(m.Pid);
                foreach (KeyValuePair<string, string> kv in mp)
                {
                    if (kv.Key.StartsWith("data."))
                        m.Data[kv.Key.Substring(5)] = kv.Value;
                }
                l.Members.Add(m);
            }
            l.Members.Sort((a, b) => a.Alive != b.Alive ? (a.Alive ? -1 : 1) : a.Joined.CompareTo(b.Joined));
            if (!l.Members.Exists(m => m.Alive && m.ID == l.Owner) && l.AliveCount > 0)
                l.Owner = l.Members[0].ID;
            return l;
        }

        void WriteLobby(ulong id, Lobby l)
        {
            List<string> lines = new List<string> { "owner=" + l.Owner, "max=" + l.MaxMembers };
            foreach (KeyValuePair<string, string> kv in l.Data)
                lines.Add("data." + kv.Key + "=" + kv.Value);
            WritePairs(Path.Combine(LobbyDir(id), "lobby"), lines);
        }

        void WriteMember(ulong id, Member m)
        {
            List<string> lines = new List<string> { "pid=" + m.Pid, "joined=" + m.Joined };
            foreach (KeyValuePair<string, string> kv in m.Data)
                lines.Add("data." + kv.Key + "=" + kv.Value);
            WritePairs(MemberFile(id, m.ID), lines);
        }

        string LobbyDir(ulong id) { return Path.Combine(Path.Combine(folder, "lobbies"), id.ToString()); }

        string MemberFile(ulong id, ulong member) { return Path.Combine(Path.Combine(LobbyDir(id), "members"), member + ".member"); }
    }
}
