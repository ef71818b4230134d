// Stand-in for the Unity engine, which can't be had here: only the members that src/ calls,
// plus PlayerPrefs.SetString and DeleteKey for the example and the tests to play the engine's part.
using System;
using System.Collections.Concurrent;
using System.Text.Json;

namespace UnityEngine
{
    public interface ILogger
    {
        void Log(object message);
        void LogWarning(string tag, object message);
    }

    /// <summary>
    /// Writes to the console, where the engine writes to its log.
    /// </summary>
    public static class Debug
    {
        public static ILogger unityLogger { get; } = new ConsoleLogger();

        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogWarning(object message)
        {
            Console.WriteLine("Warning: " + message);
        }

        private class ConsoleLogger : ILogger
        {
            public void Log(object message)
            {
                Debug.Log(message);
            }

            public void LogWarning(string tag, object message)
            {
                Debug.LogWarning(tag + ": " + message);
            }
        }
    }

    public static class JsonUtility
    {
        private static readonly JsonSerializerOptions Options = new JsonSerializerOptions { IncludeFields = true };

        /// <summary>
        /// Maps public fields by name, as the engine does.
        /// </summary>
        public static T FromJson<T>(string json)
        {
            return JsonSerializer.Deserialize<T>(json, Options);
        }
    }

    /// <summary>
    /// Kept in memory for the life of the process, where the engine keeps them on disk.
    /// </summary>
    public static class PlayerPrefs
    {
        private static readonly ConcurrentDictionary<string, string> Values = new ConcurrentDictionary<string, string>();

        public static bool HasKey(string key)
        {
            return Values.ContainsKey(key);
        }

        /// <summary>
        /// Returns an empty string for a key that is not set.
        /// </summary>
        public static string GetString(string key)
        {
            return Values.TryGetValue(key, out var value) ? value : "";
        }

        public static void SetString(string key, string value)
        {
            Values[key] = value;
        }

        public static void DeleteKey(string key)
        {
            Values.TryRemove(key, out _);
        }
    }
}
