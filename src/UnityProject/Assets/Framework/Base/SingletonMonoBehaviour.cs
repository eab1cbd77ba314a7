/*
 * Gives each MonoBehaviour subclass a static Instance that is found once by searching the scene
 * and then cached. IsInstantiated checks the cache without searching.
 */
using System;
using UnityEngine;

namespace QuavoTo
{
    public class SingletonMonoBehaviour<T> : MonoBehaviour
        where T : MonoBehaviour
    {
        private static T instance;
        public static T Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = (T)FindObjectOfType(typeof(T));
                }
                return instance;
            }
        }

        public static bool IsInstantiated()
        {
            return instance != null && !instance.Equals(null);
        }
    }
}
