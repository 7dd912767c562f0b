// Builds the match scene: GameManager, bot and item spawners, pools, the following camera and the match UI.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public static class GameScene
{
    public const string Name = "Game";

    public static void Build()
    {
        // Seeded, so the same typed round plays the same match.
        Random.InitState(8);
        new GameObject("Main Camera", typeof(Camera), typeof(CameraControl)).transform.position = new Vector3(0, 50, 0);
        new GameObject("SpawnManager", typeof(SpawnManager));
        var gm = new GameObject("GameManager", typeof(NetworkIdentity), typeof(GameManager)).GetComponent<GameManager>();

        var ai = new GameObject("AISpawner", typeof(NetworkIdentity), typeof(AISpawner)).GetComponent<AISpawner>();
        ai.prefabAI = Resources.Load("Prefabs/Tank") as GameObject;
        ai.AISpawnIds = new List<AISpawner.AI_SPAWN_SET>();
        foreach (int tier in new[] { 1, 2, 3 })
            ai.AISpawnIds.Add(new AISpawner.AI_SPAWN_SET { tier = tier, count = 1, tanks = new List<TankManager>() });
        ai.NPCSpawnIds = new List<AISpawner.NPC_SPAWN_SET> { new AISpawner.NPC_SPAWN_SET { id = 1000, count = 3, tanks = new List<TankManager>() } };
        // The spawners hold items 5-8, which no kill drops, so they stay until picked up.
        for (int id = 5; id <= 8; id++)
            new GameObject("ItemSpawner" + id, typeof(NetworkIdentity), typeof(ItemSpawner)).GetComponent<ItemSpawner>().itemId = id;

        var ui = MenuScene.Node("UI", null, typeof(RectTransform)).transform;
        gm.leaderBoardRows = MenuScene.View<Transform>(ui, "LeaderBoard").GetComponentsInChildren<Text>();
        gm.killMessage = MenuScene.Label(ui, "KillMessage", "");
        gm.popupResult = MenuScene.View<PopupResult>(ui, "PopupResult");
        gm.popupContinue = MenuScene.View<PopupContinue>(ui, "PopupContinue");
        MenuScene.View<Transform>(ui, "UpgradePopup").gameObject.SetActive(false);
        MenuScene.Node("Fader", ui, typeof(RectTransform), typeof(Image)).SetActive(false);
    }
}
