/*
 * Checks dedicated-server startup and the menu's online connection paths. Hold binds UDP ports so
 * the server's port scan has to skip them, and each test disposes those bindings in finally so
 * later tests get the ports back. Menu loads the menu scene and runs two seconds before returning
 * the UI component the connection tests inspect.
 */
using System;
using System.Linq;
using System.Net.Sockets;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using Xunit;

public class ServerTests : Harness
{
    static UdpClient Hold(int port)
    {
        // Returns null when the port is already taken, so the held lists can contain nulls and are
        // disposed with ?.
        try { return new UdpClient(port); } catch (SocketException) { return null; }
    }

    static UIMainMenu Menu()
    {
        SceneManager.LoadScene(MenuScene.Name);
        Host.Run(2);
        return GameObject.Find("UI").GetComponent<UIMainMenu>();
    }

    [Fact]
    public void DedicatedServerTakesTheFirstFreePortUpToMaxPortWithoutUILogsPlayersAndRunsBots()
    {
        // Ports 7778 to 7876 are held, so 7877 is the first free one.
        var held = Enumerable.Range(7778, 99).Select(Hold).ToList();
        try {
            Application.quitRequested = false;
            // Seventy-one seconds of play must leave some tank damaged or scoring, showing the
            // bots fight.
            var log = Output(() => { Host.StartServer(); EngineLoop.Run(71, Host.Dt); });
            Assert.Equal(7877, NetworkServer.listenPort);
            Assert.False(Application.quitRequested);
            Assert.Contains("Server started port=7877 build " + Resources.Load("buildNumber"), log);
            Assert.Contains("current players count = 0, port = 7877", log);
            Assert.Equal(GameScene.Name, SceneManager.GetActiveScene().name);
            Assert.Null(GameObject.Find("MenuPanel"));
            Assert.False(App.instance);
            Assert.Contains(GameManager.m_Tanks, t => t.m_Health.m_CurrentHealth < t.m_Setup.desc.HP || t.m_Health.m_nScore > 0);
        } finally {
            held.ForEach(u => u?.Dispose());
        }
    }

    [Fact]
    public void PortScanQuitsPastMaxPort()
    {
        // Holding 100 ports reaches 7877, so the scan finds none free and requests quit; the loop
        // stops on quit or after 600 frames.
        var held = Enumerable.Range(7778, 100).Select(Hold).ToList();
        try {
            Application.quitRequested = false;
            var log = Output(() => {
                Host.StartServer();
                for (int i = 0; i < 600 && !Application.quitRequested; i++)
                    EngineLoop.Frame(Host.Dt);
            });
            Assert.True(Application.quitRequested);
            Assert.DoesNotContain("Server started", log);
        } finally {
            held.ForEach(u => u?.Dispose());
            // The quit flag is reset so later tests do not inherit it.
            Application.quitRequested = false;
        }
    }

    [Fact]
    public void OnlineTapConnectsToTheChosenZoneThenReportsBusyAndFetchesTheListAgain()
    {
        var menu = Menu();
        Host.Command("pick MenuPanel/ServerButton 2");
        Host.Command("tap MenuPanel/OnlineButton");
        Assert.Equal("127.0.0.1", NetworkManager.singleton.networkAddress);
        Assert.Equal(7778, NetworkManager.singleton.networkPort);
        Assert.True(menu.popupConnecting.activeSelf);
        // The button is disabled here so the test can see the busy reply enable it again.
        menu.onlineButton.interactable = false;
        var log = Output(() => Host.Run(1));
        Assert.False(NetworkClient.active);
        Assert.False(menu.popupConnecting.activeSelf);
        Assert.Contains("[message] Server busy", log);
        Assert.True(menu.onlineButton.interactable);
    }

    [Fact]
    public void AutoTakesTheBestPingZoneAndAZoneWithoutKeyIsMaintenance()
    {
        var menu = Menu();
        // Auto mode with bestZone -1 reports maintenance; with 3 it connects.
        UIMainMenu.bestZone = -1;
        var log = Output(() => Host.Command("tap MenuPanel/OnlineButton"));
        Assert.Contains("[message] Server Maintenance", log);
        Assert.False(NetworkClient.active);
        UIMainMenu.bestZone = 3;
        Host.Command("tap MenuPanel/OnlineButton");
        Assert.True(NetworkClient.active);
        Assert.True(menu.popupConnecting.activeSelf);
    }

    [Fact]
    public void OnlyClientError10ReachesTheMenuAsMaintenance()
    {
        var menu = Menu();
        menu.popupConnecting.SetActive(true);
        // Error 6 leaves the connecting popup and prints no message; only error 10 closes it.
        var log = Output(() => { T1NetworkManager.instance.OnClientError(null, 6); Host.Run(0.5f); });
        Assert.True(menu.popupConnecting.activeSelf);
        Assert.DoesNotContain("[message]", log);
        log = Output(() => { T1NetworkManager.instance.OnClientError(null, 10); Host.Run(0.5f); });
        Assert.False(menu.popupConnecting.activeSelf);
        Assert.Contains("[message] Server Maintenance", log);
    }

    [Fact]
    public void LogMemoryPrintsTheFiguresWithSizeSuffixes()
    {
        var log = Output(T1NetworkManager.LogMemory);
        // Allocated memory is printed in KB or larger, reserved in MB or larger, unused reserved
        // from bytes up.
        Assert.Matches(@"^TotalAllocatedMemory = [\d,.]+ (KB|MB|GB)\r\nTotalReservedMemory = [\d,.]+ (MB|GB)\r\nTotalUnusedReservedMemory = [\d,.]+ (bytes|KB|MB|GB)\s*$", log);
    }
}
