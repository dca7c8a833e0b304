using System;
using UnityEngine;

namespace com.draritec.lib {
	/// <summary>On a button: a click calls the button's own handler, else the default one.</summary>
	public class ButtonComponent : MonoBehaviour {
		public static Action<GameObject> DefaultClickHandler;
		public Action<GameObject> ClickHandler;

		/// <summary>Wired to the button's click.</summary>
		public void OnClick() {
			Action<GameObject> handler = ClickHandler ?? DefaultClickHandler;
			if (handler != null) handler(gameObject);
		}
	}
}
