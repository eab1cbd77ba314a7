// Replaces iTween (the project's modified 2.0.x): tweens over game time, each one an iTween component on its target GameObject.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class iTween : MonoBehaviour
{
	static readonly List<iTween> running = new List<iTween>();
	static iTween() { Host.Resetting += running.Clear; }

	[NonSerialized] string tweenName, kind;
	[NonSerialized] float duration, delay, elapsed;
	[NonSerialized] Func<float, float> ease;
	[NonSerialized] Action begin, complete;
	[NonSerialized] Action<float, float> step; // eased t, raw t
	[NonSerialized] bool started;

	public static Hashtable Hash(params object[] args)
	{
		var table = new Hashtable();
		for (int i = 0; i + 1 < args.Length; i += 2) table[args[i]] = args[i + 1];
		return table;
	}

	public static void ValueTo(GameObject target, Hashtable args)
	{
		float from = Float(Arg(args, "from"), 0), to = Float(Arg(args, "to"), 0);
		object onupdate = Arg(args, "onupdate");
		var tween = Launch(target, "value", args);
		if (tween == null) return;
		// Only onupdate is read; iTween's onupdatetarget is ignored, so a method name is always
		// sent to the target itself.
		tween.step = (e, t) => Callback(target, onupdate, from + (to - from) * e);
	}

	// Not in stock iTween: the project's own Action-based overload.
	public static void ValueTo(GameObject target, float from, float to, Action<float> onupdate, float time, Action oncomplete = null, string name = null, float delay = 0)
	{
		ValueTo(target, Hash("from", from, "to", to, "onupdate", onupdate, "time", time, "oncomplete", oncomplete, "name", name, "delay", delay));
	}

	public static void ScaleTo(GameObject target, Hashtable args)
	{
		// Only a Vector3 scale is accepted; iTween also takes a Transform here, or separate x, y
		// and z values, which are ignored.
		var end = (Vector3)(Arg(args, "scale") ?? Vector3.one);
		var tween = Launch(target, "scale", args);
		if (tween == null) return;
		Vector3 start = default;
		tween.begin = () => start = target.transform.localScale;
		tween.step = (e, t) => target.transform.localScale = start + (end - start) * e;
	}

	public static void ScaleFrom(GameObject target, Hashtable args)
	{
		if (target == null) return;
		var end = target.transform.localScale;
		target.transform.localScale = (Vector3)(Arg(args, "scale") ?? Vector3.one);
		var copy = (Hashtable)args.Clone();
		copy["scale"] = end;
		ScaleTo(target, copy);
	}

	public static void PunchScale(GameObject target, Vector3 amount, float time)
	{
		var tween = Launch(target, "punchscale", Hash("time", time, "easetype", "linear"));
		if (tween == null) return;
		float last = 0;
		tween.step = (e, t) =>
		{
			// A damped oscillation that starts and ends at rest, added on top of whatever else sets the scale.
			float now = t >= 1 ? 0 : (float)(Math.Pow(2, -10 * t) * Math.Sin(t * 2 * Math.PI / 0.3));
			target.transform.localScale += amount * (now - last);
			last = now;
		};
	}

	public static void AudioTo(GameObject target, Hashtable args)
	{
		var source = Arg(args, "audiosource") as AudioSource ?? target?.GetComponent<AudioSource>();
		float end = Float(Arg(args, "volume"), 1);
		var tween = Launch(target, "audio", args);
		if (tween == null || source == null) return;
		float start = 0;
		tween.begin = () => start = source.volume;
		tween.step = (e, t) => { if (source != null) source.volume = start + (end - start) * e; };
	}

	public static void StopByName(GameObject target, string name)
	{
		foreach (var tween in running.ToArray())
			if (tween.tweenName == name && (object)tween.gameObject == target) tween.Stop();
	}

	public static void StopByName(string name)
	{
		foreach (var tween in running.ToArray())
			if (tween.tweenName == name) tween.Stop();
	}

	static iTween Launch(GameObject target, string kind, Hashtable args)
	{
		if (target == null) return null;
		if (kind != "value")
			foreach (var other in running.ToArray())
				if (other.kind == kind && (object)other.gameObject == target) other.Stop();
		var tween = target.AddComponent<iTween>();
		tween.kind = kind;
		tween.tweenName = Arg(args, "name") as string;
		tween.duration = Float(Arg(args, "time"), 1);
		tween.delay = Float(Arg(args, "delay"), 0);
		tween.ease = Ease(Arg(args, "easetype") as string);
		object oncomplete = Arg(args, "oncomplete");
		// oncompletetarget and oncompleteparams, which iTween honours, are not read: a named
		// method goes to the target's own components, with no argument.
		tween.complete = () => Callback(target, oncomplete, null);
		running.Add(tween);
		return tween;
	}

	void Update()
	{
		if (!running.Contains(this)) { Destroy(this); return; } // a clone made by Instantiate, or already stopped
		if (delay > 0) { delay -= Time.deltaTime; return; }
		if (!started) { started = true; begin?.Invoke(); }
		// Always scaled game time and a single run: iTween's ignoretimescale and looptype
		// arguments are not read.
		elapsed += Time.deltaTime;
		float t = duration <= 0 ? 1 : Math.Min(1, elapsed / duration);
		step?.Invoke(t >= 1 ? 1 : ease(t), t);
		if (t >= 1)
		{
			Stop();
			complete?.Invoke();
		}
	}

	void Stop()
	{
		running.Remove(this);
		Destroy(this);
	}

	// Names the code uses, and iTween's default (easeOutExpo); any other name is linear.
	static Func<float, float> Ease(string name)
	{
		switch (name)
		{
			case null: case "easeOutExpo": return t => 1 - (float)Math.Pow(2, -10 * t);
			case "easeOutBack": return t => { float s = 1.70158f, u = t - 1; return u * u * ((s + 1) * u + s) + 1; };
			default: return t => t;
		}
	}

	static object Arg(Hashtable args, string key)
	{
		if (args == null) return null;
		foreach (DictionaryEntry e in args)
			if (string.Equals(e.Key as string, key, StringComparison.OrdinalIgnoreCase)) return e.Value;
		return null;
	}

	static float Float(object value, float fallback) => value == null ? fallback : Convert.ToSingle(value);

	// A delegate is called directly; a string names a method on the target's components, called SendMessage-style (no receiver is fine).
	static void Callback(GameObject target, object callback, float? value)
	{
		switch (callback)
		{
			case null: return;
			case Action a: a(); return;
			case Action<float> f: f(value ?? 0); return;
			case Action<int> i: i((int)(value ?? 0)); return;
			case Action<object> o: o(value); return;
			case Delegate d: d.DynamicInvoke(d.Method.GetParameters().Length == 0 ? new object[0] : new object[] { value }); return;
			case string method:
				if (target == null) return;
				foreach (var component in target.GetComponentsInChildren<MonoBehaviour>(true))
					if ((object)component.gameObject == target) Send(component, method, value);
				return;
		}
	}

	static void Invoke(MethodInfo m, object target, object[] args)
	{
		try { m.Invoke(target, args); }
		catch (TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
	}

	static void Send(MonoBehaviour component, string method, float? value)
	{
		for (var type = component.GetType(); type != null && type != typeof(MonoBehaviour); type = type.BaseType)
			foreach (var m in type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				if (m.Name != method) continue;
				var ps = m.GetParameters();
				if (ps.Length == 0) { Invoke(m, component, null); return; }
				if (ps.Length != 1) continue;
				var p = ps[0].ParameterType;
				object arg = value == null ? null
					: p == typeof(int) ? (int)value.Value : p == typeof(long) ? (long)value.Value
					: p == typeof(double) ? (double)value.Value : p == typeof(object) || p == typeof(float) ? value.Value
					: Convert.ChangeType(value.Value, p);
				Invoke(m, component, new[] { arg });
				return;
			}
	}
}
