/*
 * Keeps a player's color, position type and theme in sync. A client's request goes to the host as
 * gamer tag, color (16 bits), position type (8 bits) and theme (16 bits). The host drops the
 * request if another player already holds that color, except in Merge games; otherwise it
 * rebroadcasts the same four fields. Every receiver then applies them to the named player. Writers
 * and readers must keep this field order and these widths.
 */
using PalmEngine;
using Detour.NetFacade;
using System;
using GameTypeType = Detour.Detour.GameTypeType;
namespace Detour.Communicators
{
	/// <summary>
	/// broadcasts changes in player color, team and theme
	/// </summary>
	public class ColorChange:Communicator{
		public override string ToString(){
			return "ColorChange:Communicator";	
		}
		public static ushort Id{
			get{return 7;}
		}		

		public override ushort GetClientToServerId(){
			return Id;
		}

		/// <summary>
		/// args must hold color, position type and theme in that order. Each entry is cast, so a
		/// missing or mistyped entry throws.
		/// </summary>
		public override void TellHostImpl(Player p, params Object[] args){
			Player.PlayerColor newColor=(Player.PlayerColor)args[0];
            Player.PlayerPositionType newPositionType = (Player.PlayerPositionType)args[1];
            Player.PlayerThemeType newTheme = (Player.PlayerThemeType)args[2];
			ThePacketWriter.Write(p.GamerTag);
			ThePacketWriter.Write((UInt16)newColor);
            ThePacketWriter.Write((Byte)newPositionType);
            ThePacketWriter.Write((UInt16)newTheme);
		}

		public override void ProcessTellHostImpl(){
			String gamerTag = ThePacketReader.ReadString();
			Player.PlayerColor color= (Player.PlayerColor)ThePacketReader.ReadUInt16();
            Player.PlayerPositionType pos = (Player.PlayerPositionType)ThePacketReader.ReadByte();
            Player.PlayerThemeType theme = (Player.PlayerThemeType)ThePacketReader.ReadUInt16();
			// An unknown tag sends nothing back, so the requester's choice is simply not applied.
			Player p = (Player)Gm.FindPlayerByGamerTag(gamerTag);
			if(p!=null){
                if (DetourBase.Gm.GameType != GameTypeType.Merge)
                {
                    for (int i = 0; i < DetourBase.Gm.Players.Count; i++)
                    {
                        // The requester itself is skipped, so sending one's own current color
                        // again still goes through.
                        if (DetourBase.Gm.Players[i] != p && DetourBase.Gm.Players[i].PositionColor == color)
                        {
                            return; //color is taken, can't let it transmit to others
                        }
                    }
                }
				Broadcast(p,color,pos,theme);
			}
		}

		public override void BroadcastImpl(Player p, params Object[] args){
            Player.PlayerColor color = (Player.PlayerColor)args[0];
            Player.PlayerPositionType pos = (Player.PlayerPositionType)args[1];
            Player.PlayerThemeType theme = (Player.PlayerThemeType)args[2];
			ThePacketWriter.Write(p.GamerTag);
			ThePacketWriter.Write((UInt16)color);
            ThePacketWriter.Write((Byte)pos);
            ThePacketWriter.Write((UInt16)theme);
		}

		public override void ReceiveImpl(IGamer n){
			String gamerTag = ThePacketReader.ReadString();
            Player.PlayerColor color = (Player.PlayerColor)ThePacketReader.ReadUInt16();
            Player.PlayerPositionType pos = (Player.PlayerPositionType)ThePacketReader.ReadByte();
            Player.PlayerThemeType theme = (Player.PlayerThemeType)ThePacketReader.ReadUInt16();
			Player p = (Player)Gm.FindPlayerByGamerTag(gamerTag);
			if(p!=null){
                p.PlayerTeam = pos;
                p.PositionColor = color;
                // For the local player, the theme already set locally is kept, and only team and
                // color are taken from the message.
                if (p.IsLocal == false)
                {
                    p.Theme = theme;
                }
                if (p.IsAI == true)
                    p.SetGamerTagForAI(); //note that we cant' set up the name *before* the ai is assigned the color
			}
			// This flag is set even when the tag matches no player, so the color menu is laid out
			// again after every message.
			Screens.ChoosePlayerColor.Singelton.NeedsMenuRelayout = true;
		}
	}
}
