/*
 * Fills one achievement row: a missing count reads as 0, and the shown count is capped at the
 * steps, so 7 against 5 steps shows 5/5.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIAchievement : MonoBehaviour
{
    public Text title;
    public Text description;
    public Slider progress;
    public Text progressText;

    public void Setup(AchievementDescription desc)
    {
        int count;
        Global.userData.achievements.TryGetValue(desc.id, out count);
        title.text = desc.name;
        description.text = desc.desc;
        progress.value = AchievementManager.GetUnlockProgress(desc.id);
        progressText.text = Mathf.Min(count, desc.steps) + "/" + desc.steps;
    }
}
