/*
 * Plain data for one leaderboard row; stars may be null.
 */
using UnityEngine;

public class RANKING_ITEM
{
    public string nickname;
    public int score;
    public string unitname;
    public int? stars;
    public string country;
    public string region;
}
