/// <summary>
/// One inventory entry: seq is unique per copy, mounted_in the unit it is mounted in, or null.
/// </summary>
public class RESPONSE_EQUIPMENT
{
    public int eid;
    public int seq;
    public int? mounted_in;
}
