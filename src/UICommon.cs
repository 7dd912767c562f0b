using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Helpers shared by the lobby and match UI, which lives under the active object named "UI".
/// </summary>
public static class UICommon
{
    const int MAX_STARS = 3;

    public static GameObject prefabSelectUnitCard
    {
        get { return Resources.Load("Prefabs/UI/SelectUnitCard") as GameObject; }
    }

    public static void BroadcastMessage(string msg)
    {
        GameObject ui = GameObject.Find("UI");
        if (ui)
            ui.BroadcastMessage(msg, SendMessageOptions.DontRequireReceiver);
    }

    /// <summary>
    /// OK closes the box and then calls onOk (UIPopup.OnClose runs closeCallback); Cancel and the
    /// back key only close it. Without a UI the text is only logged.
    /// </summary>
    public static void ShowMessage(string text, Action onOk = null, bool withCancel = false)
    {
        GameObject ui = GameObject.Find("UI");
        if (!ui)
        {
            Debug.Log(text);
            return;
        }
        GameObject prefab = Resources.Load("Prefabs/UI/MessageBox") as GameObject;
        GameObject go = UnityEngine.Object.Instantiate(prefab, ui.transform, false);
        go.name = "MessageBox";
        go.transform.Find("Text").GetComponent<Text>().text = text;
        go.transform.Find("Cancel").gameObject.SetActive(withCancel);
        MessageBox box = go.GetComponent<MessageBox>();
        box.closeCallback = onOk;
        box.Show(true);
    }

    /// <summary>
    /// The back key goes to the newest popup that is not already closing.
    /// </summary>
    public static void Update()
    {
        if (!Input.GetKeyDown(KeyCode.Escape))
            return;
        UIPopup top = UIPopup.popupList.LastOrDefault(p => !p.isClosing);
        if (top)
            top.OnBackButton();
    }

    /// <summary>
    /// Replaces the children of root with count filled stars, padded with empty ones up to three
    /// when showEmpty is set.
    /// </summary>
    public static void AddStars(GameObject root, int count, bool showEmpty)
    {
        if (!root)
            return;
        foreach (Transform child in root.transform)
            UnityEngine.Object.Destroy(child.gameObject);

        int total = showEmpty ? Mathf.Max(count, MAX_STARS) : count;
        for (int i = 0; i < total; i++)
        {
            GameObject star = new GameObject(i < count ? "Star" : "EmptyStar");
            star.transform.SetParent(root.transform, false);
            star.transform.localPosition = new Vector3(i * 30, 0, 0);
            star.AddComponent<Text>().text = i < count ? "*" : "-";
        }
    }

    public static void SetupBuyButtonLabel(Button button, Text label, int price, int balance)
    {
        label.text = price.ToString();
        button.interactable = price <= balance;
    }

    /// <summary>
    /// Works through the button's CanvasGroup, so it combines with the button's own interactable.
    /// </summary>
    public static void SetButtonInteractableWithCanvasGroup(Button button, bool on)
    {
        CanvasGroup group = button.GetComponent<CanvasGroup>();
        if (!group)
            group = button.gameObject.AddComponent<CanvasGroup>();
        group.interactable = on;
        group.alpha = on ? 1f : 0.5f;
    }
}
