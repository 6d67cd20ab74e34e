// Stand-in for the Unity engine's scene objects, components and services that the scripts use:
// only the members that the scripts, the tests and the start call. The frame loop is in Host.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }

        /// <summary>
        /// What `if (someObject)` tests: that the reference is set.
        /// </summary>
        public static implicit operator bool(Object exists) => !ReferenceEquals(exists, null);

        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            GameObject clone = new GameObject(original.name + "(Clone)");
            clone.SetActive(original.activeSelf);
            clone.transform.position = position;
            clone.transform.rotation = rotation;
            return clone;
        }

        /// <summary>
        /// Takes a game object out of the scene.
        /// </summary>
        public static void Destroy(Object destroyed)
        {
            if (destroyed is GameObject gameObject)
            {
                gameObject.transform.parent = null;
                Host.Remove(gameObject);
            }
        }

        public override string ToString() => name;
    }

    public sealed class GameObject : Object
    {
        private readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            activeSelf = true;
            Host.Add(this);
        }

        public Transform transform { get; }
        public bool activeSelf { get; private set; }
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            activeSelf = value;
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        public T[] GetComponents<T>()
        {
            return components.OfType<T>().ToArray();
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            component.gameObject = this;
            components.Add(component);
            return component;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public override string name
        {
            get => gameObject.name;
            set => gameObject.name = value;
        }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return Host.StartCoroutine(routine);
        }
    }

    /// <summary>
    /// Positions and rotations are kept in world space; a parent only groups its children.
    /// </summary>
    public class Transform : Component
    {
        private readonly List<Transform> children = new List<Transform>();
        private Transform parentTransform;

        public Vector3 position { get; set; }
        public Quaternion rotation { get; set; } = Quaternion.identity;
        public Vector3 forward => rotation * Vector3.forward;
        public int childCount => children.Count;

        public Transform parent
        {
            get => parentTransform;
            set
            {
                parentTransform?.children.Remove(this);
                parentTransform = value;
                parentTransform?.children.Add(this);
            }
        }

        public Transform GetChild(int index) => children[index];

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            Quaternion turn = Quaternion.AngleAxis(angle, axis);
            position = point + turn * (position - point);
            rotation = turn * rotation;
        }

        public void LookAt(Transform target)
        {
            rotation = Quaternion.LookRotation(target.position - position, Vector3.up);
        }
    }

    public class Light : Behaviour
    {
        public float intensity;
        public float colorTemperature;
    }

    public class Terrain : Behaviour
    {
        public TerrainData terrainData;
        public bool drawTreesAndFoliage = true;

        /// <summary>
        /// The first enabled terrain on an active object.
        /// </summary>
        public static Terrain activeTerrain => Host.Behaviours<Terrain>().FirstOrDefault();

        /// <summary>
        /// Unity redraws the terrain here; nothing is drawn in the stand-in.
        /// </summary>
        public void Flush()
        {
        }
    }

    public class TerrainData : Object
    {
        private TreeInstance[] trees = new TreeInstance[0];

        public Vector3 size;
        public TerrainLayer[] terrainLayers;

        /// <summary>
        /// As in Unity, reading gives a copy and writing stores one.
        /// </summary>
        public TreeInstance[] treeInstances
        {
            get => (TreeInstance[])trees.Clone();
            set => trees = (TreeInstance[])value.Clone();
        }

        public void SetTreeInstances(TreeInstance[] instances, bool snapToHeightmap)
        {
            treeInstances = instances;
        }
    }

    public class TerrainLayer : Object
    {
    }

    /// <summary>
    /// A tree on the terrain: position normalised to the terrain's size, rotation in radians.
    /// </summary>
    public struct TreeInstance
    {
        public Vector3 position;
        public float rotation;
        public int prototypeIndex;
    }

    public class AsyncOperation
    {
        public virtual bool isDone => true;
    }

    /// <summary>
    /// A started coroutine; another coroutine that yields it waits for its end.
    /// </summary>
    public sealed class Coroutine
    {
        internal bool done;
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
    }

    public enum KeyCode
    {
        None,
        Space,
        G,
        H,
        J
    }

    public static class Input
    {
        public static bool GetKeyDown(KeyCode key) => Host.IsKeyDown(key);
    }

    public static class PlayerPrefs
    {
        internal static readonly Dictionary<string, int> saved = new Dictionary<string, int>();

        public static int GetInt(string key) => saved.TryGetValue(key, out int value) ? value : 0;

        public static void SetInt(string key, int value)
        {
            saved[key] = value;
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            System.Console.WriteLine(message);
        }

        public static void LogError(object message)
        {
            System.Console.WriteLine("Error: " + message);
        }
    }

    public static class JsonUtility
    {
        /// <summary>
        /// Read by Newtonsoft.Json; as with Unity's serializer, a list whose key is absent comes back
        /// empty, not null.
        /// </summary>
        public static T FromJson<T>(string json)
        {
            T result = JsonConvert.DeserializeObject<T>(json);
            foreach (var field in typeof(T).GetFields())
            {
                if (field.GetValue(result) == null && field.FieldType.IsGenericType && field.FieldType.GetGenericTypeDefinition() == typeof(List<>))
                {
                    field.SetValue(result, Activator.CreateInstance(field.FieldType));
                }
            }
            return result;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }
}
