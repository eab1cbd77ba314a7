/*
 * Runs a live preview of a script on a canvas inside the editor and lets the user drag canvas
 * objects and the camera with the mouse. Init loads the canvas and game scene, then creates or
 * reuses an engine object under EditorInteractManager and replays the stored script through
 * SetScript. Jump moves the start command and replays. SetScript rebuilds a preview command thread
 * that is loaded up to the stored command index and then run. The script, command index and
 * text-box flag are static, so they outlive Finish and carry into the next Init. The class is not
 * a component, so Update acts only when its owner calls it.
 */
using System;
using System.Linq;
using UnityEngine;
using QuavoTo.V1;

namespace QuavoTo
{
    public class EditorPreview
    {
        /// <summary>
        /// Finish runs first to tear down any previous preview. If the canvas cannot be loaded,
        /// nothing else happens.
        /// </summary>
        public void Init(CanvasData data)
        {
            Finish();

            if (!CanvasManager.Load(data))
            {
                return;
            }

            GlobalSceneManager.LoadGameScene(() =>
            {
                // reset engine
                m_engine = EditorInteractManager.Instance.transform.Find<CommandEngine>("engine");

                // An existing engine is reused with its children, including earlier preview
                // threads, destroyed; otherwise a new one is added under the manager.
                if (m_engine == null)
                {
                    m_engine = EditorInteractManager.Instance.transform.AddChildGameObjectComponent<CommandEngine>("engine");
                }
                else
                {
                    m_engine.transform.DestroyChildren();
                }

                GameUIManager.Instance.Clear();
                GameUIManager.Instance.Activate(true);
                GameUIManager.Instance.LoadComponentsEditor();
                // Reapplies the stored text-box hidden flag to the freshly loaded UI.
                GameUIManager.Instance.Paused = m_hideTextBox;

                // Replays the script stored by an earlier SetScript call, which may have arrived
                // before the engine existed.
                SetScript(m_script);

                // Shared texture and audio caches are emptied, and unreferenced assets unloaded,
                // once the new preview has been set up.
                SharedResources<Texture2D>.ClearAll();
                SharedResources<AudioClip>.ClearAll();
                Resources.UnloadUnusedAssets();
            });
        }

        public void SetScript(string script)
        {
            // The script is stored even when it cannot run yet, so Init can replay it once the
            // engine exists.
            m_script = script;

            if (m_engine == null || string.IsNullOrEmpty(script))
            {
                return;
            }

            if (GameUIManager.IsInstantiated())
            {
                GameUIManager.CloseAllModals();
            }

            // Only one preview thread exists at a time: the old one is terminated and its object
            // destroyed before a new one is added.
            if (m_previewCommandThread != null)
            {
                m_previewCommandThread.Terminate();
                UnityEngine.Object.Destroy(m_previewCommandThread.gameObject);
            }

            m_previewCommandThread = m_engine.transform.AddChildGameObjectComponent<CommandThreadV1>("preview");
            m_previewCommandThread.Init(m_engine, script, m_previewCommandIdx);

            if (m_previewCommandThread.Commands.Count == 0)
            {
                return;
            }

            // Clamps the start index to the command count, e.g. index 50 on a 12-command script
            // becomes 12.
            if (m_previewCommandIdx > m_previewCommandThread.Commands.Count)
            {
                m_previewCommandIdx = m_previewCommandThread.Commands.Count;
            }
            
            // An empty State is applied before replay so the scene starts from defaults. Clearing
            // m_needReapply marks earlier drag edits as covered by this replay.
            SceneStateManager.ApplyState(m_engine, new SceneStateManager.State() { });
            m_needReapply = false;

            // Loads commands up to the start index without playing, then runs from there.
            m_previewCommandThread.LoadAndStop(m_previewCommandIdx);

            // wait
            while (!m_previewCommandThread.IsReadyToPlay)
            {
            }

            m_previewCommandThread.Run();

            EditorInteractManager.SendState();
        }

        public void SetText(string speaker, string text)
        {
            if (!GameUIManager.IsInstantiated()) return;

            text = GameManager.ReplacePlayerName(text);
            // A null text is shown as empty.
            GameUIManager.Instance.ChangeText(text == null ? string.Empty : text);

            speaker = GameManager.ReplacePlayerName(speaker);
            GameUIManager.Instance.ChangeSpeakerText(speaker);
        }

        public void HideTextBox(bool hidden)
        {
            m_hideTextBox = hidden;
            if (GameUIManager.IsInstantiated()) GameUIManager.Instance.Paused = hidden;
        }

        public void Jump(int idx)
        {
            // Stores the index even without a thread, so the next SetScript starts there; with a
            // thread, the script is replayed at once.
            m_previewCommandIdx = idx;
            if (m_previewCommandThread == null) return;
            
            SetScript(m_script);
        }

