/*
 * Buzz passes straight on to the engine's Handheld.Vibrate.
 */
using UnityEngine;

namespace com.draritec.lib {
	public static class Native {
		public static void Buzz() {
			Handheld.Vibrate();
		}
	}
}
