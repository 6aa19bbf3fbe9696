using Detour.NetFacade;
namespace Detour.Communicators
{
    using System;

    /// <summary>
    /// A between-rounds message carrying the round/wave flag, a self flag and the new number.
    /// </summary>
    public class InterRound : Communicator
    {
        public override String ToString()
        {
            return "InterRound:Communicator";
        }			// ToString()

        public static ushort Id
        {
            get { return 55; }
        }			// Id{}

        public override ushort GetClientToServerId()
        {
            return InterRound.Id;
        }			// GetClientToServerId()

        public override bool ValidateTellHost(Player p, params object[] args)
        {
            return true;
        }			// ValidateTellHost()
        
        public override void BroadcastImpl(Player p, params object[] args)
        {
            // args: 0: byte roundORWave: 0 Round, 1 Wave
            // args: 1: byte self: 0 not self, 1 self
            // args: 2: ushort number - new round or new wave number
            byte roundOrWave = (byte)(int)args[0];
            byte self = (byte)(int)args[1];
            // The number is unboxed and written as a ushort, so the writer emits the 2 bytes
            // that ReceiveImpl reads.
            ushort number = (ushort)args[2];

            ThePacketWriter.Write(roundOrWave);
            ThePacketWriter.Write(self);
            ThePacketWriter.Write(number);
        }			// BroadCastImpl()

        public override void ReceiveImpl(IGamer n)
        {
            int roundOrWave = ThePacketReader.ReadByte();
            int self = ThePacketReader.ReadByte();
            int number = (int)ThePacketReader.ReadUInt16();

            // stash it with the TowerAI so it can read it off
            // during the next update
            Gm.TowerAI.Round = number;

            if (Gm.TowerAI.Wave == 0)
            {
                Gm.AnnounceFloatingText("next_round", null, ref Player.PlayerColorValues[3]);
            } else
            {
                Gm.AnnounceFloatingText("next_wave", null, ref Player.PlayerColorValues[3]);
            }
        }			// ReceiveImpl()

    }			// class InterRound
}			// namespace Detour.Communicators
