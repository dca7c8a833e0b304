using UnityEngine;

namespace com.draritec.lib {
	public static class Maths {
		static System.Random random = new System.Random();

		public static float RandomFloat(float min, float max) {
			return min + (float)random.NextDouble() * (max - min);
		}

		/// <summary>Includes max.</summary>
		public static int RandomInt(int min, int max) {
			return random.Next(min, max + 1);
		}

		/// <summary>True with the chance given, 0 to 1.</summary>
		public static bool RandomChance(float chance) {
			return random.NextDouble() < chance;
		}

		/// <summary>x and y each drawn from min to max.</summary>
		public static Vector2 RandomFloats2(float min, float max) {
			return new Vector2(RandomFloat(min, max), RandomFloat(min, max));
		}
	}
}
