// The host's part of the engine: registers the scene builders, runs the frame loop on simulated
// time and turns typed lines into taps, drags and touches (see README.md).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Host
{
    public const float Dt = 1 / 30f;
    static readonly HashSet<UIPopup> shownMessages = new HashSet<UIPopup>();

    public static void Main(string[] args)
    {
        Setup();
        if (args.Contains("-server")) {
            StartServer();
            // Until stopped: one frame per Dt of real time, so the server's timers keep the machine's pace.
            while (!Application.quitRequested) {
                EngineLoop.Frame(Dt);
                Thread.Sleep((int)(Dt * 1000));
            }
            return;
        }
        SceneManager.LoadScene(MenuScene.Name);
        Run(2);
        string line;
        while (!Application.quitRequested && (line = Console.ReadLine()) != null) {
            if (line.Trim() == "quit")
                break;
            Console.WriteLine(Command(line));
        }
        EngineLoop.Quit();
    }

    public static void Setup()
    {
        SceneManager.Register(MenuScene.Name, MenuScene.Build);
        SceneManager.Register(GameScene.Name, GameScene.Build);
    }

    /// <summary>The dedicated server: no UI, only the network manager and the data; its Start reads ./config.json before the port scan.</summary>
    public static void StartServer()
    {
        MenuScene.Network();
        Global.Initialize();
        EngineLoop.Frame(Dt);
        T1NetworkManager.instance.StartServerSafely();
    }

    /// <summary>Runs frames for the given simulated seconds, printing each new message box.</summary>
    public static void Run(float seconds)
    {
        for (float t = 0; t < seconds; t += Dt) {
            EngineLoop.Frame(Dt);
            foreach (var popup in UIPopup.popupList.OfType<MessageBox>().Where(p => !shownMessages.Contains(p)).ToList()) {
                shownMessages.Add(popup);
                Console.WriteLine("[message] " + string.Join(" | ", Texts(popup.transform)));
            }
        }
    }

    /// <summary>A path under the active UI; among same-named siblings the newest active one (the top message box).</summary>
    public static Transform Find(string path)
    {
        var ui = GameObject.Find("UI");
        Transform t = ui ? ui.transform : null;
        foreach (var name in path.Split('/'))
            if (t != null)
                t = t.Cast<Transform>().LastOrDefault(c => c.name == name && c.gameObject.activeSelf) ?? t.Find(name);
        return t;
    }

    static IEnumerable<string> Texts(Transform root)
    {
        return root.GetComponentsInChildren<Text>().Where(t => t.gameObject.activeInHierarchy && !string.IsNullOrEmpty(t.text)).Select(t => t.text);
    }

    static Vector3 Ground(string xz)
    {
        var p = xz.Split(',');
        var world = new Vector3(float.Parse(p[0], CultureInfo.InvariantCulture), 0, float.Parse(p[1], CultureInfo.InvariantCulture));
        return Camera.main.WorldToScreenPoint(world);
    }

    static string Tank(GameObject go)
    {
        var s = go ? go.GetComponent<TankSetup>() : null;
        return s ? (s.m_PlayerName + " " + s.desc.name).Trim() : "-";
    }

    /// <summary>Carries out one typed line and runs the frames after it; returns what to print.</summary>
    public static string Command(string line)
    {
        var words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
            return "";
        // A path runs to the end of the line (names may hold spaces); pick's last word is its value.
        string path = string.Join(" ", words.Skip(1).Take(words.Length - (words[0] == "pick" ? 2 : 1)));
        string result = "ok";
        switch (words[0]) {
            case "tap":
            case "pick": {
                var target = path.Length > 0 ? Find(path) : null;
                if (target == null || !target.gameObject.activeInHierarchy)
                    return "no active " + path;
                var selectable = target.GetComponent<Selectable>();
                if (selectable != null && !selectable.IsInteractable())
                    return path + " is not interactable";
                if (words[0] == "pick" && target.GetComponent<Dropdown>() != null)
                    target.GetComponent<Dropdown>().value = int.Parse(words[words.Length - 1]);
                else if (target.GetComponent<Toggle>() != null)
                    target.GetComponent<Toggle>().isOn = !target.GetComponent<Toggle>().isOn;
                else if (target.GetComponent<Button>() != null)
                    target.GetComponent<Button>().onClick.Invoke();
                else
                    return path + " takes no tap";
                break;
            }
            case "drag":
            case "touch": {
                var points = words.Skip(1).Select(Ground).ToList();
                if (Camera.main == null || points.Count == 0)
                    return "nothing to touch";
                Input.mousePosition = points[0];
                Input.SetMouseButton(0, true);
                foreach (var p in points) {
                    Input.mousePosition = p;
                    Run(Dt);
                }
                Input.SetMouseButton(0, false);
                break;
            }
            case "tanks": // the tanks (* the player's), the items and the camera
                return string.Join("\n", GameManager.m_Tanks.Where(m => m.m_Instance).Select(m => string.Format("{0}{1} at {2} hp {3:0} exp {4} score {5} target {6}",
                    m.m_Setup.isLocalPlayer ? "* " : "", Tank(m.m_Instance), m.m_Instance.transform.position, m.m_Health.m_CurrentHealth,
                    m.m_Instance.GetComponent<TankExp>().Exp, m.m_Health.m_nScore, Tank(m.m_AI.GetTarget())))
                    .Concat(UnityEngine.Object.FindObjectsOfType<Item>().Select(i => "item at " + i.transform.position)).Append("camera at " + Camera.main?.transform.position));
            case "back":
                Input.SetKey(KeyCode.Escape, true);
                Run(Dt);
                Input.SetKey(KeyCode.Escape, false);
                break;
            case "focus":
                EngineLoop.SetFocus(words.Length < 2 || words[1] != "off");
                break;
            case "wait":
                Run(float.Parse(words[1], CultureInfo.InvariantCulture));
                return "ok";
            case "show": {
                var root = path.Length > 0 ? Find(path) : GameObject.Find("UI")?.transform;
                return root == null ? "no active " + (path.Length > 0 ? path : "UI") : string.Join("\n", Texts(root));
            }
            default:
                return "unknown command " + words[0];
        }
        Run(1);
        return result;
    }
}
