using System.Collections.Generic;
using UnityEngine;
using com.draritec.lib.runtime;

namespace com.draritec.lib {
	/// <summary>One touch of this frame, copied so that callers may move it.</summary>
	public class TouchClone {
		public int fingerID;
		public TouchPhase phase;
		public Vector2 position;
	}

	/// <summary>
	/// This frame's touches. A touch that ends close to where it began, soon after, sends event_tap;
	/// the back key sends events_ui_back.
	/// </summary>
	public static class Touches {
		public static float tapSeconds = 0.5f;
		public static float tapDistance = 20f;		// In screen pixels
		public static List<TouchClone> touches = new List<TouchClone>();
		static Dictionary<int, Vector2> startPositions = new Dictionary<int, Vector2>();
		static Dictionary<int, float> startTimes = new Dictionary<int, float>();

		public static void Init() {
			Runtime.Init();
		}

		/// <summary>Called by the runtime once a frame.</summary>
		internal static void Update() {
			bool tapped = false;
			touches = new List<TouchClone>();
			foreach (Touch t in Input.touches) {
				touches.Add(new TouchClone { fingerID = t.fingerId, phase = t.phase, position = t.position });
				if (t.phase == TouchPhase.Began) {
					startPositions[t.fingerId] = t.position;
					startTimes[t.fingerId] = Time.time;
				}
				if (t.phase == TouchPhase.Ended && startTimes.ContainsKey(t.fingerId))
					tapped |= Time.time - startTimes[t.fingerId] <= tapSeconds && (t.position - startPositions[t.fingerId]).magnitude <= tapDistance;
			}
			if (tapped) Events.Send("event_tap");
			if (Input.GetKeyDown(KeyCode.Escape)) Events.Send("events_ui_back");
		}
	}
}
