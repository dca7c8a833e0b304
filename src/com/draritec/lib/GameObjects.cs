using System.Collections.Generic;
using UnityEngine;

namespace com.draritec.lib {
	public static class GameObjects {
		/// <summary>An active object of that name anywhere in the scene.</summary>
		public static GameObject FindAnywhere(string name) {
			return GameObject.Find(name);
		}

		/// <summary>A descendant of parent, active or not, by name.</summary>
		public static GameObject FindNested(GameObject parent, string name) {
			foreach (GameObject o in parent.AllChildren())
				if (o.name == name) return o;
			return null;
		}

		/// <summary>A child, active or not, by name.</summary>
		/// <param name="deep">true: looks through all descendants, not only the direct children</param>
		public static GameObject FindChild(this GameObject parent, string name, bool deep = false) {
			if (deep) return FindNested(parent, name);
			foreach (GameObject o in parent.Children())
				if (o.name == name) return o;
			return null;
		}

		/// <summary>A copy of the list of direct children, so callers may change them while walking it.</summary>
		public static List<GameObject> Children(this GameObject parent) {
			List<GameObject> children = new List<GameObject>();
			for (int i = 0; i < parent.transform.childCount; i++)
				children.Add(parent.transform.GetChild(i).gameObject);
			return children;
		}

		/// <summary>All descendants, depth first, in a new list.</summary>
		public static List<GameObject> AllChildren(this GameObject parent) {
			List<GameObject> all = new List<GameObject>();
			foreach (GameObject o in parent.Children()) {
				all.Add(o);
				all.AddRange(o.AllChildren());
			}
			return all;
		}
	}
}
