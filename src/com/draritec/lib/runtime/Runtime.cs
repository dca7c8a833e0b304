using UnityEngine;

namespace com.draritec.lib.runtime {
	/// <summary>
	/// The library's one object kept across scenes. Each frame it reads the touches, runs the delays
	/// that are due and sends events_update, then events_late_update; it passes the application's
	/// pause and resume on as events_app_pause and events_app_resume.
	/// </summary>
	public class Runtime : MonoBehaviour {
		static Runtime inst;

		public static void Init() {
			if (inst != null) return;
			GameObject holder = new GameObject("DraritecRuntime");
			DontDestroyOnLoad(holder);
			inst = holder.AddComponent<Runtime>();
		}

		void Update() {
			Touches.Update();
			Delays.Update(Time.deltaTime);
			Events.Send("events_update");
		}

		void LateUpdate() {
			Events.Send("events_late_update");
		}

		void OnApplicationPause(bool paused) {
			Events.Send(paused ? "events_app_pause" : "events_app_resume");
		}

		void OnLevelWasLoaded(int level) {
			Delays.OnSceneChange();
		}
	}
}
