/*
 * Makes an AI decide when to buy a shield for its trucks. NearbyBombHitsCount scans every player's
 * vehicles for nukes and dynamite that land on or next to one of the owner's trucks. Each
 * game-phase weight is zero when there is no such threat, and otherwise a fixed value set by the
 * owner's skill level. Evaluate then does one of two things: it records the shield cost as the
 * amount to save for, or it sends the purchase to the host through the communicator registered
 * under ShieldTruck.Id.
 */
using PalmEngine;
using Detour;
using Detour.GamePlay;
using Detour.Communicators;

namespace Detour.AIRules
{
    public class ShieldTruckRule : AIRule
    {
        public ShieldTruckRule(Player owner): base(owner)
        {
            // Both constructors read the cooldown from the shared table entry for the shield
            // purchase, so that table entry sets this rule's pacing.
            DefaultCoolDownTime = Player.CooldownTable[Player.MenuItemId.ShieldTruck];
        }

        /// <summary>
        /// Scans p's vehicles in order and returns on the first Truck whose board cell equals the
        /// given one exactly. The coordinates are only compared, never used as an index, so a
        /// negative cell just finds nothing.
        /// </summary>
        public bool HasTruckOnLocation(Player p, int boardx,int boardy)
        {
            for (int i = 0; i < p.Vehicles.Count; i++)
            {
                Vehicle v = p.Vehicles[i];
                if (v is Truck)
                {
                    if (v.BoardX == boardx && v.BoardY == boardy)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Counts threatened cells, not trucks. Each nuke checks the 3x3 block around its target
        /// and adds one for every cell that holds at least one of pp's trucks. Each dynamite adds
        /// one if its own cell holds one. Example: a nuke aimed at (5,5), with trucks at (4,6) and
        /// (5,5), gives 2, while two trucks stacked on (5,5) give 1.
        /// </summary>
        public int NearbyBombHitsCount(Player pp)
        {
            int count = 0;
            //iterate over all ai's vehicle to find bomb/missile that are dangerous
            for (int i = 0; i < DetourBase.Gm.Players.Count; i++)
            {
                Player p = DetourBase.Gm.Players[i];
                for (int j = 0; j < p.Vehicles.Count; j++)
                {
                    Vehicle v = p.Vehicles[j];
                    if (v is Missile && (v as Missile).IsNuke)
                    {
                        Missile m = (v as Missile);                        
                        for (int dx = -1; dx <= 1; dx++)
                        {
                            for (int dy = -1; dy <= 1; dy++)
                            {
                                if (HasTruckOnLocation(pp, m.Target.BoardX + dx, m.Target.BoardY + dy))
                                {
                                    count += 1;//truck at given location is a threat
                                }
                            }
                        }
                    }
                    else if (v is Dynamite)
                    {
                        Dynamite d = (v as Dynamite);
                        if (HasTruckOnLocation(pp, d.BoardX, d.BoardY))
                        {
                            count+=1;
                        }
                    }
                }   
            }
            return count;
        }

        public ShieldTruckRule(): base()
        {
            DefaultCoolDownTime = Player.CooldownTable[Player.MenuItemId.ShieldTruck];
        }

        /// <summary>
        /// Easy maps to 1, Medium to 10, and any other level to 100.
        /// </summary>
        public int WeightCalc()
        {
            if (Owner.AISkillLevel == Player.AIDifficultyFlags.Easy)
                return 1;
            else if(Owner.AISkillLevel == Player.AIDifficultyFlags.Medium)
                return 10;
            else
                return 100;
        }

        /// <summary>
        /// All three phases use the same rule: 0 when no threat is found, else the skill weight,
        /// however many threats there are.
        /// </summary>
        public override float WeightEarlyGame()
        {
            int bombCount = NearbyBombHitsCount(this.Owner);
            return bombCount == 0 ? 0 : WeightCalc();
        }

        public override float WeightMidGame()
        {
            int bombCount = NearbyBombHitsCount(this.Owner);
            return bombCount == 0 ? 0 : WeightCalc();
        }

        public override float WeightLateGame()
        {
            int bombCount = NearbyBombHitsCount(this.Owner);
            return bombCount == 0 ? 0 : WeightCalc();
        }

        public override float Evaluate(Player p)
        {
            if (IsExcludedAction(Player.MenuItemId.ShieldTruck))
                return AIRule.EVAL_FAILED;
            // When the AI is short of coins, the cost becomes its saving target and this rule the
            // one saving for it. The cooldown is returned in both branches.
            if (p.Coins < p.BuildCostCalc.ShieldTruckCost(p))
            {
                p.AICoinsTarget = p.BuildCostCalc.ShieldTruckCost(p);
                p.AICoinTargetRule = this;
                return DefaultCoolDownTime;
            }
            else
            {
                Communicators.Communicator.Communicators[(int)ShieldTruck.Id].TellHost(p);
                return DefaultCoolDownTime;
            }
        }
    }
}
