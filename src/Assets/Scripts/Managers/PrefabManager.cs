/*
 * Loads prefabs from Resources, keeps them in an in-memory cache and instantiates copies under a
 * given parent. It also rewrites the public static string fields of three types so they point at
 * project-specific or localized resource paths. Those override paths come from an XML list of
 * resources, loaded once. ConfigurePrefabs overwrites those fields in place, so it has to run
 * before any code reads them.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Linq;
using System;
using System.Reflection;
using UnityEngine;

namespace QuavoTo
{
    public class PrefabManager : SingletonMonoBehaviour<PrefabManager>
    {
        /// <summary>
        /// Cache keyed by the resolved Resources path, which includes the "Prefabs/" prefix when
        /// one was added. A path that failed to load is cached as null, so later loads skip
        /// Resources.Load and only log the error again.
        /// </summary>
        Dictionary<string, GameObject> pooledPrefabs = new Dictionary<string, GameObject>();

        /// <summary>
        /// Static, so it is shared by every instance and filled at most once by ResourcesList.
        /// </summary>
        static List<ResFile> resourcesList = null;

        /// <summary>
        /// One entry of the XML resource descriptor; langCode is not read in this class.
        /// </summary>
        public class ResFile
        {
            public string fileName;
            public string filePath;
            public string langCode;
        }

        public static List<ResFile> ResourcesList
        {
            get
            {
                if (resourcesList == null)
                {
                    // The Custom/resList TextAsset must exist; if Load returns null, reading .text
                    // throws a NullReferenceException.
                    var resDescriptor = Resources.Load<TextAsset>("Custom/resList");
                    resourcesList = XmlUtil.DeserializeXml<List<ResFile>>(resDescriptor.text);
                    Debug.LogFormat("{0} assets loaded from the resourcesList", resourcesList.Count);
                }
                return resourcesList;
            }
        }

        /// <summary>
        /// Returns the new instance, or null when no prefab exists at the path; onInstantiate only
        /// runs on success.
        /// </summary>
        public static GameObject LoadPrefab(string prefabPath, Transform _parent, Action<GameObject> onInstantiate = null)
        {
            Debug.LogFormat("Loading prefab: {0}", prefabPath);

            GameObject prefab = null;
            GameObject result = null;

            // If we cached this prefab before, we grab it from the cache
            if (Instance.pooledPrefabs.ContainsKey(prefabPath)) prefab = Instance.pooledPrefabs[prefabPath];
            else
            {
                var cachePrefabTime = Time.realtimeSinceStartup;

                // Paths not rooted at Custom or Prefabs get a prefix, e.g. "UI/Dialog" has root
                // "UI" and becomes "Prefabs/UI/Dialog", while "Custom/Proj/Dialog" stays as it is.
                var rootFolder = prefabPath.Split('/').FirstOrDefault();
                if (rootFolder != "Custom" && rootFolder != "Prefabs") prefabPath = "Prefabs/" + prefabPath;
                prefab = Resources.Load<GameObject>(prefabPath);

                cachePrefabTime = Time.realtimeSinceStartup - cachePrefabTime;

                // cache it for next loads
                if (Instance.pooledPrefabs.ContainsKey(prefabPath)) Instance.pooledPrefabs.Remove(prefabPath);

                // The Remove above keeps Add from throwing when the prefixed path is already a
                // key.
                Instance.pooledPrefabs.Add(prefabPath, prefab);
            }

            if (prefab != null)
            {
                result = Instantiate(prefab);
                // Passing false keeps the prefab's local position, rotation and scale instead of
                // preserving world space.
                result.transform.SetParent(_parent, false);

                // Assign the loaded prefab to the view, if needed.
                if (onInstantiate != null) { onInstantiate(result); }
            }
            else
            {
                Debug.LogErrorFormat("Prefab not found: {0}", prefabPath);
            }

            return result;
        }

        /// <summary>
        /// Only public static fields are returned, because the remap reads and writes them with a
        /// null target.
        /// </summary>
        static FieldInfo[] GetFields(Type type)
        {
            return type.GetFields(BindingFlags.Static | BindingFlags.Public);
        }

        static void RemapPrefabNamesFields(Type type, string overrideSubFolder)
        {
            // Keeps entries under the given subfolder but drops its localized/ subtree, so the
            // common pass never picks localized files.
            var validList = ResourcesList.Where(r => r.filePath.Contains(overrideSubFolder) && !r.filePath.Contains(overrideSubFolder + "localized/")).ToList();
            GetFields(type).ForEach(fieldInfo =>
            {
                // Matches on the last segment of the field's current value, e.g.
                // "Prefabs/UI/Dialog" gives "Dialog". This must equal an entry's fileName exactly,
                // and the first match wins. A null field value throws here.
                var prefabName = fieldInfo.GetValue(null).ToString().Split('/').Last();
                var res = validList.Find(r => r.fileName == prefabName);
                if (res != null)
                {
                    var overridenPath = res.filePath;
                    fieldInfo.SetValue(null, overridenPath);
                    Debug.LogFormat("Prefab '{0}' overrided with '{1}'", res.fileName, overridenPath);
                }
            });
        }

        public static void ConfigurePrefabs(string projectName, string langCode = "")
        {
            // Override prefabs for custom struct
            string overridePath = string.Empty;

            // Override common prefabs
            overridePath = "Custom/" + projectName + "/";
            // The common pass runs first. The localized pass then matches on the last segment of
            // whatever value the common pass wrote, and its matches overwrite it.
            RemapPrefabNamesFields(typeof(ENGINE_V1_COMPONENT), overridePath);
            RemapPrefabNamesFields(typeof(ModalName), overridePath);
            RemapPrefabNamesFields(typeof(GAME_COMPONENT), overridePath);

            if (!string.IsNullOrEmpty(langCode))
            {
                // Override localized prefabs
                overridePath = "Custom/" + projectName + "/localized/" + langCode + "/";
                RemapPrefabNamesFields(typeof(ENGINE_V1_COMPONENT), overridePath);
                RemapPrefabNamesFields(typeof(ModalName), overridePath);
                RemapPrefabNamesFields(typeof(GAME_COMPONENT), overridePath);
            }
        }
    }
}
