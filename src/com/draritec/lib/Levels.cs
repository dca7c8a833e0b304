using System.Collections.Generic;

namespace com.draritec.lib {
	/// <summary>The levels in order; each level's idx is its place in all.</summary>
	public static class Levels {
		public static List<Level> all = new List<Level>();
		/// <summary>Put before each level's PlayerPrefs keys.</summary>
		public static string savePrefix = "Levels_";

		public static Level Next(Level level) {
			return level.idx + 1 < all.Count ? all[level.idx + 1] : null;
		}

		public static Level Prev(Level level) {
			return level.idx > 0 ? all[level.idx - 1] : null;
		}
	}
}
