/*
 * Launches trucks for a player across the session. A client sends only its gamer tag. The host
 * re-checks coins against its own count, deducts the cost and broadcasts one packet holding a
 * factory truck plus one truck for every ready garage. ReceiveImpl rebuilds those trucks with the
 * same uids on every machine, syncs coins and fires the tutorial triggers.
 */
using System;
using Detour.GamePlay;
using static Detour.Graphics.DetourModel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Net;
using Detour.NetFacade;
using Microsoft.Xna.Framework.Storage;

namespace Detour.Communicators
{
    public class LaunchTruck : Communicator
    {

        public override string ToString()
        {
            return "LaunchTruck:Communicator";
        }


        static public ushort Id { get { return 10; } }
        public override UInt16 GetClientToServerId()
        {
            return Id;
        }

        public override bool ValidateTellHost(Player p, params object[] args)
        {
            return (p.Coins >= p.BuildCostCalc.LaunchTruckCost(p));
        }

        public override void TellHostImpl(Player p, params object[] args)
        {
            ThePacketWriter.Write(p.GamerTag);
        }

        public override void ProcessTellHostImpl()
        {
            string tag = ThePacketReader.ReadString();
            Player p = DetourBase.Gm.FindPlayerByGamerTag(tag);
            // Validation uses the host's coin total, so a client whose coin count is out of date
            // can still be refused here.
            if ((null != p) && ValidateTellHost(p))
            { // server as validated on its own, just re-broadcast
                p.Coins -= p.BuildCostCalc.LaunchTruckCost(p);
                Broadcast(p);
            }
        }

        public override void BroadcastImpl(Player p, params object[] args)
        {
            ThePacketWriter.Write(p.GamerTag);
            ThePacketWriter.Write((float)p.Coins);
            if (null != p.FactoryTile)
            {
                // Each truck record is an Int32 triple of uid, board x and board y. A player
                // without a factory sends a triple of -1, so the layout stays fixed.
                ThePacketWriter.Write((int)Vehicle.NextId++); // uid for this truck
                ThePacketWriter.Write((int)p.FactoryTile.BoardX);
                ThePacketWriter.Write((int)p.FactoryTile.BoardY);
            }
            else
            {
                ThePacketWriter.Write((int)(-1));
                ThePacketWriter.Write((int)(-1));
                ThePacketWriter.Write((int)(-1));
            }

            // NEW! Instead of print a promt for each garage going off (which is lame), we have a single Launchtruck 
            // and write out each successful garage launch truck. See receive impl
            foreach(Tile t in DetourBase.Sc.Garages)
            {
                // A garage launches only when it belongs to this player and both its EMP cooldown
                // and its garage cooldown have run out.
                if ((t.Owner == p.PlayerPosition) && (t.EmpCooldown <= 0) && (t.GarageCooldown <= 0))
                {
                    ThePacketWriter.Write((int)Vehicle.NextId++); // uid for this truck
                    ThePacketWriter.Write((int)t.BoardX);
                    ThePacketWriter.Write((int)t.BoardY);
                    // The garage cooldown is set here on the host; for example, if CalcCooldown(5)
                    // returned 4, the garage would wait 4 times 2 + 2 = 10.
                    t.GarageCooldown = p.CalcCooldown(5) * 2 + 2;
                }
            }
            // A uid of -1 ends the garage list.
            ThePacketWriter.Write((int)(-1));
        }

        public override void ReceiveImpl(IGamer n)
        {
            string tag = ThePacketReader.ReadString();
            float coinsRemaining = ThePacketReader.ReadSingle();
            // The factory triple is always read, even when it carries -1, so the reader stays
            // aligned with the writer.
            int uid = ThePacketReader.ReadInt32();
            int bx = ThePacketReader.ReadInt32();
            int by = ThePacketReader.ReadInt32();
            
            Player p = DetourBase.Gm.FindPlayerByGamerTag(tag);
            if (null != p)
            {
                p.Coins = coinsRemaining;
            }

            Truck t = null;
            // t stays null when no factory truck was built, and t is what the announcement
            // receives.
            if ((-1 != uid) && null != p && DetourBase.Sc.IsOnBoard(bx, by))
            {
                t = new Truck(p, DetourBase.Sc.Board[by][bx].LocationBoard, p.PlayerTarget, p.Theme);
                t.Id = uid;
                p.Vehicles.Add(t);
                p.OpenFactoryDoor();
            }

            Truck truckz = null;
            uid = ThePacketReader.ReadInt32();
            // Reads garage triples until the -1 terminator; the coordinates are consumed even when
            // the player is unknown or the tile is off the board.
            while (-1 != uid)
            {
                bx = ThePacketReader.ReadInt32();
                by = ThePacketReader.ReadInt32();
                if (null != p && DetourBase.Sc.IsOnBoard(bx, by))
                {
                    truckz = new Truck(p, DetourBase.Sc.Board[by][bx].LocationBoard, p.PlayerTarget, p.Theme);
                    truckz.Id = uid;
                    p.Vehicles.Add(truckz);
                    p.OpenFactoryDoor();
                }
                uid = ThePacketReader.ReadInt32();
            }

            // In a tutorial, an AI launch fires AILaunchedATruck and a human launch fires
            // PlayerLaunchedTruck, which Tutorial1 listens for.
            if ((null != p) && p.IsAI)
            {
                if (DetourBase.Gm.IsTutorial)
                {
                    Tutorial.Script.FireTrigger(Tutorial.Script.TriggerId.AILaunchedATruck);
                }
            }

            if ((null != p) && !p.IsAI)
            {
                if (DetourBase.Gm.IsTutorial)
                {
                    Tutorial.Script.FireTrigger(Tutorial.Script.TriggerId.PlayerLaunchedTruck);
                }
            }

            // if we are the team leader, throw a launch truck message.
            if (((Player)n.Tag).IsBoxLeader)
            {
                // The sound and the announcement run only on a box leader's machine.
                DetourBase.Gm.PlayGlobalSfx("action_launchtruck");
                if (null != p)
                {
                    DetourBase.Gm.Announce("announce_truck",
                                          (null == p) ? tag : p.GamerTagSanitized,
                                          ref Player.PlayerColorValues[(int)p.PositionColor],
                                          t);
                }
            }
        }

    }
}
