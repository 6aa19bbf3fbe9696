/*
 * Buys one level of a turret upgrade (armor, rate of fire, damage or range) for the tile a player
 * has focused. The client sends the menu id and its focus tile. The host checks coins and
 * CanUpgrade, deducts TurretUpgradeCost and broadcasts the new absolute level. Every receiver
 * stores that level on the tile, along with the synced coin total.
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
    public class UpgradeTurrets : Communicator
    {

        public override string ToString()
        {
            return "UpgradeTurrets:Communicator";
        }

        static public ushort Id { get { return 51; } }
        public override UInt16 GetClientToServerId()
        {
            return Id;
        }

        /// <summary>
        /// Board indices are not range-checked here; ProcessTellHostImpl checks IsOnBoard first.
        /// </summary>
        static public bool CanUpgrade(int bx, int by, Player.MenuItemId id)
        {
            Tile t = DetourBase.Sc.Board[by][bx];
            // Tiles that are not turrets fail, except that a tile in roadblock turret mode may
            // still take an armor upgrade.
            if (!t.IsAnyTurret && !((true == t.IsTurretModeRoadblock) && (id == Player.MenuItemId.UpgradeTurretArmor)))
            {
                return false;
            }
            // Armor stops at level 3 and damage and rate of fire have no cap. Any other id is
            // treated as range, which is capped at 8.
            if (id == Player.MenuItemId.UpgradeTurretArmor)
            {
                return (t.TurretUpgradeLevelArmor < 3);
            }
            if (id == Player.MenuItemId.UpgradeTurretDamage)
            {
                return true;
            }
            if (id == Player.MenuItemId.UpgradeTurretRateOfFire)
            {
                return true;
            }
            return (t.TurretUpgradeLevelRange < 8);
        }

        static public float TurretUpgradeCost(int bx, int by, Player.MenuItemId id)
        {
            if (id == Player.MenuItemId.UpgradeTurretArmor)
            {
                return (TileBuildCost.UpgradeTurretArmorCost(bx, by));
            }
            if (id == Player.MenuItemId.UpgradeTurretRateOfFire)
            {
                return (TileBuildCost.UpgradeTurretRateOfFireCost(bx, by));
            }
            if (id == Player.MenuItemId.UpgradeTurretDamage)
            {
                return (TileBuildCost.UpgradeTurretDamageCost(bx, by));
            }
            // Any id other than the three above is priced as a range upgrade, which matches the
            // fallthrough in CanUpgrade.
            return (TileBuildCost.UpgradeTurretRangeCost(bx, by));
        }

        public override bool ValidateTellHost(Player p, params object[] args)
        {
            // args must hold the menu id, then board x, then board y.
            Player.MenuItemId id = (Player.MenuItemId)args[0];
            int bx = (int)args[1];
            int by = (int)args[2];
            float cost = TurretUpgradeCost(bx, by, id);
            return (p.Coins >= cost);
        }

        public override void TellHostImpl(Player p, params object[] args)
        {
            ThePacketWriter.Write(p.GamerTag);
            Player.MenuItemId id = (Player.MenuItemId)args[0];
            ThePacketWriter.Write((UInt16)id);
            // The coordinates come from the player's FocusTile, not from args; only the menu id is
            // taken from args.
            ThePacketWriter.Write((byte)p.FocusTile.BoardX);
            ThePacketWriter.Write((byte)p.FocusTile.BoardY);
        }

        public override void ProcessTellHostImpl()
        {
            string tag = ThePacketReader.ReadString();
            Player.MenuItemId id = (Player.MenuItemId)(int)ThePacketReader.ReadUInt16();
            int bx = ThePacketReader.ReadByte();
            int by = ThePacketReader.ReadByte();
            Player p = DetourBase.Gm.FindPlayerByGamerTag(tag);
            if (null == p)
            {
                return;
            }
            if (!DetourBase.Sc.IsOnBoard(bx, by))
            {
                return;
            }

            // Both the coin check and the level cap are tested against the host's own state before
            // any coins are taken.
            if (ValidateTellHost(p, id, bx, by) && CanUpgrade(bx, by, id))
            {
                // server as validated on its own, just re-broadcast
                float cost = TurretUpgradeCost(bx, by, id);
                p.Coins -= cost;
                Tile t = DetourBase.Sc.Board[by][bx];
                if (id == Player.MenuItemId.UpgradeTurretArmor)
                {
                    // The level is boxed as Int16 because BroadcastImpl unboxes args[1] as Int16,
                    // and an unbox must match the exact type. For example, armor at level 2
                    // broadcasts 3, and after that CanUpgrade refuses any further armor upgrade.
                    Broadcast(p, id, (Int16)(t.TurretUpgradeLevelArmor + 1), bx, by);
                }
                else if (id == Player.MenuItemId.UpgradeTurretRateOfFire)
                {
                    Broadcast(p, id, (Int16)(t.TurretUpgradeLevelRateOfFire + 1), bx, by);
                }
                else if (id == Player.MenuItemId.UpgradeTurretDamage)
                {
                    Broadcast(p, id, (Int16)(t.TurretUpgradeLevelDamage + 1), bx, by);
                }
                else
                {
                    Broadcast(p, id, (Int16)(t.TurretUpgradeLevelRange + 1), bx, by);
                }
            }
        }

        public override void BroadcastImpl(Player p, params object[] args)
        {
            ThePacketWriter.Write(p.GamerTag);
            ThePacketWriter.Write((float)p.Coins);
            Player.MenuItemId id = (Player.MenuItemId)args[0];
            ThePacketWriter.Write((UInt16)id);
            ThePacketWriter.Write((Int16)args[1]);
            // Board x and y arrive boxed as int, so they are unboxed to int before being narrowed
            // to byte.
            ThePacketWriter.Write((byte)(int)args[2]);
            ThePacketWriter.Write((byte)(int)args[3]);
        }

        public override void ReceiveImpl(IGamer n)
        {
            string tag = ThePacketReader.ReadString();
            float coinsRemaining = ThePacketReader.ReadSingle();
            Player.MenuItemId id = (Player.MenuItemId)ThePacketReader.ReadUInt16();
            // The level is absolute, so receivers assign it instead of incrementing it, and every
            // receiver ends up matching the host.
            int newval = ThePacketReader.ReadInt16();
            int bx = ThePacketReader.ReadByte();
            int by = ThePacketReader.ReadByte();
            Player p = DetourBase.Gm.FindPlayerByGamerTag(tag);
            if (null == p)
            {
                return;
            }
            if (!DetourBase.Sc.IsOnBoard(bx, by))
            {
                return;
            }

            
            Tile t = DetourBase.Sc.Board[by][bx];
            // Coins are overwritten with the host's total after the purchase.
            p.Coins = coinsRemaining;
            if (id == Player.MenuItemId.UpgradeTurretArmor)
            {
                t.TurretUpgradeLevelArmor = newval;
                // Armor also reshapes the ground: a rocky tile that reaches level 1 becomes a
                // mountain, and a mountain that reaches level 2 becomes a jagged mountain.
                if (t.IsRocky && newval == 1)
                {
                    t.GroundModelId = MountainModel.ModelId;
                }
                else if (t.IsMountain && newval == 2)
                {
                    t.GroundModelId = JaggedMountainModel.ModelId;
                }
            }
            else if (id == Player.MenuItemId.UpgradeTurretDamage)
            {
                t.TurretUpgradeLevelDamage = newval;
            }
            else if (id == Player.MenuItemId.UpgradeTurretRateOfFire)
            {
                t.TurretUpgradeLevelRateOfFire = newval;                
            }
            else
            {
                // Any other id sets the range level, in line with the fallthrough in CanUpgrade
                // and TurretUpgradeCost.
                t.TurretUpgradeLevelRange = newval;
            }
        }
    }
}
