// Stand-in for the HOTween tweening package (Holoville.HOTween), not the package itself: tweens a
// Vector3 property or field by name, each frame of the engine stand-in, then calls back.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Holoville.HOTween {
	public enum EaseType { Linear, EaseOutCirc }

	public class TweenParms {
		internal string property;
		internal Vector3 to;
		internal EaseType ease;
		internal Action onComplete;

		public TweenParms Prop(string name, Vector3 value) {
			// A second Prop call replaces the first here, while HOTween itself tweens every
			// property added.
			property = name;
			to = value;
			return this;
		}
		public TweenParms Ease(EaseType ease) {
			this.ease = ease;
			return this;
		}
		public TweenParms OnComplete(Action callback) {
			onComplete = callback;
			return this;
		}
	}

	public static class HOTween {
		class Tween {
			public object target;
			public TweenParms parms;
			public Vector3 from;
			public float duration, elapsed;
		}

		class Driver : MonoBehaviour {
			void Update() {
				foreach (Tween t in tweens.ToArray()) {
					// A tween dies with its target.
					if (t.target is UnityEngine.Object && (UnityEngine.Object)t.target == null) {
						tweens.Remove(t);
						continue;
					}
					t.elapsed += Time.deltaTime;
					float f = Math.Min(1f, t.elapsed / t.duration);
					if (t.parms.ease == EaseType.EaseOutCirc) f = (float)Math.Sqrt(1 - (f - 1) * (f - 1));
					Set(t.target, t.parms.property, t.from + (t.parms.to - t.from) * f);
					if (t.elapsed < t.duration) continue;
					tweens.Remove(t);
					if (t.parms.onComplete != null) t.parms.onComplete();
				}
			}
		}

		static List<Tween> tweens = new List<Tween>();
		static Driver driver;

		/// <summary>
		/// Returns nothing, while HOTween.To returns the Tweener it starts.
		/// </summary>
		public static void To(object target, float duration, TweenParms parms) {
			if (driver == null) {
				driver = new GameObject("HOTween").AddComponent<Driver>();
				UnityEngine.Object.DontDestroyOnLoad(driver);
			}
			tweens.Add(new Tween { target = target, parms = parms, duration = duration, from = (Vector3)Get(target, parms.property) });
		}

		static object Get(object target, string name) {
			PropertyInfo p = target.GetType().GetProperty(name);
			return p != null ? p.GetValue(target) : target.GetType().GetField(name).GetValue(target);
		}

		static void Set(object target, string name, Vector3 value) {
			PropertyInfo p = target.GetType().GetProperty(name);
			if (p != null) p.SetValue(target, value);
			else target.GetType().GetField(name).SetValue(target, value);
		}
	}
}
