using UnityEngine;

using com.draritec.lib;

public class Init : MonoBehaviour {

	// Use this for initialization
	void Start () {
		// Accessing App.inst here runs the one-time App setup.
		App.inst.create ();
		App.inst.StartApp ();
	}
}
