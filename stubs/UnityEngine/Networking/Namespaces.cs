// Stand-in for the UNet namespaces that src imports without using a member: Match, Types, NetworkSystem.
namespace UnityEngine.Networking.Match { internal static class Unused { } }
namespace UnityEngine.Networking.Types { internal static class Unused { } }
namespace UnityEngine.Networking.NetworkSystem { internal static class Unused { } }
