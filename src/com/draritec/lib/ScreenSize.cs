using UnityEngine;

namespace com.draritec.lib {
	public static class ScreenSize {
		/// <summary>The content's size scaled to fit inside width × height, keeping its proportions.</summary>
		/// <param name="enlarge">false: content smaller than the box keeps its own size</param>
		public static Vector2 BestFitSize(float width, float height, float contentWidth, float contentHeight, bool enlarge) {
			float scale = Mathf.Min(width / contentWidth, height / contentHeight);
			if (!enlarge && scale > 1f) scale = 1f;
			return new Vector2(contentWidth * scale, contentHeight * scale);
		}
	}
}
