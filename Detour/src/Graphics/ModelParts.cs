namespace Detour.Graphics
{
    /// <summary>
    /// Part indices of the police car model (prop_policecar), as Police.Update poses them.
    /// </summary>
    public static class PoliceModel
    {
        public enum PoliceModelPart
        {
            Cab = 0,
            LightBar = 1,
        }
    }

    public static class TruckModel
    {
        public enum TruckModelPart
        {
            Siren = 2,
            Body = 3,
        }
    }
}
