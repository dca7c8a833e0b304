using UnityEngine;

namespace com.draritec.lib {
	/// <summary>A UI item and its copy in the physics hierarchy.</summary>
	public class UIPhysicsItem {
		public GameObject uiItem;
		public GameObject physicsItem;
	}
}
