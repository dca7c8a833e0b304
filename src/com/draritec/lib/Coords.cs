/*
 * Converts positions between a transform's local space and world space, and between cameras and
 * UI. A world point is projected to the screen by one camera and back out by another, then can be
 * mapped into a RectTransform's local coordinates. GameObject overloads only forward their
 * transforms.
 */
using UnityEngine;

namespace com.draritec.lib {
	public class Coords {
		public Coords () { }

		public static Vector3 getLocal (GameObject holder, GameObject scope) {
			return getLocal(holder.transform, scope.transform);
		}
		
		public static Vector3 getLocal (Transform holderTx, Transform scopeTx) {
			return scopeTx.InverseTransformPoint(holderTx.position);
		}
		
		public static Vector3 getGlobal (GameObject holder) {
			return getGlobal(holder.transform);
		}
		
		public static Vector3 getGlobal (Transform holderTx) {
			return holderTx.position;
		}
		
		public static Vector3 getGlobal (Vector3 position, GameObject scope) {
			return getGlobal(position, scope.transform);
		}
		
		public static Vector3 getGlobal (Vector3 position, Transform scope) {
			return scope.TransformPoint(position);
		}
		
		public static Vector3 CameraToCamera (GameObject holder, Camera fromCamera, Camera toCamera) {
			return CameraToCamera(holder.transform, fromCamera, toCamera);
		}
		
		public static Vector3 CameraToCamera (Transform holderTx, Camera fromCamera, Camera toCamera) {
			// The screen point's z is its distance from fromCamera, and ScreenToWorldPoint reuses
			// it as the depth in front of toCamera.
			Vector3 screenPoint = fromCamera.WorldToScreenPoint(holderTx.position);
			return toCamera.ScreenToWorldPoint(screenPoint);
		}
		
		public static Vector2 CameraToUI (GameObject holder, Camera fromCamera, Camera toCamera, GameObject toUI) {
			return CameraToUI(holder.transform, fromCamera, toCamera, toUI.transform as RectTransform);
		}
		
		public static Vector2 CameraToUI (Transform holderTx, Camera fromCamera, Camera toCamera, RectTransform toUI) {
			// The GameObject overload passes null when toUI's transform is not a RectTransform,
			// which yields Vector2.zero here.
			if (toUI == null) return Vector2.zero;
			Vector3 position = CameraToCamera(holderTx, fromCamera, toCamera);
			// The point is projected again by toCamera so the rectangle conversion below works in
			// that camera's screen space.
			Vector2 screenPoint = toCamera.WorldToScreenPoint(position);
			Vector2 output;
			RectTransformUtility.ScreenPointToLocalPointInRectangle(toUI, screenPoint, toCamera, out output);
			return output;
		}
	}
}
