/*
 * Keeps one camera per layer kind and creates any missing one on demand in GetCamera. It records a
 * screen effect for each kind and runs a shake whose sine wave dies away over time. Quake saves
 * each camera's local position into m_quakeBase. Update then offsets the cameras from those saved
 * positions every frame. EndQuake moves the cameras back and empties the map, and an empty map is
 * also what keeps Update idle.
 */
using System.Collections.Generic;
using UnityEngine;

namespace QuavoTo
{
    // The game scene's cameras, one per canvas layer kind (CanvasManager puts each layer
    // under the camera its canvas names), their screen effects and the screen quake.
    // Cameras not set in the scene are made on first use as children of this object.
    public class CameraManager : SingletonMonoBehaviour<CameraManager>
    {
        public enum CAMERA_TYPE
        {
            BACKGROUND,
            CHARACTER,
            FOREGROUND,
        }

        // Script names, upper-cased (camera_effect, background_effect).
        public enum EFFECT_TYPE
        {
            NORMAL,
            GREYSCALE,
            SEPIA,
            BLUR,
        }

        public enum QUAKE_TYPE
        {
            HORIZONTAL,
            VERTICAL,
        }

        const float QuakeFrequency = 20f;   // shakes per second

        [SerializeField] private Camera m_backgroundCamera;
        [SerializeField] private Camera m_characterCamera;
        [SerializeField] private Camera m_foregroundCamera;

        /// <summary>
        /// Only camera kinds that have been given an effect get an entry, and GetEffect reports
        /// NORMAL for the rest.
        /// </summary>
        private Dictionary<CAMERA_TYPE, EFFECT_TYPE> m_effects = new Dictionary<CAMERA_TYPE, EFFECT_TYPE>();

        /// <summary>
        /// A quake is over once m_quakeTime has reached m_quakeDuration, and EndQuake sets the two
        /// equal to mark that.
        /// </summary>
        private float m_quakeDuration;
        private float m_quakeTime;
        private float m_quakeStrength;
        private QUAKE_TYPE m_quakeType;
        /// <summary>
        /// Local position of each camera before the shake, keyed by camera; it holds entries only
        /// while a quake runs.
        /// </summary>
        private Dictionary<Camera, Vector3> m_quakeBase = new Dictionary<Camera, Vector3>();

        public Camera GetCamera(CAMERA_TYPE type)
        {
            switch (type)
            {
                case CAMERA_TYPE.BACKGROUND:
                    return GetOrCreate(ref m_backgroundCamera, type);
                case CAMERA_TYPE.CHARACTER:
                    return GetOrCreate(ref m_characterCamera, type);
                case CAMERA_TYPE.FOREGROUND:
                    return GetOrCreate(ref m_foregroundCamera, type);
            }
            // Reached only for a value outside the enum, such as a cast integer.
            return null;
        }

        private Camera GetOrCreate(ref Camera camera, CAMERA_TYPE type)
        {
            if (camera == null)
            {
                // Gives names such as camera<background>.
                var go = new GameObject("camera<" + type.ToString().ToLower() + ">");
                go.transform.SetParent(transform, false);
                // A z of -10 in the parent's space puts the camera behind objects at z 0, since a
                // Unity camera looks along its local +z.
                go.transform.localPosition = new Vector3(0, 0, -10);
                camera = go.AddComponent<Camera>();
            }
            return camera;
        }

        // Sets the screen effect of a camera's layers (NORMAL clears it).
        public void EffectOn(CAMERA_TYPE type, EFFECT_TYPE effect, bool immediate)
        {
            m_effects[type] = effect;
        }

        public EFFECT_TYPE GetEffect(CAMERA_TYPE type)
        {
            EFFECT_TYPE effect;
            return m_effects.TryGetValue(type, out effect) ? effect : EFFECT_TYPE.NORMAL;
        }

        // Shakes all cameras for duration seconds of game time, strength world units at
        // first, dying away to nothing.
        public void Quake(float duration, QUAKE_TYPE type, float strength)
        {
            // A quake that is already running keeps its saved positions, so the cameras return to
            // their rest places and not to the shaken offset they have at this moment.
            if (m_quakeTime >= m_quakeDuration)
            {
                m_quakeBase.Clear();
                // GetCamera creates any missing camera here, so starting a quake also builds all
                // three.
                foreach (CAMERA_TYPE t in System.Enum.GetValues(typeof(CAMERA_TYPE)))
                {
                    var camera = GetCamera(t);
                    if (camera != null)
                    {
                        m_quakeBase[camera] = camera.transform.localPosition;
                    }
                }
            }
            // A new call restarts the timer and replaces the type and strength, even in the middle
            // of a quake.
            m_quakeDuration = duration;
            m_quakeTime = 0f;
            m_quakeType = type;
            m_quakeStrength = strength;
            // A zero or negative duration restores the positions right away instead of waiting for
            // the next Update.
            if (duration <= 0f)
            {
                EndQuake();
            }
        }

        private void Update()
        {
            // An empty map means no quake is running.
            if (m_quakeBase.Count == 0)
            {
                return;
            }
            // Time.deltaTime is scaled game time, so the shake stops moving while Time.timeScale
            // is 0.
            m_quakeTime += Time.deltaTime;
            if (m_quakeTime >= m_quakeDuration)
            {
                EndQuake();
                return;
            }
            // The envelope falls in a straight line from strength to 0 while the sine swings 20
            // times a second. For example, with strength 0.5, duration 1 and t = 0.2625, the
            // envelope is 0.5 * 0.7375 = 0.369 and sin(10.5π) = 1, which gives an offset of 0.369.
            float amount = m_quakeStrength * (1f - m_quakeTime / m_quakeDuration) * Mathf.Sin(m_quakeTime * QuakeFrequency * 2f * (float)System.Math.PI);
            // Only one axis moves, and any type other than VERTICAL shakes horizontally.
            var offset = m_quakeType == QUAKE_TYPE.VERTICAL ? new Vector3(0, amount, 0) : new Vector3(amount, 0, 0);
            foreach (var entry in m_quakeBase)
            {
                // A camera destroyed during the quake compares equal to null under Unity's == and
                // is skipped.
                if (entry.Key != null)
                {
                    entry.Key.transform.localPosition = entry.Value + offset;
                }
            }
        }

        private void EndQuake()
        {
            foreach (var entry in m_quakeBase)
            {
                if (entry.Key != null)
                {
                    entry.Key.transform.localPosition = entry.Value;
                }
            }
            m_quakeBase.Clear();
            // Equal time and duration is the idle state that Quake checks for before it saves new
            // positions.
            m_quakeTime = m_quakeDuration;
        }
    }
}
