public static class GameSetting
{
    /// <summary>
    /// Server keys of other versions are ignored, so this follows the network protocol.
    /// </summary>
    public const int PROTOCOL_VERSION = T1NetworkManager.T1_PROTOCOL_VER;
}
