/*
 * A window screen that, on both Open and Resume, swaps the shared header and footer in UIManager
 * for its own, or hides them when none is assigned.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace QuavoTo
{
    /**
	 * MonoBehaviour class for window
	 **/
    public class GNUIWindow : GNUIBase
    {
        [SerializeField]
        private GNUIBase header;

        [SerializeField]
        private GNUIBase footer;

        public sealed override void Initialize(IDictionary<string, object> data = null, Action<IDictionary<string, object>> cb = null)
        {
            base.Initialize(data, cb);
        }

        public override void Open()
        {
            base.Open();
            // Without a UIManager only the base open runs, and the header and footer are left as
            // they were.
            if (!UIManager.IsInstantiated())
            {
                return;
            }
            // Unity's bool check is false both when the field is unassigned and when the object
            // has been destroyed.
            if (header)
            {
                UIManager.ChangeHeader(header.gameObject);
            }
            else
            {
                UIManager.HideHeaders();
            } 
            if (footer)
            {
                UIManager.ChangeFooter(footer.gameObject);
            }
            else
            {
                UIManager.HideFooters();
            }
        }

        public override void Resume()
        {
            // Repeats the Open logic so a window that becomes active again puts its own header and
            // footer back.
            base.Resume();
            if (!UIManager.IsInstantiated())
            {
                return;
            }
            if (header)
            {
                UIManager.ChangeHeader(header.gameObject);
            }
            else
            {
                UIManager.HideHeaders();
            }
            if (footer)
            {
                UIManager.ChangeFooter(footer.gameObject);
            }
            else
            {
                UIManager.HideFooters();
            }
        }
    }
}
