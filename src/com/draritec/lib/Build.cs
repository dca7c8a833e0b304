using System.IO;
using System.Reflection;
using UnityEngine;

namespace com.draritec.lib {
	/// <summary>What the build says of itself, from the values in the game's project file.</summary>
	public static class Build {
		static Assembly assembly = typeof(Build).Assembly;

		public static string bundleID { get { return Meta("BundleID"); } }
		public static string version { get { return assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>().InformationalVersion; } }
		public static string majorMinorRevision { get { return assembly.GetName().Version.ToString(3); } }
		public static string datetime { get { return Meta("BuildDateTime"); } }
		public static string developerID { get { return Meta("DeveloperID"); } }

		public static bool StreamingAssetExists(string id) {
			return File.Exists(Path.Combine(Application.streamingAssetsPath, id));
		}

		static string Meta(string key) {
			foreach (AssemblyMetadataAttribute a in assembly.GetCustomAttributes<AssemblyMetadataAttribute>())
				if (a.Key == key) return a.Value;
			// An absent key gives an empty string rather than null.
			return "";
		}
	}
}
