using System;
using System.Collections.Generic;
using com.draritec.lib.runtime;

namespace com.draritec.lib {
	/// <summary>
	/// Calls an action after a number of seconds of frame time. The runtime drives it; a call may
	/// schedule its own action again.
	/// </summary>
	public static class Delays {
		class Delayed {
			public Action action;
			public float seconds, left;
			public bool repeat, keep;
		}

		static List<Delayed> pending = new List<Delayed>();

		public static void Invoke(Action action, float seconds) {
			Invoke(action, seconds, false, false, false);
		}

		/// <param name="repeat">true: calls again every <paramref name="seconds"/> until forgotten</param>
		/// <param name="unique">true: first forgets the calls of this action still waiting</param>
		/// <param name="keepOnSceneChange">true: outlives a scene load, which drops the other calls</param>
		public static void Invoke(Action action, float seconds, bool repeat, bool unique, bool keepOnSceneChange) {
			Runtime.Init();
			if (unique) Forget(action);
			pending.Add(new Delayed { action = action, seconds = seconds, left = seconds, repeat = repeat, keep = keepOnSceneChange });
		}

		/// <summary>Drops every waiting call of an equal delegate.</summary>
		public static void Forget(Action action) {
			pending.RemoveAll(d => d.action == action);
		}

		internal static void Update(float deltaTime) {
			foreach (Delayed d in pending.ToArray()) {
				if (!pending.Contains(d)) continue;
				d.left -= deltaTime;
				if (d.left > 0f) continue;
				if (d.repeat) d.left += d.seconds;
				else pending.Remove(d);
				d.action();
			}
		}

		internal static void OnSceneChange() {
			pending.RemoveAll(d => !d.keep);
		}
	}
}
