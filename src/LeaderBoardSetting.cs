/*
 * Static handle to the last awakened instance and its leaderboard colour.
 */
using UnityEngine;

public class LeaderBoardSetting : MonoBehaviour
{
    public static LeaderBoardSetting s_Instance;

    public Color LeaderBoardMine;

    void Awake()
    {
        s_Instance = this;
    }


}
