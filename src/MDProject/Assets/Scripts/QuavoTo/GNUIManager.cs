/*
 * Instantiates UI prefabs under a parent and brings up their GNUIBase component in a fixed order.
 * An I18nComponent is ensured, Initialize receives the parameters and callback, Open and Init run
 * at once, and ExecuteAfterOneFrame runs one frame later through a coroutine on this manager's
 * singleton. The LoadUIBase overloads differ only in how they obtain the instance, and passing
 * initialize as false skips the whole sequence.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

namespace QuavoTo
{
    
    public class GNUIManager : SingletonMonoBehaviour<GNUIManager>
    {

        /// <summary>
        /// すでにPrefabがあるプレハブを使ってUIを初期化するメソッドたち
        /// </summary>

        public static GNUIBase LoadUIBase(string name, Transform _parent, IDictionary<string, object> param = null, bool initialize = true)
        {

            // ui is assigned only inside the LoadPrefab callback, so the value returned is
            // whatever that callback has set by the time LoadPrefab returns.
            GNUIBase ui = null;

            PrefabManager.LoadPrefab(name, _parent, instance =>
            {
                ui = instance.GetComponent<GNUIBase>();

                if (initialize)
                {
                    InitialiseUI(ui, param);
                }
            });

            return ui;
        }

        public static GNUIBase LoadUIBase<T>(string name, Transform _parent, IDictionary<string, object> param = null, bool initialize = true) where T : GNUIBase
        {

            GNUIBase ui = null;

            PrefabManager.LoadPrefab(name, _parent, instance =>
            {
                T convert = instance.GetComponent<T>();
                // If the prefab has no T component one is added, so the returned UI is always of
                // type T.
                if (convert == null)
                {
                    convert = instance.AddComponent<T>();
                }
                ui = convert;
                if (initialize)
                {
                    InitialiseUI(ui, param);
                }
            });

            return ui;
        }

        public static GNUIBase LoadUIBase(GameObject obj, Transform _parent, IDictionary<string, object> param = null, bool initialize = true)
        {

            GameObject instance = GameObject.Instantiate(obj);
            // Passing false keeps the local position, rotation and scale relative to the new
            // parent rather than the world ones.
            instance.transform.SetParent(_parent, false);
            GNUIBase ui = instance.GetComponent<GNUIBase>();

            if (initialize)
            {
                InitialiseUI(ui, param);
            }

            return ui;
        }

		// GNUIBaseを継承した派生クラスのうち、Prefabの中にそのクラスだけ持つ時はこっち
		public static GNUIBase LoadUIBase(GNUIBase instance, Transform _parent, IDictionary<string, object> param = null, bool initialize = true) {
			// Assigning parent directly keeps the world position, unlike the SetParent(_parent,
			// false) call in the GameObject overload.
			instance.transform.parent = _parent;
			GNUIBase ui = instance.GetComponent<GNUIBase>();

			if (initialize)
			{
				InitialiseUI(ui, param);
			}

			return ui;
		}

        public static void InitialiseUI(GNUIBase ui, IDictionary<string, object> param = null, Action<IDictionary<string, object>> cb = null)
        {
			I18nComponent i18ncomp = ui.gameObject.GetComponent<I18nComponent>();
			// Added when absent, so every UI brought up through here carries an I18nComponent.
			if( i18ncomp == null ) {
				i18ncomp = ui.gameObject.AddComponent<I18nComponent>();
			}
			ui.Initialize(param, cb);

            // Openは派生元一意の処理、Initはその後派生先ごとに処理される
            ui.Open();
            ui.Init();

            InitBaseCourutine(ui);

        }

        public static void InitBaseCourutine(GNUIBase ui)
        {

            // The coroutine is owned by the GNUIManager singleton, so that instance must exist and
            // stay active for ExecuteAfterOneFrame to be reached.
            GNUIManager.Instance.StartCoroutine(InitGNUIBase(ui));
        }

        private static IEnumerator InitGNUIBase(GNUIBase ui)
        {
            // Yielding null resumes on the next frame, after that frame's Update.
            yield return null;
            ui.ExecuteAfterOneFrame();

            yield break;
        }

    }
}
