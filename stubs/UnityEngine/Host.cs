// Stand-in for the Unity player: the scene's objects and the frame loop that calls Start, Update,
// coroutines and OnApplicationQuit. Not a Unity API: the start and the tests drive it as the
// player and a scene would. It is static, as Unity is, so one scene runs at a time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class Host
    {
        private static readonly List<GameObject> objects = new List<GameObject>();
        private static readonly List<Routine> routines = new List<Routine>();
        private static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();

        /// <summary>
        /// The loop's own clock in seconds; it moves only by the frames run.
        /// </summary>
        private static double time;

        public static IReadOnlyList<GameObject> Objects => objects;

        /// <summary>
        /// Empties the scene, the clock, the keys and the saved PlayerPrefs.
        /// </summary>
        public static void Reset()
        {
            objects.Clear();
            routines.Clear();
            keys.Clear();
            PlayerPrefs.saved.Clear();
            time = 0;
        }

        internal static void Add(GameObject gameObject)
        {
            objects.Add(gameObject);
        }

        internal static void Remove(GameObject gameObject)
        {
            objects.Remove(gameObject);
        }

        /// <summary>
        /// A prefab: a game object kept out of the scene, to be instantiated.
        /// </summary>
        public static GameObject Prefab(string name)
        {
            GameObject prefab = new GameObject(name);
            objects.Remove(prefab);
            return prefab;
        }

        public static GameObject Find(string name) => objects.Find(o => o.name == name);

        /// <summary>
        /// Sets a field as a scene does: public ones and private ones marked [SerializeField].
        /// </summary>
        public static void SetField(object component, string field, object value)
        {
            for (Type type = component.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo info = type.GetField(field, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (info != null)
                {
                    info.SetValue(component, value);
                    return;
                }
            }
            throw new MissingFieldException(component.GetType().Name, field);
        }

        internal static IEnumerable<T> Behaviours<T>() where T : Behaviour
        {
            return objects.Where(o => o.activeInHierarchy).SelectMany(o => o.GetComponents<T>()).Where(b => b.enabled).ToList();
        }

        /// <summary>
        /// The key counts as pressed during the next frame.
        /// </summary>
        public static void PressKey(KeyCode key)
        {
            keys.Add(key);
        }

        internal static bool IsKeyDown(KeyCode key) => keys.Contains(key);

        /// <summary>
        /// One frame: Start for the behaviours that have not started, Update for the rest, then the
        /// coroutines whose wait is over.
        /// </summary>
        public static void Frame(float deltaTime)
        {
            time += deltaTime;
            Time.deltaTime = deltaTime;
            foreach (MonoBehaviour behaviour in Behaviours<MonoBehaviour>().Where(b => !b.started))
            {
                behaviour.started = true;
                Send(behaviour, "Start");
            }
            foreach (MonoBehaviour behaviour in Behaviours<MonoBehaviour>().Where(b => b.started))
            {
                Send(behaviour, "Update");
            }
            foreach (Routine routine in routines.ToArray())
            {
                if (routine.Ready && !Advance(routine))
                {
                    routines.Remove(routine);
                }
            }
            keys.Clear();
        }

        /// <summary>
        /// Lets the given time pass in frames of at most step seconds.
        /// </summary>
        public static void Run(float seconds, float step = 0.1f)
        {
            for (double end = time + seconds - 1e-6; time < end;)
            {
                Frame((float)Math.Min(step, end + 1e-6 - time));
                Settle();
            }
        }

        /// <summary>
        /// Runs frames without moving the clock until no coroutine waits for a web request or for
        /// another coroutine, so a scene's requests are answered before its clock goes on (30 s of
        /// real time at most).
        /// </summary>
        public static void Settle()
        {
            DateTime limit = DateTime.UtcNow.AddSeconds(30);
            while (routines.Any(r => r.wait is AsyncOperation || r.wait is Coroutine) && DateTime.UtcNow < limit)
            {
                Thread.Sleep(1);
                Frame(0f);
            }
        }

        public static void Quit()
        {
            foreach (MonoBehaviour behaviour in Behaviours<MonoBehaviour>())
            {
                Send(behaviour, "OnApplicationQuit");
            }
        }

        /// <summary>
        /// Calls the most derived declaration of a message, private or not, as Unity finds it. An
        /// exception is logged and the loop goes on.
        /// </summary>
        private static void Send(MonoBehaviour behaviour, string message)
        {
            for (Type type = behaviour.GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
            {
                MethodInfo method = type.GetMethod(message, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly, Type.EmptyTypes);
                if (method != null)
                {
                    try
                    {
                        method.Invoke(behaviour, null);
                    }
                    catch (TargetInvocationException e)
                    {
                        Debug.LogError(e.InnerException);
                    }
                    return;
                }
            }
        }

        internal static Coroutine StartCoroutine(IEnumerator body)
        {
            Routine routine = new Routine { body = body, coroutine = new Coroutine() };
            if (Advance(routine))
            {
                routines.Add(routine);
            }
            return routine.coroutine;
        }

        /// <summary>
        /// Runs a coroutine to its next yield; false, and its Coroutine done, when it has ended or
        /// thrown.
        /// </summary>
        private static bool Advance(Routine routine)
        {
            try
            {
                routine.coroutine.done = !routine.body.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                routine.coroutine.done = true;
            }
            if (routine.coroutine.done)
            {
                return false;
            }
            routine.wait = routine.body.Current;
            routine.until = time + (routine.wait is WaitForSeconds wait ? wait.seconds : 0);
            return true;
        }

        private sealed class Routine
        {
            public IEnumerator body;
            public Coroutine coroutine;
            public object wait;
            public double until;

            public bool Ready => wait is AsyncOperation operation ? operation.isDone : wait is Coroutine other ? other.done : time >= until - 1e-6;
        }
    }
}
