// Builds the match scene.
public static class GameScene
{
    public const string Name = "Game";

    public static void Build()
    {
    }
}
