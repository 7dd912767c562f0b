/// <summary>
/// Balances. freebox_time is the unix time in seconds when the free box was last taken.
/// </summary>
public class RESPONSE_RESOURCE
{
    public int gold_balance;
    public int gem_balance;
    public int freebox_time;
}
