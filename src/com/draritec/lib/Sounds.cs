using System.Collections.Generic;
using UnityEngine;

namespace com.draritec.lib {
	/// <summary>Music by name, each on its own looping AudioSource of an object kept across scenes.</summary>
	public static class Sounds {
		static GameObject holder;
		static Dictionary<string, AudioSource> music = new Dictionary<string, AudioSource>();

		/// <summary>Loads the clip from Resources/music/name.</summary>
		public static void RegisterMusic(string name) {
			if (holder == null) {
				holder = new GameObject("Sounds");
				Object.DontDestroyOnLoad(holder);
			}
			AudioSource source = holder.AddComponent<AudioSource>();
			source.clip = Resources.Load("music/" + name) as AudioClip;
			source.loop = true;
			music[name] = source;
		}

		/// <summary>Logs each registered sound whose clip could not be loaded.</summary>
		public static void ReportErrors() {
			foreach (KeyValuePair<string, AudioSource> m in music)
				if (m.Value.clip == null) DevPanel.Log("Sounds: Cannot load music " + m.Key);
		}

		/// <summary>Plays the music, stopping any other.</summary>
		public static void Play(string name) {
			if (!music.ContainsKey(name)) {
				DevPanel.Log("Sounds.Play: Unknown sound " + name);
				return;
			}
			StopAllMusic();
			music[name].Play();
		}

		public static void PauseAll() {
			foreach (AudioSource s in music.Values) s.Pause();
		}

		public static void ResumeAll() {
			foreach (AudioSource s in music.Values) s.UnPause();
		}

		public static void StopAllMusic() {
			foreach (AudioSource s in music.Values) s.Stop();
		}
	}
}
