using UnityEngine;
using Newtonsoft.Json;

public static class Global
{
    public static UserData userData;
    public static DescriptionManager desc;
    /// <summary>
    /// Set only during a match; App drives it every frame.
    /// </summary>
    public static TouchControl touch;

    /// <summary>
    /// Loads the tables and the user data that UserData.Save keeps under "data". A first start
    /// gets initial data, saved at once.
    /// </summary>
    public static void Initialize()
    {
        desc = new DescriptionManager();
        string data = PlayerPrefs.GetString("data");
        userData = string.IsNullOrEmpty(data) ? null : JsonConvert.DeserializeObject<UserData>(data);
        if (userData == null)
        {
            userData = new UserData();
            userData.SetupInitialData();
            userData.Save();
        }
    }
}
