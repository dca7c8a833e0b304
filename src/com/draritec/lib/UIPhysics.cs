/*
 * Runs 2D physics for UI objects through shadow copies. Add builds a GameObject under a shared
 * root, moves the UI item's Rigidbody2D, supported Collider2D and TrackCollisions components onto
 * it with sizes scaled by metersPerUnit, and records the pair. After each late-update event the UI
 * item's local position and rotation are copied back from its shadow, with position divided by
 * metersPerUnit. Init must run first; Add and GetItem do nothing before it.
 */
using UnityEngine;
using System.Collections.Generic;

namespace com.draritec.lib {
	public static class UIPhysics {
		private static bool initialised = false;

		/// <summary>
		/// Scale from UI units to physics units, e.g. 0.01 maps a local position of (200, 100) to
		/// (2, 1). Set it before adding items, since positions are scaled once in Add but divided
		/// on every late update; zero would divide by zero.
		/// </summary>
		public static float metersPerUnit = 1f;
		public static GameObject root { get; private set; }
		public static List<UIPhysicsItem> items;

		public static void Init() {
			// Guarded so repeated calls keep one root, one list and one event listener.
			if (initialised) return;
			initialised = true;

			root = new GameObject("UIPhysicsRuntime");
			items = new List<UIPhysicsItem>();

			Events.Listen("events_late_update", UIPhysicsOnLateUpdate);
		}

		public static void TrackItems(GameObject startFrom) {
			// Only direct children are added; grandchildren are not walked.
			for (int i = 0; i < startFrom.transform.childCount; i++) {
				GameObject item = startFrom.transform.GetChild(i).gameObject;
				Add(item);
			}
		}

		public static void Add(GameObject uiItem) {
			if (!initialised) return;
			
			Rigidbody2D existingRigidbody2D = uiItem.GetComponent<Rigidbody2D>();
			components.TrackCollisions existingTrackCollisions = uiItem.GetComponent<components.TrackCollisions>();
			Collider2D[] existingColliders2D = uiItem.GetComponents<Collider2D>();
			// An object without any Collider2D is left untouched, including its Rigidbody2D, and
			// is not tracked.
			if (existingColliders2D.Length == 0) return;

			UIPhysicsItem item = new UIPhysicsItem();
			item.uiItem = uiItem;

			GameObject physicsItem = new GameObject(uiItem.name);
			physicsItem.transform.parent = root.transform;
			physicsItem.transform.localPosition = metersPerUnit * uiItem.transform.localPosition;
			physicsItem.transform.localRotation = uiItem.transform.localRotation;
			item.physicsItem = physicsItem;
			 
			if (existingRigidbody2D != null) {
				Rigidbody2D rigidbody2D = physicsItem.AddComponent<Rigidbody2D>();
				rigidbody2D.isKinematic = existingRigidbody2D.isKinematic;
				rigidbody2D.mass = existingRigidbody2D.mass;
				rigidbody2D.drag = existingRigidbody2D.drag;
				rigidbody2D.angularDrag = existingRigidbody2D.angularDrag;
				rigidbody2D.fixedAngle = existingRigidbody2D.fixedAngle;
				rigidbody2D.interpolation = existingRigidbody2D.interpolation;
				rigidbody2D.collisionDetectionMode = existingRigidbody2D.collisionDetectionMode;
				// The original body is copied and then destroyed so the UI object does not
				// simulate as well; Destroy takes effect at the end of the frame.
				Object.Destroy(existingRigidbody2D);
			}

			foreach (Collider2D existingCollider in existingColliders2D) {
				switch (existingCollider.GetType().FullName) {
					case "UnityEngine.BoxCollider2D":
						BoxCollider2D boxCollider2D = physicsItem.AddComponent<BoxCollider2D>();
						BoxCollider2D existingBoxCollider2D = existingCollider as BoxCollider2D;
						boxCollider2D.center = metersPerUnit * existingBoxCollider2D.center;
						boxCollider2D.size = metersPerUnit * existingBoxCollider2D.size;
						boxCollider2D.isTrigger = existingCollider.isTrigger;
						boxCollider2D.sharedMaterial = existingCollider.sharedMaterial;
						break;

					case "UnityEngine.CircleCollider2D":
						CircleCollider2D circleCollider2D = physicsItem.AddComponent<CircleCollider2D>();
						CircleCollider2D existingCircleCollider2D = existingCollider as CircleCollider2D;
						circleCollider2D.center = metersPerUnit * existingCircleCollider2D.center;
						circleCollider2D.radius = metersPerUnit * existingCircleCollider2D.radius;
						circleCollider2D.isTrigger = existingCollider.isTrigger;
						circleCollider2D.sharedMaterial = existingCollider.sharedMaterial;
						break;

					case "UnityEngine.PolygonCollider2D":
						PolygonCollider2D polygonCollider2D = physicsItem.AddComponent<PolygonCollider2D>();
						PolygonCollider2D existingPolygonCollider2D = existingCollider as PolygonCollider2D;
						polygonCollider2D.pathCount = existingPolygonCollider2D.pathCount;
						for (int a = 0; a < existingPolygonCollider2D.pathCount; a++) {
							Vector2[] path = existingPolygonCollider2D.GetPath(a);
							for (int i = 0; i < path.Length; i++) {
								// Each polygon vertex is scaled like positions, e.g. (50, 0) with
								// 0.01 becomes (0.5, 0).
								path[i] = path[i] * metersPerUnit;
							}
							polygonCollider2D.SetPath(a, path);
						}
						polygonCollider2D.isTrigger = existingCollider.isTrigger;
						polygonCollider2D.sharedMaterial = existingCollider.sharedMaterial;
						break;

					default:
						DevPanel.Log("UIPhysics.Add: Unhandled collider type " + existingCollider.GetType().FullName);
						// Unknown collider types skip the Destroy below and stay on the UI object.
						continue;
				}
				Object.Destroy(existingCollider);
			}

			if (existingTrackCollisions != null) {
				physicsItem.AddComponent<components.TrackCollisions>();
				Object.Destroy(existingTrackCollisions);
			}

			items.Add(item);
		}

		public static UIPhysicsItem GetItem(GameObject item) {
			if (!initialised) return null;
			foreach (UIPhysicsItem uiPhysicsItem in items) {
				// Either the UI object or its shadow finds the pair; the first match in list order
				// wins.
				if (uiPhysicsItem.uiItem == item) return uiPhysicsItem;
				if (uiPhysicsItem.physicsItem == item) return uiPhysicsItem;
			}
			return null;
		}

		private static void UIPhysicsOnLateUpdate() {
			foreach (UIPhysicsItem item in items) {
				// Only the shadow drives the UI object, so changes made directly to the UI
				// transform are overwritten each late update.
				item.uiItem.transform.localPosition = item.physicsItem.transform.localPosition / metersPerUnit;
				item.uiItem.transform.localRotation = item.physicsItem.transform.localRotation;
			}
		}

		public static void DestroyItem(UIPhysicsItem item) {
			// Only the shadow is destroyed; the UI object stays and stops following physics once
			// it is removed from items.
			Object.Destroy(item.physicsItem);
			items.Remove(item);
		}

		/// <summary>
		/// Removes from the front until the list is empty, since DestroyItem edits the list and a
		/// foreach over it would throw.
		/// </summary>
		public static void DestroyAllItems() {
			while (items.Count > 0) DestroyItem(items[0]);
		}
	}
}
