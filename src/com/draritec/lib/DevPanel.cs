using UnityEngine;

namespace com.draritec.lib {
	/// <summary>The developer's log panel; every line also goes to Debug.Log.</summary>
	public static class DevPanel {
		/// <summary>true: holding the settings button opens the panel.</summary>
		public static bool showOnHoldingSettingsButton = true;
		/// <summary>The part of the screen's width the panel takes, 0 to 1.</summary>
		public static float widthFraction { get; private set; }

		public static void Log(string message) {
			Debug.Log(message);
		}

		public static void SetWidthFraction(float fraction) {
			widthFraction = fraction;
		}
	}
}
