/// <summary>
/// Prices and switches sent by the gateway at login. FREEBOX_INTERVAL is in seconds.
/// </summary>
public class RESPONSE_CONST
{
    public int GACHA_GOLD;
    public int GACHA_GEM;
    public int PROMOTE_GOLD;
    public int UPGRADE_GOLD;
    public int FREEBOX_INTERVAL;
    public bool DISABLE_SHOP;
}
