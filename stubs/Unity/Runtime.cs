// Stand-in for UnityEngine's runtime services: Time, Debug, Application, Screen, PlayerPrefs, Resources, JsonUtility and the engine exceptions.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class UnityException : Exception
    {
        public UnityException(string message) : base(message) { }
    }

    public class MissingReferenceException : Exception
    {
        public MissingReferenceException(string message) : base(message) { }
    }

    // Simulated time: every frame lasts Engine.FrameTime seconds.
    public static class Time
    {
        public static float time { get { return Engine.s_Time; } }
        public static float deltaTime { get { return Engine.FrameTime; } }
        public static float fixedDeltaTime { get { return Engine.FrameTime; } }
    }

    public static class Debug
    {
        public static void Log(object message) { Write("", message); }
        public static void LogWarning(object message) { Write("Warning: ", message); }
        public static void LogError(object message) { Write("Error: ", message); }
        public static void LogException(Exception exception) { Write("Exception: ", exception); }

        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f) { }

        static void Write(string prefix, object message)
        {
            Action<string> log = Engine.Log;
            if (log != null) log(prefix + (message == null ? "Null" : message.ToString()));
        }
    }

    public static class Gizmos
    {
        public static void DrawCube(Vector3 center, Vector3 size) { }
    }

    public static class Application
    {
        // The start program's folder (Engine.DataPath); created on first use like the player's data folder exists.
        public static string dataPath
        {
            get
            {
                Directory.CreateDirectory(Engine.DataPath);
                return Engine.DataPath;
            }
        }
    }

    public static class Screen
    {
        public static int width { get { return 1920; } }
        public static int height { get { return 1080; } }
    }

    // Kept in memory for the life of the client.
    public static class PlayerPrefs
    {
        static readonly Dictionary<string, object> s_Values = new Dictionary<string, object>();

        public static bool HasKey(string key) { return s_Values.ContainsKey(key); }
        public static void SetInt(string key, int value) { s_Values[key] = value; }
        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue) { return s_Values.TryGetValue(key, out object v) && v is int i ? i : defaultValue; }
    }

    public static class Resources
    {
        // Every live object of the type, inactive ones and assets included, as an array of that type.
        public static Object[] FindObjectsOfTypeAll(Type type) { return Engine.AllObjectsOfType(type); }
    }

    public static class JsonUtility
    {
        public static string ToJson(object obj) { return Serializer.ToJson(obj); }
    }
}
