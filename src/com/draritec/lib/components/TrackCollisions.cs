/*
 * Adds an object when a 2D trigger contact with it begins, unless it is already listed, and
 * removes it when that contact ends.
 */
using System.Collections.Generic;
using UnityEngine;

namespace com.draritec.lib.components {
	/// <summary>Keeps the objects that its object is touching now.</summary>
	public class TrackCollisions : MonoBehaviour {
		public List<GameObject> collisions = new List<GameObject>();

		void OnTriggerEnter2D(Collider2D other) {
			if (!collisions.Contains(other.gameObject)) collisions.Add(other.gameObject);
		}

		void OnTriggerExit2D(Collider2D other) {
			collisions.Remove(other.gameObject);
		}
	}
}
