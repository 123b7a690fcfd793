// Stand-in for the parts of the Unity engine that the terrain module and its host use.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    public class GameObject(string name)
    {
        public string name = name;
    }

    public class Camera
    {
        public static Camera main;
    }

    public class Light { }

    public record struct Vector2(float x, float y);

    public record struct Vector3(float x, float y, float z);
}
