namespace Detour
{
    /// <summary>
    /// The teams of a team game, in the order of the team positions (TeamOne is red, TeamTwo blue,
    /// TeamThree green); indexes the team description table.
    /// </summary>
    public enum PlayerTeamType
    {
        Red,
        Blue,
        Green,
        None
    }
}
