/*
 * Singleton whose GameObject destroys itself immediately in Awake.
 */
using UnityEngine;

namespace QuavoTo
{
    public class GlobalDebugUI : SingletonMonoBehaviour<GlobalDebugUI>
    {
        private void Awake()
        {
            DestroyImmediate(gameObject);
        }
    }
}
