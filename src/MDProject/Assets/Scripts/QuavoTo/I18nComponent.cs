using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace QuavoTo
{
    /**
     * Localises the labels of a UI (added by GNUIManager.InitialiseUI and GameUIManager).
     * A Text whose text is an I18N key (as the view holds it) shows the key's value in the user's language.
     * Texts the code sets later are left alone: a label is only rewritten while it still shows what was set here.
     **/
    public class I18nComponent : MonoBehaviour
    {
        // label => its key, and the value shown for it
        private Dictionary<Text, KeyValuePair<string, string>> m_Labels = new Dictionary<Text, KeyValuePair<string, string>>();

        void Awake()
        {
            Localize();
        }

        void OnEnable()
        {
            Localize();
        }

        public void Localize()
        {
            var master = SingletonMonoBehaviour<MasterDataManager>.Instance;
            if (master == null)
            {
                return;
            }
            foreach (var label in GetComponentsInChildren<Text>(true))
            {
                KeyValuePair<string, string> known;
                string key;
                if (m_Labels.TryGetValue(label, out known))
                {
                    if (label.text != known.Value)
                    {
                        // the code has set this label since
                        m_Labels.Remove(label);
                        continue;
                    }
                    key = known.Key;
                }
                else
                {
                    key = label.text;
                    if (string.IsNullOrEmpty(key) || master.I18N(key) == key)
                    {
                        continue;
                    }
                }
                string value = master.I18N(key);
                label.text = value;
                m_Labels[label] = new KeyValuePair<string, string>(key, value);
            }
        }
    }
}
