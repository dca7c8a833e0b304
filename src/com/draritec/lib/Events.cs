using System;
using System.Collections.Generic;
using com.draritec.lib.runtime;

namespace com.draritec.lib {
	/// <summary>
	/// Named events without arguments. A send walks a copy of the handlers, so a handler may forget
	/// itself (or others, which are then skipped) while it runs.
	/// </summary>
	public static class Events {
		class Listener {
			public Action action;
			public bool once;
		}

		static Dictionary<string, List<Listener>> listeners = new Dictionary<string, List<Listener>>();

		public static void Listen(string name, Action action) {
			Listen(name, action, false);
		}

		/// <param name="once">true: the handler is forgotten after its first call</param>
		public static void Listen(string name, Action action, bool once) {
			Runtime.Init();
			if (!listeners.ContainsKey(name)) listeners[name] = new List<Listener>();
			listeners[name].Add(new Listener { action = action, once = once });
		}

		/// <summary>Matches equal delegates: the same method on the same object.</summary>
		public static void Forget(string name, Action action) {
			if (listeners.ContainsKey(name)) listeners[name].RemoveAll(l => l.action == action);
		}

		public static void Send(string name) {
			if (!listeners.ContainsKey(name)) return;
			List<Listener> current = listeners[name];
			foreach (Listener l in current.ToArray()) {
				if (!current.Contains(l)) continue;
				if (l.once) current.Remove(l);
				l.action();
			}
		}
	}
}
