/*
 * Tells every box that a vehicle is gone; it exists only as a host broadcast, and both TellHost
 * hooks throw. The broadcast carries the owner's gamer tag, the vehicle id, the culprit's tag and
 * an explosion flag. Receivers mark the vehicle for removal, update truck-loss and kill statistics
 * and a quick-kill achievement, and may place a cloud.
 */
using Detour.NetFacade;
namespace Detour.Communicators
{
    using Achievements;
    using GamePlay;
    using System;

    using Xna = Microsoft.Xna.Framework;

    public class VehicleDestroyed : Communicator
    {
        public override string ToString()
        {
            return "VehicleDestroyed:Communicator";
        }
        /// <summary>
        /// Sent to clients as 544.
        /// </summary>
        public static ushort Id { get { return 44; } }
        public override ushort GetClientToServerId()
        {
            return VehicleDestroyed.Id;
        }
        public override bool ValidateTellHost(Player p, params object[] args)
        {
            // Validation passes, so calling TellHost reaches TellHostImpl and throws after the id
            // has been written.
            return true;
        }
        public override void TellHostImpl(Player p, params object[] args)
        {
            throw new NotSupportedException();
        }
        public override void ProcessTellHostImpl()
        {
            throw new NotSupportedException();
        }
        public override void BroadcastImpl(Player p, params object[] args)
        {
            // Callers must pass args as a boxed int id, a string culprit tag and a bool; anything
            // else fails the casts.
            int id = (int)args[0];
            string causerGamertag = (string)args[1];
            bool causesExplosion = (bool)args[2];
            // p must be non-null because its gamer tag is written first.
            ThePacketWriter.Write(p.GamerTag);
            ThePacketWriter.Write(id);
            ThePacketWriter.Write(causerGamertag);
            ThePacketWriter.Write(causesExplosion);
        }
        public override void ReceiveImpl(IGamer n)
        {
            string remotePlayerGamerTag = ThePacketReader.ReadString();
            int vehicleId = ThePacketReader.ReadInt32();
            string culpritGamerTag = ThePacketReader.ReadString();
            bool causesExplosion = ThePacketReader.ReadBoolean();

            Player remotePlayer = Gm.FindPlayerByGamerTag(remotePlayerGamerTag);
            // Vehicles are matched by the Id that the spawning broadcasts shared across boxes; if
            // no vehicle has this id, the message has no effect.
            Vehicle v = Gm.FindVehicle(vehicleId);

            if (v != null)
            {
                // Setting NeedsRemoval directly skips SuggestRemoval's leader-box check, so
                // trucks, police and sweepers are removed on clients as well.
                v.NeedsRemoval = true;
                if (v is Truck)
                {
                    v.Owner.Stats.TrucksLost++;
                    if (Achievements.AchievementMgr.Enabled 
                        && AMgr.IsMultiplayer 
                        && AMgr.IsNoAIPlayers)
                    {
                        // The lifetime count changes only in multiplayer games with no AI while
                        // achievements are enabled, and it is then saved with the gamer prefs.
                        v.Owner.TotalTrucksLostForever++;
                    }
                    v.Owner.StoreGamerPrefs();
                    Player truckKiller = Gm.FindPlayerByGamerTag(culpritGamerTag);
                    if (truckKiller != null)
                    {
                        if (Achievements.AchievementMgr.Enabled 
                            && AMgr.IsMultiplayer 
                            && AMgr.IsNoAIPlayers)
                        {
                            
                            // Seconds since game start; a kill at 25 s qualifies, one at 31 s does
                            // not. Only a local human killer gets the unlock.
                            double gameTimeElapsed = Detour.Gt.TotalGameTime.TotalSeconds - Detour.GameStartTime.TotalGameTime.TotalSeconds;
                            if (gameTimeElapsed <= 30.0d
                                && truckKiller.IsLocal == true
                                && truckKiller.IsAI == false)
                            {
                                AMgr.AchievementAchieved("NEW_ACHIEVEMENT_1_13");

                                AMgr.UnlockTruck(Player.PlayerThemeType.Carnival);
                            }
                        }
                        // The kill statistic counts whether or not achievements are enabled.
                        truckKiller.Stats.TrucksDestroyed++;
                        
                    }
                }
                // The cloud is placed for the owner named in the message, at the vehicle's last
                // position, and only when the flag is set.
                if (causesExplosion && remotePlayer != null)
                {
                    Sc.PlaceCloud(remotePlayer, v.LocationWorld);
                }
            }
        }
    }
}
