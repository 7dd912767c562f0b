/// <summary>
/// Gold of one match: GAINGOLD earned, BONUS the roulette percent, FINALGOLD with the bonus.
/// </summary>
public class RESPONSE_RESULT
{
    public int GAINGOLD;
    public int FINALGOLD;
    public int BONUS;
}
