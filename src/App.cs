using UnityEngine;

using com.draritec.lib;
using com.draritec.lib.runtime;

// Used to store a few global properties
public class App {

	public App() {
	}

	/// <summary>
	/// Created lazily on first access of inst, which also runs Initialise exactly once.
	/// </summary>
	static private App _inst = null;
	static public App inst {
		get {
			if (_inst == null) {
				_inst = new App();
				_inst.Initialise();
			}
			return _inst;
		}
	}

	/// <summary>
	/// Empty on purpose: calling it through App.inst is enough to create the singleton and run its
	/// setup.
	/// </summary>
	public void create() {
	}

	// Handy public references
	public GameObject canvas { get; private set; }

//-----
// Setup

	void Initialise() {
		Touches.Init();
		InitSounds();
		DevPanel.Log(Build.bundleID + " " + Build.version);
		DevPanel.Log("Built: " + Build.datetime + " (" + Build.developerID + ")");
		DevPanel.showOnHoldingSettingsButton = false;
		DevPanel.SetWidthFraction(1.0f);
		Events.Listen("events_app_pause", OnPause);
		Events.Listen("events_app_resume", OnResume);
	}

//-----
// State

	public void StartApp() {
		Application.targetFrameRate = 60;
		ButtonComponent.DefaultClickHandler = DefaultClickHandler;
		canvas = GameObjects.FindAnywhere("Canvas");
	}

//-----
// App State Handlers

	void OnPause() {
		Sounds.PauseAll();
	}

	void OnResume() {
		Sounds.ResumeAll();
	}

//-----
// Click Handler

	void DefaultClickHandler(GameObject button) {
		Native.Buzz();		// Buzz for all buttons (unless they use a different click handler)
	}

//-----
// Sounds

	void InitSounds() {
		Sounds.RegisterMusic("game");
		Sounds.RegisterMusic("intro");
		Sounds.ReportErrors();
	}
}
