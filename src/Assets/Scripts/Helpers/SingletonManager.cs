/*
 * Keeps one cached scene object per type. It finds the object on first request with
 * FindObjectOfType and looks it up again once the cached object is destroyed.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace Assets.Scripts.Helpers
{
    public static class SingletonManager
    {
        private static Dictionary<Type, UnityEngine.Object> _singletons;

        static SingletonManager()
        {
            Init();
        }
        public static void Init()
        {
            _singletons = new Dictionary<Type, UnityEngine.Object>();
        }

        public static T Get<T>() where T : UnityEngine.Object
        {
            // Unity's null check also treats destroyed objects as null, so a dead entry falls
            // through to a fresh lookup.
            if (_singletons.TryGetValue(typeof(T), out var value) && value != null)
            {
                return (T)value;
            }

            var findObjectOfType = UnityEngine.Object.FindObjectOfType<T>();
            if (findObjectOfType == null)
                throw new Exception("SingletonManager failed lookup: object type does not exist -- " + typeof(T));
            // Drops any stale entry first, since Add throws on an existing key.
            _singletons.Remove(typeof(T));
            _singletons.Add(typeof(T), findObjectOfType);
            return findObjectOfType;
        }
    }
}
