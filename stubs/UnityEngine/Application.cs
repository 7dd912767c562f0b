// Stand-in for UnityEngine.Application and Screen: settable device facts; OpenURL and Quit are printed.
using System;
using System.IO;

namespace UnityEngine
{
    public enum SystemLanguage { English, Korean, Russian }

    public static class Application
    {
        static string dataPath;

        public static SystemLanguage systemLanguage = SystemLanguage.English;
        public static string version = "1.0";
        public static int targetFrameRate = -1;
        public static bool quitRequested;

        public static string persistentDataPath
        {
            get { return dataPath ?? Path.Combine(AppContext.BaseDirectory, "persistent"); }
            set { dataPath = value; }
        }

        public static void OpenURL(string url) { Console.WriteLine("[OpenURL] " + url); }

        /// <summary>
        /// Only prints and sets quitRequested; a built Unity player closes instead.
        /// </summary>
        public static void Quit()
        {
            Console.WriteLine("[Application.Quit]");
            quitRequested = true;
        }
    }

    public static class Screen
    {
        public static float dpi = 160;
        public static int width = 1920, height = 1080;
        public static int sleepTimeout;
    }
}
