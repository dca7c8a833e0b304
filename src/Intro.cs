/*
 * Runs the title scene: plays intro music and waits for a tap to load Game or a back event to
 * quit; CleanUp stops music and drops both listeners first.
 */
using UnityEngine;
using com.draritec.lib;

public class Intro : MonoBehaviour {

	void Start() {
		Events.Send("transition_post_scene_change");
		Events.Listen("event_tap", OnStart, false);
		Events.Listen("events_ui_back", OnQuit,  false);
		Sounds.Play("intro");
	}

	void OnStart() {
		CleanUp();
		Application.LoadLevel("Game");
	}

	void OnQuit() {
		CleanUp();
		Application.Quit();
	}

	void CleanUp() {
		Sounds.StopAllMusic();
		Events.Forget("event_tap", OnStart);
		Events.Forget("events_ui_back", OnQuit);
		Events.Send("transition_start");
		Events.Send("transition_pre_scene_change");
	}
}
