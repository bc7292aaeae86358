// Stand-in for the Unity engine: game objects and their components, and the few engine services
// that the plugin calls. It renders nothing; logs go to the console.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }

        /// <summary>
        /// Only null gives false here; in Unity a destroyed object does too.
        /// </summary>
        public static implicit operator bool(Object exists) => !ReferenceEquals(exists, null);
    }

    public class GameObject : Object
    {
        private readonly List<Component> components = new List<Component>();

        public GameObject() { transform = AddComponent<Transform>(); }

        public GameObject(string name) : this() { this.name = name; }

        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;

        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class MonoBehaviour : Component { }

    public class Transform : Component
    {
        public Vector3 position;
    }

    public struct Vector3
    {
        public float x, y, z;
    }

    public struct Quaternion
    {
        public static Quaternion identity => new Quaternion();
    }

    public struct Color
    {
        public float r, g, b;

        public Color(float r, float g, float b) { this.r = r; this.g = g; this.b = b; }
    }

    public static class Debug
    {
        public static void LogWarning(object message) => Console.WriteLine(message);
    }

    public static class Time
    {
        /// <summary>
        /// Fixed here; Unity's default is also 0.02 s, but a game can change it.
        /// </summary>
        public static float fixedDeltaTime => 0.02f;
    }

    public static class Resources
    {
        public static T Load<T>(string path) where T : Object, new() => new T { name = path };
    }
}

namespace UnityEngine.Networking
{
    public static class NetworkServer
    {
        public static bool active { get; set; }
    }
}
