using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using QuavoTo;

/**
 * MonoBehaviour class for in-game UI parts (GameUI, GameTextUI, InGameDebugUI, GameHistoryUI)
 * In the global namespace, as GameHistoryUI (global, no using QuavoTo) derives from it.
 *
 * GenericBtnsMap / GenericTogBtnsMap wire the elements by name:
 *   a Button named "Btn<Method>" calls <Method>() of this component when clicked,
 *   a Toggle named "Tog<Method>" calls <Method>(bool isOn) when its value changes.
 * A map given as argument (element name without prefix => action) takes precedence; null maps every element by name.
 * Each element is wired once, however often these are called.
 **/
public class GNUIGameComponent : GNUIBase
{
    private const string BUTTON_PREFIX = "Btn";
    private const string TOGGLE_PREFIX = "Tog";

    private const BindingFlags METHOD_FLAGS = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

    private HashSet<Button> m_MappedBtns = new HashSet<Button>();
    private HashSet<Toggle> m_MappedTogBtns = new HashSet<Toggle>();

    public void GenericBtnsMap(IDictionary<string, UnityAction> actions)
    {
        foreach (var button in GetElements<Button>())
        {
            if (!button.name.StartsWith(BUTTON_PREFIX, StringComparison.Ordinal) || m_MappedBtns.Contains(button))
            {
                continue;
            }
            string key = button.name.Substring(BUTTON_PREFIX.Length);
            UnityAction action = null;
            if (actions == null || !actions.TryGetValue(key, out action))
            {
                var method = GetType().GetMethod(key, METHOD_FLAGS, null, Type.EmptyTypes, null);
                if (method != null)
                {
                    action = (UnityAction)Delegate.CreateDelegate(typeof(UnityAction), this, method);
                }
            }
            if (action == null)
            {
                Debug.LogWarningFormat("{0}: no method {1}() for button {2}", GetType().Name, key, button.name);
                continue;
            }
            m_MappedBtns.Add(button);
            button.onClick.AddListener(action);
        }
    }

    public void GenericTogBtnsMap(IDictionary<string, UnityAction<bool>> actions)
    {
        foreach (var toggle in GetElements<Toggle>())
        {
            if (!toggle.name.StartsWith(TOGGLE_PREFIX, StringComparison.Ordinal) || m_MappedTogBtns.Contains(toggle))
            {
                continue;
            }
            string key = toggle.name.Substring(TOGGLE_PREFIX.Length);
            UnityAction<bool> action = null;
            if (actions == null || !actions.TryGetValue(key, out action))
            {
                var method = GetType().GetMethod(key, METHOD_FLAGS, null, new[] { typeof(bool) }, null);
                if (method != null)
                {
                    action = (UnityAction<bool>)Delegate.CreateDelegate(typeof(UnityAction<bool>), this, method);
                }
            }
            if (action == null)
            {
                Debug.LogWarningFormat("{0}: no method {1}(bool) for toggle {2}", GetType().Name, key, toggle.name);
                continue;
            }
            m_MappedTogBtns.Add(toggle);
            toggle.onValueChanged.AddListener(action);
        }
    }
}
