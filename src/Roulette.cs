using UnityEngine;

/// <summary>
/// Spins a few whole turns and eases out to stop at the given angle (degrees about z).
/// </summary>
public class Roulette : MonoBehaviour
{
    public float spinTime = 3f;
    const int TURNS = 3;

    public void DoSpin(float angle)
    {
        Debug.Log("[roulette] spins to " + angle);
        StartCoroutine(Util.DoFade(spinTime, t =>
        {
            float eased = 1 - (1 - t) * (1 - t);
            transform.localRotation = Quaternion.Euler(0, 0, Mathf.Lerp(0, angle - 360 * TURNS, eased));
        }));
    }
}
