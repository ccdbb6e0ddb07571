// Stand-in for the Unity engine: one scene of game objects, the members the plugin calls, and a frame
// step that Unity does not have (Time.Step), with which the host drives time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum FindObjectsSortMode { None }

    public class Object
    {
        public string name;

        /// <summary>
        /// This searches only components of scene objects, so asking for GameObject finds nothing
        /// here, whereas Unity's FindObjectsByType also returns game objects.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) =>
            GameObject.scene.SelectMany(g => g.components).OfType<T>().ToArray();

        /// <summary>
        /// This removes the object at once, where Unity delays destruction until after the current
        /// frame's Update loop.
        /// </summary>
        public static void Destroy(Object target)
        {
            if (target is Component c) c.gameObject.components.Remove(c);
            else GameObject.scene.Remove((GameObject)target);
        }
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> scene = new();
        internal readonly List<Component> components = new();
        public readonly Transform transform;

        public GameObject(string name)
        {
            this.name = name;
            scene.Add(this);
            transform = AddComponent<Transform>();
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var c = new T { gameObject = this };
            components.Add(c);
            c.GetType().GetMethod("Awake", MonoBehaviour.AnyInstance)?.Invoke(c, null);
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Transform : Component
    {
        public Vector3 position;
        public Vector3 forward = new(0f, 0f, 1f);
    }

    public class MonoBehaviour : Component
    {
        internal const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        private readonly List<(IEnumerator routine, float due)> waiting = new();
        private bool started;

        public void StartCoroutine(IEnumerator routine)
        {
            if (routine.MoveNext())
                waiting.Add((routine, Time.now + ((routine.Current as WaitForSeconds)?.seconds ?? 0f)));
        }

        // A destroyed object, or one whose scene was unloaded, gets no more frames.
        internal bool Alive => GameObject.scene.Contains(gameObject) && gameObject.components.Contains(this);

        internal void Frame()
        {
            if (!started)
            {
                started = true;
                Call("Start");
            }
            Call("Update");
            foreach (var w in waiting.ToArray())
                if (w.due <= Time.now && Alive && waiting.Remove(w))
                    StartCoroutine(w.routine);
        }

        private void Call(string method) => GetType().GetMethod(method, AnyInstance)?.Invoke(this, null);
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public static class Time
    {
        public static float deltaTime;
        internal static float now;

        public static void Step(float seconds)
        {
            deltaTime = seconds;
            now += seconds;
            foreach (var b in Object.FindObjectsByType<MonoBehaviour>(FindObjectsSortMode.None))
                if (b.Alive) b.Frame();
        }
    }

    public struct Vector3
    {
        public float x, y, z;
        public static readonly Vector3 down = new(0f, -1f, 0f);

        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);
        public static float Distance(Vector3 a, Vector3 b) => MathF.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y) + (a.z - b.z) * (a.z - b.z));
        public override string ToString() => $"({x:F1}, {y:F1}, {z:F1})";
    }

    public struct Quaternion
    {
        internal Vector3 forward;
        public static Quaternion LookRotation(Vector3 forward) => new() { forward = forward * (1f / Vector3.Distance(forward, default)) };
    }

    public static class Mathf
    {
        public const float Deg2Rad = MathF.PI / 180f;
        public static float Cos(float f) => MathF.Cos(f);
        public static float Sin(float f) => MathF.Sin(f);
    }

    public static class Random
    {
        /// <summary>
        /// NextDouble stays below 1, so max is never returned, while Unity's float Range includes
        /// max.
        /// </summary>
        public static float Range(float min, float max) => min + (float)System.Random.Shared.NextDouble() * (max - min);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
    }

    public struct RaycastHit { public Vector3 point; }

    public static class Physics
    {
        // The height of the level's flat ground; null when the level has none.
        public static float? groundHeight = 0f;

        /// <summary>
        /// This hits only a flat plane at groundHeight, not the scene's colliders. With no ground
        /// the distance is NaN, both comparisons fail, and it reports no hit.
        /// </summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance)
        {
            float distance = ((groundHeight ?? float.NaN) - origin.y) / direction.y;
            hitInfo = new RaycastHit { point = origin + direction * distance };
            return distance >= 0f && distance <= maxDistance;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene { public string name; }

    public static class SceneManager
    {
        private static Scene active = new() { name = "" };
        public static Scene GetActiveScene() => active;

        public static void LoadScene(string sceneName)
        {
            // This empties the scene at once, where Unity loads the new scene in the next frame
            // and keeps objects marked DontDestroyOnLoad.
            GameObject.scene.Clear();
            active.name = sceneName;
        }
    }
}

namespace UnityEngine.AI
{
    public class NavMeshAgent : Component { public float speed; }
}
