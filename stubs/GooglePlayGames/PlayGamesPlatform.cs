// Stand-in for GooglePlayGames.PlayGamesPlatform: the local platform of UnityEngine.Social, with a server auth code.
using System;
using GooglePlayGames.BasicApi;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
    public class PlayGamesPlatform : Local
    {
        public static PlayGamesPlatform Instance { get; private set; } = new PlayGamesPlatform();
        public static void InitializeInstance(PlayGamesClientConfiguration configuration) { Instance = new PlayGamesPlatform(); }
        public static PlayGamesPlatform Activate() { UnityEngine.Social.Active = Instance; return Instance; }
        public string GetUserId() => localUser.id;
        /// <summary>
        /// Always answers Success at once; the plugin asks Google's servers and can fail.
        /// </summary>
        public void GetServerAuthCode(Action<CommonStatusCodes, string> callback) { callback(CommonStatusCodes.Success, "auth-" + localUser.id); }
    }
}
