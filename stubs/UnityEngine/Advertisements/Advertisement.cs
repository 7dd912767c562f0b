// Stand-in for UnityEngine.Advertisements: every placement is ready after Initialize and a shown ad finishes at once.
using System;

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed, Skipped, Finished }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback { get; set; }
    }

    public static class Advertisement
    {
        static bool initialized;

        public static void Initialize(string gameId) { initialized = true; Debug.Log("[ad] video ads initialized"); }
        public static bool IsReady(string placementId) => initialized;

        public static void Show(string placementId, ShowOptions showOptions)
        {
            Debug.Log("[ad] video " + placementId + " shown and finished");
            showOptions?.resultCallback?.Invoke(ShowResult.Finished);
        }
    }
}
