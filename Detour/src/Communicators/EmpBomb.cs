/*
 * Carries an EMP bomb request from a player to the host and the result back to every machine.
 * TellHostImpl packs the gamer tag, the launch tile and the target tile. On the host,
 * ProcessTellHostImpl unpacks them in the same order, charges the cost and calls Broadcast with a
 * fresh vehicle uid. ReceiveImpl, on each machine, syncs the coin count and aims the firer's
 * factory at the target.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Net;
using Detour.NetFacade;
using Microsoft.Xna.Framework.Storage;
using Detour.GamePlay;

namespace Detour.Communicators
{
    public class EmpBomb : Communicator
    {

        public override string ToString()
        {
            return "EmpBomb:Communicator";
        }

        static public ushort Id { get { return 40; } }
        public override UInt16 GetClientToServerId()
        {
            return Id;
        }

        public override bool ValidateTellHost(Player p, params object[] args)
        {
            return (p.Coins >= p.BuildCostCalc.EmpBombCost(p));
        }

        public override void TellHostImpl(Player p, params object[] args)
        {
            // The target point arrives as args[0]; every coordinate is sent as a byte, so only
            // values from 0 to 255 survive the trip.
            Microsoft.Xna.Framework.Point pt = (Microsoft.Xna.Framework.Point)args[0];
            ThePacketWriter.Write(p.GamerTag);

            if (null != p.FactoryTile)
            {
                ThePacketWriter.Write((byte)p.FactoryTile.LocationBoard.X);
                ThePacketWriter.Write((byte)p.FactoryTile.LocationBoard.Y);
            }
            else
            {
                // Without a factory tile, the launch point is the middle column of the bottom row,
                // for example (10, 15) on a board 20 wide and 16 high.
                ThePacketWriter.Write((byte)(DetourBase.Sc.WidthInTiles / 2));
                ThePacketWriter.Write((byte)(DetourBase.Sc.HeightInTiles - 1));
            }
            ThePacketWriter.Write((byte)pt.X);
            ThePacketWriter.Write((byte)pt.Y);
        }

        public override void ProcessTellHostImpl()
        {
            string tag = ThePacketReader.ReadString();
            int fx = ThePacketReader.ReadByte();
            int fy = ThePacketReader.ReadByte();
            int rocketX = ThePacketReader.ReadByte();
            int rocketY = ThePacketReader.ReadByte();
            Player p = DetourBase.Gm.FindPlayerByGamerTag(tag);
            if (null == p)
            {
                return;
            }
            // An off-board target is dropped before any coins are taken.
            if (!DetourBase.Sc.IsOnBoard(rocketX, rocketY))
            {
                return;
            }
            if (p.Coins > p.BuildCostCalc.EmpBombCost(p))
            { // server as validated on its own, just re-broadcast
                p.Coins -= p.BuildCostCalc.EmpBombCost(p);
                // Vehicle.NextId++ gives this missile a uid, which the receivers store as
                // FactoryMissileUid.
                Broadcast(p, fx, fy, rocketX, rocketY, Vehicle.NextId++);
            }
        }

        public override void BroadcastImpl(Player p, params object[] args)
        {
            int fcx = (int)args[0];
            int fcy = (int)args[1];
            int rocketX = (int)args[2];
            int rocketY = (int)args[3];
            int uid = (int)args[4];

            ThePacketWriter.Write(p.GamerTag);
            ThePacketWriter.Write((byte)fcx);
            ThePacketWriter.Write((byte)fcy);
            ThePacketWriter.Write((byte)rocketX);
            ThePacketWriter.Write((byte)rocketY);
            ThePacketWriter.Write(uid);
            // The host's coin total after the charge is sent, so receivers overwrite their own
            // copy instead of deducting again.
            ThePacketWriter.Write((float)p.Coins);
        }

        public override void ReceiveImpl(IGamer n)
        {
            string tag = ThePacketReader.ReadString();
            int fcx = ThePacketReader.ReadByte();
            int fcy = ThePacketReader.ReadByte();
            int rocketX = ThePacketReader.ReadByte();
            int rocketY = ThePacketReader.ReadByte();
            int uid = ThePacketReader.ReadInt32();
            float coins = ThePacketReader.ReadSingle();
            Player p = DetourBase.Gm.FindPlayerByGamerTag(tag);

            if (null == p)
            {
                return;
            }
            // Coins are synced before the board check, so a rejected target still updates the
            // total.
            p.Coins = coins;
            if (!DetourBase.Sc.IsOnBoard(rocketX, rocketY))
            {
                return;
            }
            p.FactoryTargetWorld = DetourBase.Sc.Board[rocketY][rocketX].LocationWorld;
            p.FactoryIsTargeted = true;
            // Factory targeting state is set for an EMP shot, with the nuke flag cleared.
            p.FactoryIsFiringNuke = false;
            p.FactoryMissileUid = uid;

            // if we are the team leader, throw a fire missile message.
            if (((Player)n.Tag).IsBoxLeader)
            {
                // The receiving gamer's Tag is cast to Player, and only a box leader plays this
                // announcement and sound.
                DetourBase.Gm.Announce("announce_empbomb", p.GamerTagSanitized,
                    ref Player.PlayerColorValues[(int)p.PositionColor],
                    ref p.LookAtPoint);
                DetourBase.Gm.PlayGlobalSfx("object_factorycannon");
            }

            // CannonFired for the firer's factory tile goes to every local human player, and never
            // to AI or remote players.
            for (int i = 0; i < DetourBase.Gm.Players.Count; i++)
            {
                Player x = DetourBase.Gm.Players[i];
                if (x.IsAI || !x.IsLocal)
                {
                    continue;
                }
                x.CannonFired(p.FactoryTile);
            }
        }

    }
}
