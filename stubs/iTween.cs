// Stand-in for the iTween tweening library (on the Unity engine stand-in's frame loop): MoveTo on x.
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
	Hashtable args;
	float from, to, duration, elapsed;
	bool running;

	public static Hashtable Hash(params object[] args)
	{
		var h = new Hashtable();
		for (int i = 0; i + 1 < args.Length; i += 2) h[args[i]] = args[i + 1];
		return h;
	}

	// Moves target's x linearly to args["x"] over args["time"] seconds, calling onstart, onupdate, oncomplete.
	public static void MoveTo(GameObject target, Hashtable args)
	{
		var tween = target.AddComponent<iTween>();
		tween.args = args;
		tween.to = System.Convert.ToSingle(args["x"]);
		tween.duration = args.ContainsKey("time") ? System.Convert.ToSingle(args["time"]) : 1f;
	}

	void Update()
	{
		if (!running)
		{
			running = true;
			from = transform.position.x;
			Fire("onstart");
		}
		elapsed += Time.deltaTime;
		float t = duration <= 0 ? 1f : Mathf.Clamp01(elapsed / duration);
		var p = transform.position;
		p.x = t >= 1f ? to : from + (to - from) * t;
		transform.position = p;
		Fire("onupdate");
		if (t < 1f) return;
		Fire("oncomplete");
		Destroy(this);
	}

	void Fire(string key)
	{
		if (!(args[key] is string method)) return;
		var target = args[key + "target"] as GameObject ?? gameObject;
		target.SendMessage(method, args[key + "params"]);
	}
}
