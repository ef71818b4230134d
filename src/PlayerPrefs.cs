namespace Fidelity.UserSettings
{
    /// <summary>
    /// The player's saved settings, read from Unity's PlayerPrefs.
    /// </summary>
    public static class PlayerPrefs
    {
        public static bool HasKey(string key)
        {
            return UnityEngine.PlayerPrefs.HasKey(key);
        }

        public static string GetString(string key)
        {
            return UnityEngine.PlayerPrefs.GetString(key);
        }
    }
}
