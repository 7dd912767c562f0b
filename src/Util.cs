using System;
using System.Collections;
using UnityEngine;

public static class Util
{
    static readonly DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    /// <summary>
    /// Local time, so callers can compare local days.
    /// </summary>
    public static DateTime DateTimeFromUnixTime(int time)
    {
        return epoch.AddSeconds(time).ToLocalTime();
    }

    public static int UnixTimeNow()
    {
        return (int)(DateTime.UtcNow - epoch).TotalSeconds;
    }

    /// <summary>
    /// Calls onFade once a frame with t from 0 up to 1 over the given seconds, the last call with
    /// exactly 1.
    /// </summary>
    public static IEnumerator DoFade(float seconds, Action<float> onFade)
    {
        float start = Time.time;
        for (float t = 0; t < 1; t = (Time.time - start) / seconds)
        {
            onFade(t);
            yield return null;
        }
        onFade(1);
    }
}
