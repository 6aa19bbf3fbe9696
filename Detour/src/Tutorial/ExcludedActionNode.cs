using System.Collections.Generic;
using Detour;

namespace Detour.Tutorial
{
    /// <summary>
    /// Excludes commands included in the list
    /// </summary>
    public class ExcludedActionNode : Node
    {
        List<Player.MenuItemId> ExclList = new List<Player.MenuItemId>();

        /// <summary>
        /// Constructor, starts with an empty exclusion list
        /// </summary>
        public ExcludedActionNode()
            : base()
        {
        }

        /// <summary>
        /// Adds a command to the excluded list
        /// </summary>
        /// <param name="id">command you wish to exclude</param>
        /// <returns>Returns the list, so you can do the "AddExclusion(a).AddExclusion(b).AddExclusion(c)" trick</returns>
        public ExcludedActionNode AddExclusion(Player.MenuItemId id)
        {
            // Duplicates are ignored, so the list never holds an id twice.
            if (!ExclList.Contains(id))
            {
                ExclList.Add(id);
            }
            return this;
        }

        /// <summary>
        /// Removes an item from the list
        /// </summary>
        /// <param name="id">command you dont wish to exclude</param>
        /// <returns>this list</returns>
        public ExcludedActionNode RemoveExclusion(Player.MenuItemId id)
        {
            // Removing an id that is not listed does nothing.
            if (ExclList.Contains(id))
            {
                ExclList.Remove(id);
            }
            return this;
        }

        /// <summary>
        /// Excludes the standard set of build, weapon and editor commands
        /// </summary>
        /// <returns>this list</returns>
        public ExcludedActionNode ExcludeAll()
        {
            // Each call goes through AddExclusion, so ids already in the list are not added again.
            AddExclusion(Player.MenuItemId.BuildRoad);
            AddExclusion(Player.MenuItemId.BuildBridge);
            AddExclusion(Player.MenuItemId.BuildTunnel);
            AddExclusion(Player.MenuItemId.Bulldoze);
            AddExclusion(Player.MenuItemId.LaunchTruck);
            AddExclusion(Player.MenuItemId.FasterSpeed);
            AddExclusion(Player.MenuItemId.FasterSpeed2);
            AddExclusion(Player.MenuItemId.FasterSpeed3);
            AddExclusion(Player.MenuItemId.StreetSweeper);
            AddExclusion(Player.MenuItemId.Scan);
            AddExclusion(Player.MenuItemId.ShieldTruck);
            AddExclusion(Player.MenuItemId.Bribe);
            AddExclusion(Player.MenuItemId.DonateToCharity);
            AddExclusion(Player.MenuItemId.SmallBomb);
            AddExclusion(Player.MenuItemId.LargeBomb);
            AddExclusion(Player.MenuItemId.EmpBomb);
            AddExclusion(Player.MenuItemId.Nails);
            AddExclusion(Player.MenuItemId.EditorFactory);
            AddExclusion(Player.MenuItemId.EditorGarage);
            AddExclusion(Player.MenuItemId.EditorMine);
            AddExclusion(Player.MenuItemId.EditorGrass);
            AddExclusion(Player.MenuItemId.EditorMountain);
            AddExclusion(Player.MenuItemId.EditorJaggedMountains);
            AddExclusion(Player.MenuItemId.EditorRough);
            AddExclusion(Player.MenuItemId.EditorCity);
            AddExclusion(Player.MenuItemId.EditorWetlands);
            AddExclusion(Player.MenuItemId.EditorTrees);
            AddExclusion(Player.MenuItemId.EditorRubble);
            AddExclusion(Player.MenuItemId.BuildAirTurret);
            AddExclusion(Player.MenuItemId.EditorBuildDamagedBridge);
            AddExclusion(Player.MenuItemId.BuildGroundTurret);
            AddExclusion(Player.MenuItemId.BuildScannerTower);
            AddExclusion(Player.MenuItemId.BuildDonutShop);
            return this;
        }

        /// <summary>
        /// Always true, so the node never waits on a condition.
        /// </summary>
        public override bool Predicate()
        {
            return true;
        }

        public override void OnEnter()
        {
            // Replaces rather than merges: whatever the player had excluded before is dropped, and
            // an empty list leaves every command available.
            p.ExcludedActions.Clear();
            // Entries are copied one by one, so later changes to this node's list do not reach the
            // player until the node is entered again.
            foreach (Player.MenuItemId id in ExclList)
            {
                p.ExcludedActions.Add(id);
            }
        }

        public override void OnExit()
        {
        }

        public override void Reset()
        {
            base.Reset();
        }
    }
}
