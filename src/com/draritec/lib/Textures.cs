using System;
using System.IO;
using UnityEngine;

namespace com.draritec.lib {
	/// <summary>Loads an image file into a Texture and calls back, with null when it can't be loaded.</summary>
	public static class Textures {
		public static void LoadFromStreamingAssets(string id, Action<Texture> onLoaded) {
			Load(Path.Combine(Application.streamingAssetsPath, id), onLoaded);
		}

		public static void LoadFromPersistentStorage(string id, Action<Texture> onLoaded) {
			Load(Path.Combine(Application.persistentDataPath, id), onLoaded);
		}

		static void Load(string path, Action<Texture> onLoaded) {
			Texture2D texture = new Texture2D(2, 2);
			if (!File.Exists(path) || !texture.LoadImage(File.ReadAllBytes(path))) {
				DevPanel.Log("Textures: Cannot load " + path);
				texture = null;
			}
			onLoaded(texture);
		}
	}
}
