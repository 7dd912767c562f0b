// Builds the lobby scene.
public static class MenuScene
{
    public const string Name = "Menu";

    public static void Build()
    {
    }
}
