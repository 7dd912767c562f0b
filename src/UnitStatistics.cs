/// <summary>
/// Kills and deaths of one unit. A value type: UserData writes it back after each change.
/// </summary>
public struct UnitStatistics {
    public int kill;
    public int death;
}
