/*
 * Colour helpers that tint every renderer under a GameObject and build Unity Colors from hex
 * strings or 0–255 channels scaled into the 0–1 range.
 */
using UnityEngine;

namespace com.draritec.lib {
	public class Colours {
		public Colours () { }

		public static void change (GameObject item, Color colour) {
			Component[] renderers = item.GetComponentsInChildren(typeof(Renderer));
			Renderer rend;
			foreach (var rendererComponent in renderers) {
				rend = (Renderer)rendererComponent;
				// Reading material gives each renderer its own instance, so the shared material is
				// left alone; GetComponentsInChildren also includes item itself.
				rend.material.color = colour;
			}
		}
		
		public static Color fromHex (string hex) {
			// Prefixes are stripped only from strings longer than six characters, e.g. "#FF8000"
			// becomes "FF8000", giving 255, 128, 0 and Color(1, 0.502, 0); any other final length
			// returns Color.red.
			if (hex.Length > 6) {
				if (hex.Substring(0, 2) == "0x") {
				  hex = hex.Substring(2);
				}
				if (hex.Substring(0, 1) == "#") {
				  hex = hex.Substring(1);
				}
			}
			if (hex.Length != 6) return Color.red;
			
			string r = hex.Substring(0, 2);
			string g = hex.Substring(2, 2);
			string b = hex.Substring(4, 2);
	
			int ri = int.Parse(r, System.Globalization.NumberStyles.HexNumber);
			int gi = int.Parse(g, System.Globalization.NumberStyles.HexNumber);
			int bi = int.Parse(b, System.Globalization.NumberStyles.HexNumber);
	
			return fromRGB(ri, gi, bi);
		}
		
		public static Color fromRGB (int r, int g, int b) {
			return new Color(r / 255f, g / 255f, b / 255f);
		}
		
		public static Color fromRGBA (int r, int g, int b, int a) {
			return new Color(r / 255f, g / 255f, b / 255f, a / 255f);
		}
	}
}
