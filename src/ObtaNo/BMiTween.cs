/*
 * Animates a value or a position over time by attaching itself as a component to the target.
 * ValueTo and MoveTo both go through Create, which adds the component, reads an optional duration
 * and stamps the real-time clock; they then fill in the fields that Update reads each frame.
 * Update advances the elapsed time, eases the progress, pushes the value or position, and at the
 * end removes the component and sends the completion message.
 */
using System;
using System.Collections;
using UnityEngine;

namespace ObtaNo
{
	/// <summary>
	/// A tween run by a component on the target: ValueTo sends each value to the target's
	/// onupdate method by SendMessage, ending exactly on "to", then calls oncomplete if the target
	/// has it; MoveTo moves the target's transform.
	/// </summary>
	public class BMiTween : MonoBehaviour
	{
		public enum EaseType
		{
			linear,
			easeOutSine
		}

		private float from;
		private float to;
		private Vector3 fromPosition;
		private Vector3 toPosition;
		private bool move = false;
		private string onUpdate;
		private string onComplete;
		private float time = 1;
		private bool ignoreTimeScale = false;
		private EaseType easeType = EaseType.linear;
		private float elapsed = 0;
		private float lastRealtime;

		public static Hashtable Hash(params object[] args)
		{
			Hashtable table = new Hashtable();
			// Keys and values alternate; an odd trailing argument has no partner and is dropped,
			// and a repeated key keeps its last value.
			for (int i = 0; i + 1 < args.Length; i += 2)
			{
				table[args[i]] = args[i + 1];
			}
			return table;
		}

		public static void ValueTo(GameObject target, Hashtable args)
		{
			BMiTween tween = Create(target, args["time"]);
			// A missing "from" or "to" entry is null, which Convert.ToSingle turns into 0.
			tween.from = Convert.ToSingle(args["from"]);
			tween.to = Convert.ToSingle(args["to"]);
			tween.onUpdate = args["onupdate"] as string;
			tween.onComplete = args["oncomplete"] as string;
			// Only a boxed bool counts; any other type or a missing key leaves real-time mode off.
			tween.ignoreTimeScale = args["ignoretimescale"] is bool && (bool)args["ignoretimescale"];
			if (args["easetype"] is EaseType)
			{
				tween.easeType = (EaseType)args["easetype"];
			}
		}

		public static void MoveTo(GameObject target, Vector3 position, float time)
		{
			BMiTween tween = Create(target, time);
			tween.move = true;
			// The start is the position when MoveTo is called, not when the first frame runs.
			tween.fromPosition = target.transform.position;
			tween.toPosition = position;
		}

		private static BMiTween Create(GameObject target, object time)
		{
			BMiTween tween = target.AddComponent<BMiTween>();
			// Without a "time" entry the duration keeps its default of one second.
			if (time != null)
			{
				tween.time = Convert.ToSingle(time);
			}
			// Seeds the real-time clock so the first unscaled step measures only the time since
			// creation.
			tween.lastRealtime = Time.realtimeSinceStartup;
			return tween;
		}

		void Update()
		{
			float now = Time.realtimeSinceStartup;
			// With ignoreTimeScale the step is wall-clock time since the last frame, so the tween
			// keeps running while Time.timeScale is 0.
			elapsed += ignoreTimeScale ? now - lastRealtime : Time.deltaTime;
			lastRealtime = now;
			// A zero or negative duration jumps straight to the end. Example: time 2 and elapsed 1
			// give progress 0.5; easeOutSine turns that into sin(pi/4), about 0.707, so a 0 to 10
			// ValueTo sends about 7.07.
			float progress = time > 0 ? Mathf.Clamp01(elapsed / time) : 1;
			float eased = easeType == EaseType.easeOutSine ? Mathf.Sin(progress * Mathf.PI / 2) : progress;
			// Forces the last eased value to exactly 1 so the tween lands on its target.
			if (progress >= 1)
			{
				eased = 1;
			}
			if (move)
			{
				transform.position = Vector3.Lerp(fromPosition, toPosition, eased);
			}
			else if (onUpdate != null)
			{
				// On the final frame "to" itself is sent rather than the interpolated value, so
				// rounding cannot leave it short.
				gameObject.SendMessage(onUpdate, progress >= 1 ? to : from + (to - from) * eased, SendMessageOptions.DontRequireReceiver);
			}
			if (progress >= 1)
			{
				// Destroy takes effect after this frame, so gameObject can still send the
				// completion message below.
				Destroy(this);
				if (onComplete != null)
				{
					gameObject.SendMessage(onComplete, SendMessageOptions.DontRequireReceiver);
				}
			}
		}
	}
}
