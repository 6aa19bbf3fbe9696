using Detour.GamePlay;

namespace Detour.Achievements
{
    public class MysteryMachineAchievement : Achievement
    {
        // NEW_ACHIEVEMENT_1_15 = Mystery Machine
        public MysteryMachineAchievement()
            : base()
        {
            // Only sets the Id; with no hooks overridden, nothing in this class itself registers
            // or awards it.
            Id = "NEW_ACHIEVEMENT_1_15";
        }
    } // end class MysteryMachineAchievement : Achievement
} // end namespace Detour.Achievements
