/*
 * Loads an animation file in two stages. LoadXML checks the attributes and key order, then stores
 * each curve untyped, as key times plus float arrays. GetCurve turns a stored curve into a typed
 * Curve<T> only when it is asked for, and caches the result per type and name, including a null
 * result. Curve.Get samples a value by time and reads Looped and Length from the owning Animation
 * on every call.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using UnityEngine;

namespace QuavoTo
{
    // A canvas animation file (canvas node kind "animation", canvas_animation,
    // character animations that are not DragonBones ones): named curves over time in ms.
    //
    //   <animation length="1000" loop="true">
    //     <curve name="pos"><key time="0" value="0,0"/><key time="500" value="0,20"/></curve>
    //     <curve name="alpha"><key time="0" value="0"/><key time="300" value="1"/></curve>
    //   </animation>
    //
    // CanvasManager reads "pos" (Vector2, added to the object's position), "rot" (degrees),
    // "scale" (times the object's scale) and "alpha". Values between keys are linear;
    // before the first key and after the last the end value holds. length defaults to
    // the last key's time; a looped animation starts again after length.
    public class Animation
    {
        /// <summary>
        /// Holds values at strictly increasing times together with a lerp function. It keeps its
        /// Animation so that looping and length are read at sample time.
        /// </summary>
        public class Curve<T>
        {
            readonly int[] m_times;
            readonly T[] m_values;
            readonly Func<T, T, float, T> m_lerp;
            readonly Animation m_animation;

            internal Curve(Animation animation, int[] times, T[] values, Func<T, T, float, T> lerp)
            {
                m_animation = animation;
                m_times = times;
                m_values = values;
                m_lerp = lerp;
            }

            /// <summary>
            /// Example with keys 0→0 and 500→20: ms 250 finds segment i 0, k 0.5 and gives 10. If
            /// the animation loops with length 1000, ms 1250 first wraps to 250.
            /// </summary>
            public T Get(int ms)
            {
                if (m_times.Length == 0)
                {
                    return default(T);
                }
                // Negative times and a zero Length are not wrapped, so modulo by zero cannot
                // happen. A negative time then clamps to the first value.
                if (m_animation.Looped && m_animation.Length > 0 && ms >= 0)
                {
                    ms %= m_animation.Length;
                }
                if (ms <= m_times[0])
                {
                    return m_values[0];
                }
                int last = m_times.Length - 1;
                if (ms >= m_times[last])
                {
                    return m_values[last];
                }
                int i = 0;
                // Stops before the last key because ms is already below the last time. Strictly
                // increasing times keep the divisor below nonzero.
                while (m_times[i + 1] <= ms)
                {
                    ++i;
                }
                float k = (float)(ms - m_times[i]) / (m_times[i + 1] - m_times[i]);
                return m_lerp(m_values[i], m_values[i + 1], k);
            }
        }

        /// <summary>
        /// Values keep whatever number of components the file gave. The count is checked only when
        /// a typed curve is built.
        /// </summary>
        class RawCurve
        {
            public List<int> times = new List<int>();
            public List<float[]> values = new List<float[]>();
        }

        Dictionary<string, RawCurve> m_curves = new Dictionary<string, RawCurve>();
        /// <summary>
        /// Keyed by type name plus curve name, so one curve can be cached both as float and as
        /// Vector2.
        /// </summary>
        Dictionary<string, object> m_typed = new Dictionary<string, object>();

        public bool Looped { get; private set; }

        // ms
        public int Length { get; private set; }

        /// <summary>
        /// Clears the earlier state first, so a reload does not mix curves from two files.
        /// </summary>
        public bool LoadXML(string text)
        {
            m_curves.Clear();
            m_typed.Clear();
            Looped = false;
            Length = 0;
            var root = XmlUtil.LoadRoot(text, "animation");
            if (root == null)
            {
                return false;
            }

            // A value of -1 means the length attribute is absent, and Length then falls back to
            // the latest key time.
            int length = -1;
            if (root.HasAttribute("length") && !int.TryParse(root.GetAttribute("length"), NumberStyles.Integer, CultureInfo.InvariantCulture, out length))
            {
                return false;
            }
            if (root.HasAttribute("loop"))
            {
                bool loop;
                // bool.TryParse accepts "true" or "false" in any case; any other text fails the
                // whole load.
                if (!bool.TryParse(root.GetAttribute("loop"), out loop))
                {
                    return false;
                }
                Looped = loop;
            }

            int lastKey = 0;
            foreach (XmlNode node in root.ChildNodes)
            {
                var curveElem = node as XmlElement;
                if (curveElem == null || curveElem.Name != "curve")
                {
                    continue;
                }
                string name = curveElem.GetAttribute("name");
                // An empty or repeated curve name fails the load.
                if (string.IsNullOrEmpty(name) || m_curves.ContainsKey(name))
                {
                    return false;
                }
                var curve = new RawCurve();
                foreach (XmlNode k in curveElem.ChildNodes)
                {
                    var key = k as XmlElement;
                    if (key == null || key.Name != "key")
                    {
                        continue;
                    }
                    int time;
                    float[] value;
                    if (!int.TryParse(key.GetAttribute("time"), NumberStyles.Integer, CultureInfo.InvariantCulture, out time)
                        || !ParseValue(key.GetAttribute("value"), out value))
                    {
                        return false;
                    }
                    // Equal or decreasing times within a curve fail the load.
                    if (curve.times.Count > 0 && time <= curve.times[curve.times.Count - 1])
                    {
                        return false;
                    }
                    curve.times.Add(time);
                    curve.values.Add(value);
                    // Taken over all curves: if pos ends at 500 and alpha at 300, the default
                    // Length is 500.
                    lastKey = Math.Max(lastKey, time);
                }
                m_curves[name] = curve;
            }

            Length = length >= 0 ? length : lastKey;
            return true;
        }

        // The curve of that name as T (float or Vector2); null if the file has none
        // or its values have another number of components.
        public Curve<T> GetCurve<T>(string name)
        {
            object cached;
            var key = typeof(T).Name + ":" + name;
            if (m_typed.TryGetValue(key, out cached))
            {
                return cached as Curve<T>;
            }
            RawCurve raw;
            Curve<T> curve = null;
            if (m_curves.TryGetValue(name, out raw))
            {
                curve = Build<T>(raw);
            }
            // A missing curve or failed build is cached as null too, so it is not rebuilt on the
            // next call.
            m_typed[key] = curve;
            return curve;
        }

        /// <summary>
        /// Only float and Vector2 are supported. Every key must have exactly 1 or 2 components
        /// respectively, or no curve is built.
        /// </summary>
        Curve<T> Build<T>(RawCurve raw)
        {
            int components;
            object lerp;
            if (typeof(T) == typeof(float))
            {
                components = 1;
                lerp = new Func<float, float, float, float>((a, b, k) => a + (b - a) * k);
            }
            else if (typeof(T) == typeof(Vector2))
            {
                components = 2;
                lerp = new Func<Vector2, Vector2, float, Vector2>(Vector2.Lerp);
            }
            else
            {
                return null;
            }

            var values = new T[raw.values.Count];
            for (int i = 0; i < values.Length; ++i)
            {
                var v = raw.values[i];
                if (v.Length != components)
                {
                    return null;
                }
                // Boxing through object lets the generic T take a float or a Vector2.
                values[i] = components == 1 ? (T)(object)v[0] : (T)(object)new Vector2(v[0], v[1]);
            }
            return new Curve<T>(this, raw.times.ToArray(), values, (Func<T, T, float, T>)lerp);
        }

        static bool ParseValue(string text, out float[] value)
        {
            value = null;
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }
            // "0,20" gives [0, 20]. Parts are trimmed and parsed with the invariant culture, so
            // "." is the decimal mark.
            var parts = text.Split(',');
            value = new float[parts.Length];
            for (int i = 0; i < parts.Length; ++i)
            {
                if (!float.TryParse(parts[i].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out value[i]))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
