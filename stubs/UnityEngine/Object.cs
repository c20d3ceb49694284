// Stand-in for the Unity engine, not the engine itself: it keeps the scene's objects and runs them
// frame by frame (Start, Update, Invoke, coroutines). It draws nothing and plays no sound, and it
// holds only the members that this project calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

#pragma warning disable CS0660, CS0661

namespace UnityEngine
{
    /// <summary>
    /// Base of every scene object. A destroyed object compares equal to null and tests false.
    /// </summary>
    public class Object
    {
        internal bool _destroyed;

        public static bool operator ==(Object a, Object b)
        {
            return IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static implicit operator bool(Object obj)
        {
            return !IsNull(obj);
        }

        private static bool IsNull(Object obj)
        {
            return ReferenceEquals(obj, null) || obj._destroyed;
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return FindObjectsOfType<T>().FirstOrDefault();
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return Scene.Components().OfType<T>().ToArray();
        }

        /// <summary>
        /// Copies the original's components onto a new scene object; each copy gets its own lists.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation, Transform parent)
        {
            var copy = new GameObject();
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            copy.transform.localScale = original.transform.localScale;
            copy.transform._parent = parent;
            foreach (var component in original._components)
            {
                var clone = (Component)component.MemberwiseClone();
                for (var type = clone.GetType(); type != null; type = type.BaseType)
                {
                    foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        var value = field.GetValue(clone);
                        if (value != null && field.FieldType.IsGenericType && field.FieldType.GetGenericTypeDefinition() == typeof(List<>))
                        {
                            field.SetValue(clone, Activator.CreateInstance(field.FieldType, value));
                        }
                    }
                }
                clone.gameObject = copy;
                copy._components.Add(clone);
            }
            Scene.Add(copy);
            return copy;
        }

        public static void Destroy(Object obj)
        {
            obj._destroyed = true;
            if (obj is GameObject gameObject)
            {
                gameObject._components.ForEach(x => x._destroyed = true);
            }
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> _components = new List<Component>();

        public Transform transform { get; } = new Transform();

        public T GetComponent<T>()
        {
            return _components.OfType<T>().FirstOrDefault();
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            _components.Add(component);
            return component;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        /// <summary>
        /// Calls the named method, public or private, on every script of this object.
        /// </summary>
        public void SendMessage(string methodName)
        {
            foreach (var behaviour in gameObject._components.OfType<MonoBehaviour>().ToList())
            {
                behaviour.Call(methodName);
            }
        }
    }

    /// <summary>
    /// Position, rotation and scale as plain values; there is no hierarchy maths.
    /// </summary>
    public class Transform
    {
        public Vector3 position;
        public Quaternion rotation;
        public Vector3 localScale = new Vector3(1, 1, 1);
        public Vector3 localEulerAngles;
        internal Transform _parent;

        public Transform root => _parent == null ? this : _parent.root;
    }

    public class MonoBehaviour : Component
    {
        internal bool _started;
        private List<Routine> _routines = new List<Routine>();
        private List<KeyValuePair<string, float>> _invokes = new List<KeyValuePair<string, float>>();

        private class Routine
        {
            public IEnumerator Body;
            public float ResumeAt;
        }

        /// <summary>
        /// Runs the coroutine at once up to its first yield; the frames resume it from there.
        /// </summary>
        public void StartCoroutine(IEnumerator routine)
        {
            var running = new Routine { Body = routine };
            _routines.Add(running);
            Advance(running);
        }

        /// <summary>
        /// Stops this script's coroutines; pending Invokes stay.
        /// </summary>
        public void StopAllCoroutines()
        {
            _routines.Clear();
        }

        public void Invoke(string methodName, float time)
        {
            _invokes.Add(new KeyValuePair<string, float>(methodName, Time._now + time));
        }

        public void CancelInvoke(string methodName)
        {
            _invokes.RemoveAll(x => x.Key == methodName);
        }

        internal void Call(string methodName)
        {
            GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);
        }

        /// <summary>
        /// Calls the Invokes that are due, then resumes the coroutines whose wait is over.
        /// </summary>
        internal void RunDue()
        {
            foreach (var invoke in _invokes.Where(x => x.Value <= Time._now).ToList())
            {
                _invokes.Remove(invoke);
                Call(invoke.Key);
            }
            foreach (var routine in _routines.ToList())
            {
                if (_routines.Contains(routine) && routine.ResumeAt <= Time._now)
                {
                    Advance(routine);
                }
            }
        }

        private void Advance(Routine routine)
        {
            if (!routine.Body.MoveNext())
            {
                _routines.Remove(routine);
                return;
            }
            routine.ResumeAt = routine.Body.Current is WaitForSeconds wait ? Time._now + wait._seconds : 0;
        }
    }

    /// <summary>
    /// The engine's part around the scripts: the scene's objects and the frame loop. The start and
    /// the tests use it where Unity has its editor and player loop.
    /// </summary>
    public static class Scene
    {
        private static List<GameObject> _objects = new List<GameObject>();

        /// <summary>
        /// Begins a fresh, empty scene at time zero.
        /// </summary>
        public static void Load()
        {
            _objects = new List<GameObject>();
            Time._now = 0;
        }

        public static void Add(GameObject gameObject)
        {
            _objects.Add(gameObject);
        }

        internal static List<Component> Components()
        {
            return _objects.Where(x => x).SelectMany(x => x._components).Where(x => x).ToList();
        }

        /// <summary>
        /// One frame: Start on the scripts not yet started, Update on each, then due Invokes and
        /// coroutines.
        /// </summary>
        public static void RunFrame(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            Time._now += deltaTime;
            var behaviours = Components().OfType<MonoBehaviour>().ToList();
            foreach (var behaviour in behaviours.Where(x => !x._started))
            {
                behaviour._started = true;
                behaviour.Call("Start");
            }
            foreach (var behaviour in behaviours.Where(x => x))
            {
                behaviour.Call("Update");
            }
            foreach (var behaviour in behaviours.Where(x => x))
            {
                behaviour.RunDue();
            }
        }
    }
}