        public void Finish()
        {
            if (m_engine != null)
            {
                // Resets the global scene state, applies it to the engine and reinitializes the
                // state manager before the engine's children are destroyed.
                SceneStateManager.ResetState();
                SceneStateManager.ApplyState(m_engine);
                SceneStateManager.Init();

                m_engine.transform.DestroyChildren();
            }

            AudioManager.StopAll();

            if (GameUIManager.IsInstantiated())
            {
                GameUIManager.Instance.Paused = false;
                GameUIManager.Instance.Activate(false);
            }

            if (m_previewCommandThread != null)
            {
                m_previewCommandThread.Terminate();
            }
        }

        public void Update()
        {
            // A press decides the gesture: an object under the cursor starts an object drag,
            // otherwise a camera drag if enabled. The background never counts as a draggable
            // object, so pressing on it falls through to the camera.
            if (Input.GetMouseButtonDown(0))
            {
                m_camDrag = false;
                m_drag = null;

                if (DragAndDropEnabled)
                {
                    m_drag = CanvasManager.HitTest();
                    if (m_drag == "background") m_drag = null;

                    if (m_drag != null)
                    {
                        // The start position, start scale and canvas-space cursor are recorded.
                        // Each frame applies the total cursor offset to these start values instead
                        // of accumulating changes.
                        var posScale = CanvasManager.GetObjectPosScale(m_drag);
                        m_dragPos = posScale.Pos;
                        m_dragScale = posScale.Scale;

                        m_dragMpos = CanvasManager.ScreenToCanvas(Input.mousePosition);
                    }
                }
                if (m_drag == null && CameraMoveEnabled)
                {
                    m_dragMpos = CanvasManager.ScreenToCanvas(Input.mousePosition);
                    m_camDrag = true;

                    m_dragPos = CanvasManager.CameraPos;
                    m_dragScale = CanvasManager.CameraScale;
                }
            }

            if (m_drag != null)
            {
                // Dividing the cursor offset by the camera scale gives it in unscaled canvas
                // units. With Shift held, the offset changes scale instead of position: an offset
                // of (30, 20) adds 0.5.
                var mv = (CanvasManager.ScreenToCanvas(Input.mousePosition) - m_dragMpos) / CanvasManager.CameraScale;
                var pos = m_dragPos;
                var scale = m_dragScale;

                if (EditorInteractManager.ShiftButton)
                {
                    scale += (mv.x + mv.y) * 0.01f;
                }
                else
                {
                    pos += mv;
                }

                CanvasManager.SetPos(m_drag, pos, scale);
                if (Input.GetMouseButtonUp(0))
                {
                    // Only the release is reported to the editor, and it marks the preview for
                    // reapplying.
                    EditorInteractManager.OnPreviewUpdatePosScale(m_drag, pos, scale);
                    m_needReapply = true;
                    m_drag = null;
                }
            }

            if (CameraMoveEnabled)
            {
                var changed = false;

                if (m_camDrag)
                {
                    var mv = CanvasManager.ScreenToCanvas(Input.mousePosition) - m_dragMpos;
                    // The camera moves opposite to the cursor offset, so the content follows the
                    // mouse.
                    CanvasManager.CameraPos = m_dragPos - mv;
                    if (Input.GetMouseButtonUp(0))
                    {
                        m_camDrag = false;
                        changed = true;
                    }
                }
                var scroll = Input.GetAxis("Mouse ScrollWheel");
                if (scroll != 0.0f)
                {
                    var scale = CanvasManager.CameraScale;
                    // The zoom step is a quarter of the scroll value relative to the current
                    // scale, e.g. scale 2 with scroll 0.1 gives 2.05. The result is then clamped
                    // to 0.1..10.
                    var newScale = scale + scroll * CanvasManager.CameraScale / 4.0f;
                    if (newScale < 0.1f) newScale = 0.1f;
                    if (newScale > 10f)  newScale = 10f;

                    // The camera position shifts in proportion to the cursor's canvas position and
                    // the scale change, which ties the zoom to the cursor.
                    CanvasManager.CameraPos += (CanvasManager.ScreenToCanvas(Input.mousePosition) + CanvasManager.CameraPos) / CanvasManager.CameraScale * (newScale - scale);
                    CanvasManager.CameraScale = newScale;

                    changed = true;
                }

                if (changed)
                {
                    // Sends camera position divided by scale, together with the scale, and only
                    // after a camera-drag release or a scroll.
                    EditorInteractManager.OnPreviewUpdateCamPosScale(CanvasManager.CameraPos / CanvasManager.CameraScale, CanvasManager.CameraScale);
                }
            }
        }

        /// <summary>
        /// Static switches shared by all previews.
        /// </summary>
        public static bool DragAndDropEnabled = true;
        public static bool CameraMoveEnabled = true;

        static string m_script;
        string m_drag;
        bool   m_camDrag;
        Vector2 m_dragPos;
        float m_dragScale;
        Vector2 m_dragMpos;

        CommandEngine       m_engine;

        CommandThreadV1     m_previewCommandThread;
        static int          m_previewCommandIdx;

        static bool m_hideTextBox;

        bool m_needReapply;
    }
}
