/*
 * Keeps a JSON document per id in PlayerPrefs and refreshes it from a URL. The constructor resets
 * the cache to defaultJSON when the build version changes, parses it at once, then starts a
 * request. OnUpdate polls that request on each update event, stores the reply only on success, and
 * schedules ProcessJSON to publish data through the callback.
 */
using UnityEngine;
using System;
using SimpleJSON;

namespace com.draritec.lib {
	public class Updater {
		public string id { get; private set; }
		public JSONNode data { get; private set; }
		public bool isReady { get; private set; }
		public byte[] postData;

		private WWW request;
		private Action<JSONNode> OnDataParsed;
		private float afterMinutes = 0f;
		private bool addCacheBuster = true;
		private string updateURL = string.Empty;

		public Updater(string id, string updateURL, string defaultJSON, Action<JSONNode> onDataParsed, bool addCacheBuster = true, byte[] postData = null) {
			this.id = id;
			this.OnDataParsed = onDataParsed;
			this.updateURL = updateURL;
			this.addCacheBuster = addCacheBuster;
			this.postData = postData;

			if (PlayerPrefs.GetString("UpdaterBuildVersion_" + id, string.Empty) != Build.majorMinorRevision) {
				DevPanel.Log("Updater(" + id + "): New version of app, using default data");
				PlayerPrefs.SetString("UpdaterBuildVersion_" + id, Build.majorMinorRevision);
				PlayerPrefs.SetString("UpdaterJSON_" + id, defaultJSON);
				PlayerPrefs.Save();
			}

			// The callback runs here, inside the constructor, so data and isReady are set before
			// any network reply arrives.
			ProcessJSON();

			// The random query value is appended to a local copy, so the stored updateURL never
			// accumulates cache busters; RepeatCheck does the same.
			if (addCacheBuster) updateURL = updateURL + "?r=" + Maths.RandomInt(100000, 999999);
			DevPanel.Log("Updater(" + id + "): Checking " + updateURL);
			Events.Listen("events_update", OnUpdate);
			if (postData != null) {
				request = new WWW(updateURL, postData);
			}
			else {
				request = new WWW(updateURL);
			}
		}

		public void CheckNow() {
			Delays.Forget(RepeatCheck);
			// A request counts as in flight until ProcessJSON clears it, so this starts nothing
			// while one is pending.
			if (request == null) RepeatCheck();
		}

		public void CheckRepeatedly(float afterMinutes) {
			this.afterMinutes = afterMinutes;
			Delays.Forget(RepeatCheck);
			// Minutes are converted before Delays.Invoke, e.g. 5 becomes 300; zero or less stops
			// repeating.
			if (afterMinutes > 0f) Delays.Invoke(RepeatCheck, 60f * afterMinutes, false, false, true);
		}

		private void RepeatCheck() {
			string updateURL = this.updateURL;
			if (addCacheBuster) updateURL = updateURL + "?r=" + Maths.RandomInt(100000, 999999);
			DevPanel.Log("Updater(" + id + "): Checking " + updateURL);
			Events.Listen("events_update", OnUpdate);
			if (postData != null) {
				request = new WWW(updateURL, postData);
			}
			else {
				request = new WWW(updateURL);
			}
			Delays.Forget(RepeatCheck);
			if (afterMinutes > 0f) Delays.Invoke(RepeatCheck, 60f * afterMinutes, false, false, true);
		}

		private void OnUpdate() {
			if (!request.isDone) return;
			Events.Forget("events_update", OnUpdate);

			// On error the cached JSON is left as it was, so ProcessJSON parses the previous data
			// again.
			if (!string.IsNullOrEmpty(request.error)) {
				DevPanel.Log("Updater(" + id + "): Error: " + request.error);
				DevPanel.Log("Updater(" + id + "): Using previous cached data");
			}
			else {
				PlayerPrefs.SetString("UpdaterJSON_" + id, request.text);
				PlayerPrefs.Save();
			}
			Delays.Invoke(ProcessJSON, 1f);
		}

		private void ProcessJSON() {
			try {
				data = SimpleJSON.JSON.Parse(PlayerPrefs.GetString("UpdaterJSON_" + id));
			}
			catch (Exception x) {
				DevPanel.Log("Updater(" + id + "): Parse error in JSON (" + x.Message + ")");
				// Unparseable cache falls back to an empty object, so callers still receive a
				// node.
				data = SimpleJSON.JSON.Parse("{}");
			}
			isReady = true;
			request = null;
			if (OnDataParsed != null) OnDataParsed(data);
		}
	}
}
