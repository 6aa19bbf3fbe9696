/*
 * Copies the visual and ownership state of a rectangle of board tiles to other machines.
 * BroadcastImpl takes the rectangle's origin and size, and SerializeTileSet writes a 4-byte header
 * followed by one record per tile, row by row. ReceiveImpl reads the data back with
 * DeSerializeTileSet, which applies the values only on machines that are not the host.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Net;
using Detour.NetFacade;
using Microsoft.Xna.Framework.Storage;
using static Detour.Graphics.DetourModel;
using Detour.Graphics;

namespace Detour.Communicators
{
    /// <summary>
    ///  By design this is not a resend abel communicator - it is designed for joiners in progress!
    /// </summary>
    public class TileCommHelper : Communicator
    {

        /// <summary>
        /// Each tile record holds the ground model byte, a rotation code byte (0 to 3 for the four
        /// right angles), the artifact model byte, the artifact's rotation and vertical offset as
        /// floats, the owner byte and the bridge far-end flag.
        /// </summary>
        private void SerializeTileState(PacketWriter w, Tile t)
        {
            w.Write((byte)t.GroundModelId);
            if (t.RotationRads == Tile.ZERO)
            {
                w.Write((byte)0);
            }
            else if (t.RotationRads == Tile.NINETY)
            {
                w.Write((byte)1);
            }
            else if (t.RotationRads == Tile.ONEEIGHTY)
            {
                w.Write((byte)2);
            }
            else if (t.RotationRads == Tile.TWOSEVENTY)
            {
                w.Write((byte)3);
            }

            w.Write((byte)t.ArtifactModelId);
            if (null != t.Artifact)
            {
                w.Write((float)t.Artifact.RotationRads);
                w.Write((float)t.Artifact.VertOffset);
            }
            else
            {
                // Zero floats are written when there is no artifact, so every record keeps the
                // same layout.
                w.Write(0f);
                w.Write(0f);
            }
            w.Write((byte)t.Owner);
            w.Write((bool)t.IsBridgeFarEndFlag);
        }

        private void DeSerializeTileState(PacketReader r, Tile t)
        {
            // All fields are read before any early return, so the stream moves past this record
            // even when it is not applied.
            byte groundmodelid = r.ReadByte();
            byte rotationbyte = r.ReadByte();
            byte artifactmodelid = r.ReadByte();
            float artifactrotation = r.ReadSingle();
            float artifactvertoffset = r.ReadSingle();
            Player.PlayerPositionType owner = (Player.PlayerPositionType)r.ReadByte();
            bool bridgefarend = r.ReadBoolean();

            // it isn't an error if we are the host because the host has already done this!
            try
            {
                // The host keeps its own state. If reading the session throws, the record is also
                // dropped.
                if (DetourBase.Gm.TheNetworkSession.IsHost)
                {
                    return;
                }
            }
            catch { return; }
            if (null == t)
            {
                return;
            }
            t.GroundModelId = groundmodelid;
            if (rotationbyte == 0)
            {
                t.RotationRads = Tile.ZERO;
            }
            else if (rotationbyte == 1)
            {
                t.RotationRads = Tile.NINETY;
            }
            else if (rotationbyte == 2)
            {
                t.RotationRads = Tile.ONEEIGHTY;
            }
            else if (rotationbyte == 3)
            {
                t.RotationRads = Tile.TWOSEVENTY;
            }
            t.ArtifactModelId = artifactmodelid;
            // Artifact rotation and offset are applied only when the received artifact model id is
            // nonzero.
            if (0 != t.ArtifactModelId)
            {
                t.Artifact.VertOffset = artifactvertoffset;
                t.Artifact.RotationRads = artifactrotation;
            }
            t.Owner = owner;
            t.IsBridgeFarEndFlag = bridgefarend;
        }


        public void SerializeTileSet(PacketWriter w, int bx, int by, int width, int height)
        {
            // Origin and size are written as bytes, so each is limited to 0 to 255.
            w.Write((byte)bx);
            w.Write((byte)by);
            w.Write((byte)width);
            w.Write((byte)height);
            for (int y = 0; y < height; y++)
            {
                // Rows below the bottom of the board are skipped on write.
                if ((by + y) >= DetourBase.Sc.HeightInTiles)
                {
                    continue;
                }
                Tile[] ys = DetourBase.Sc.Board[by + y];
                for (int x = 0; x < width; x++)
                {
                    // Example: an origin of (2, 3) with a size of 4 by 2 writes the tiles in rows
                    // 3 and 4, columns 2 to 5, which is eight records in all.
                    SerializeTileState(w, ys[bx + x]);
                }
            }
        }

        public void DeSerializeTileSet(PacketReader r)
        {

            int bx = r.ReadByte();
            int by = r.ReadByte();
            int widthSet = r.ReadByte();
            int heightSet = r.ReadByte();
            for (int y = 0; y < heightSet; y++)
            {
                for (int x = 0; x < widthSet; x++)
                {
                    // Positions off the board are still deserialized, with a null tile, so their
                    // bytes are consumed.
                    if ((DetourBase.Sc.IsOnBoard(x + bx, y + by)))
                    {
                        try
                        {
                            // An exception from a single tile is swallowed, and the loop goes on
                            // to the next position.
                            DeSerializeTileState(r, DetourBase.Sc.Board[y + by][x + bx]);
                        }
                        catch {}
                    }
                    else
                    {
                        try
                        {
                            DeSerializeTileState(r, null);
                        }
                        catch {}
                    }
                }
            }
        }

        static public ushort Id { get { return 45; } }
        public override UInt16 GetClientToServerId()
        {
            return Id;
        }

        public override void BroadcastImpl(Player p, params object[] args)
        {
            // args holds origin x, origin y, width and height, all as boxed ints.
            int bx = (int)args[0];
            int by = (int)args[1];
            int width = (int)args[2];
            int height = (int)args[3];
            SerializeTileSet(ThePacketWriter, bx, by, width, height);
        }

        public override void ReceiveImpl(IGamer n)
        {
            DeSerializeTileSet(ThePacketReader);
        }
    }
}
