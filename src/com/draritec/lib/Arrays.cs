/*
 * Static array helpers that join two arrays into a new one, shuffle an array in place, or pick one
 * element, drawing indices from Maths.RandomInt.
 */
using System;

namespace com.draritec.lib {
	public class Arrays {
		public Arrays () { }

		public static T[] Concat<T>(T[] a, T[] b) {
            if (a == null) throw new ArgumentNullException("a");
			if (b == null) throw new ArgumentNullException("b");
			
            T[] z = new T[a.Length + b.Length];
			Array.Copy(a, 0, z, 0, a.Length);
			Array.Copy(b, 0, z, a.Length, b.Length);
			
            return z;
		}
		
		public static void Shuffle<T> (T[] array) {
			int n = array.Length;
			while (n > 1) {
				// Each pass shrinks n first, then swaps slot n with a slot k picked by RandomInt,
				// so arrays of length 0 or 1 are left untouched.
				int k = Maths.RandomInt(0, --n);
				T temp = array[n];
				array[n] = array[k];
				array[k] = temp;
			}
		}

		public static T RandomElement<T>(T[] array) {
			int n = Maths.RandomInt(0, array.Length - 1);
			return array[n];
		}
	}
}
