/*
 * Register must run before the first LoadScene. The Game builder keeps the map lines, so every
 * load of Game rebuilds the same board from them. Main then passes console lines to Run until
 * input ends or the game quits. Time moves on only through EngineHost.Step, so nothing in the game
 * advances between commands. Show reads the objects that Sounds and Game create and the private
 * state of each Person.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using com.draritec.lib;

/// <summary>
/// Does the host's part for the game on the engine stand-in: builds the scenes, runs frames at 60 a
/// second and turns typed commands into touches, keys, clicks and pause/resume.
/// </summary>
public static class Player {
	/// <summary>
	/// Letter i stands for names[i], so e is earth and h is hut. Show maps tile names back to
	/// letters through the same two lists.
	/// </summary>
	public const string legend = "ewrpbfojskuh";
	static string[] names = { "earth", "water", "rock", "spawner", "flowerblue", "flowerred", "forrest", "jungle", "sand", "skull", "sunflower", "hut" };

	public static void Main(string[] args) {
		Register(File.ReadAllLines(args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "map.txt")));
		EngineHost.LoadScene("Intro");
		Wait(0.1f);
		string line;
		while (!EngineHost.quit && (line = Console.ReadLine()) != null) Run(line);
	}

	/// <summary>map: 20 lines of 32 letters of the legend, the first line the top row (y = 19).</summary>
	public static void Register(string[] map) {
		EngineHost.RegisterScene("Intro", () => {
			new GameObject("Init").AddComponent<Init>();
			new GameObject("Intro").AddComponent<Intro>();
			GameObject play = new GameObject("Play");
			play.AddComponent<ButtonComponent>();
			play.transform.SetParent(new GameObject("Canvas").transform, false);
			AddCamera();
		});
		EngineHost.RegisterScene("Game", () => {
			GameObject game = new GameObject("Game");
			game.AddComponent<Game>();
			GameObject level = new GameObject("Level");
			level.transform.SetParent(game.transform, false);
			new GameObject("Overlay").transform.SetParent(game.transform, false);
			new GameObject("Misc").transform.SetParent(game.transform, false);
			for (int y = 0; y < Game.height; y++) {
				for (int x = 0; x < Game.width; x++) {
					// The first map line is the top row, so y = 0 reads the last of the 20 lines.
					// A line shorter than Game.width throws.
					char letter = map[Game.height - 1 - y][x];
					// A letter outside the legend becomes the name itself, and its prefab is
					// looked up under that letter.
					string name = legend.Contains(letter) ? names[legend.IndexOf(letter)] : letter.ToString();
					GameObject prefab = Resources.Load("blocks/" + name) as GameObject;
					GameObject tile = prefab != null ? (GameObject)UnityEngine.Object.Instantiate(prefab) : new GameObject();
					tile.name = name;
					tile.transform.SetParent(level.transform, false);
					tile.transform.localPosition = new Vector3(x * Game.blockWidth, y * Game.blockWidth, 0);
				}
			}
			AddCamera();
		});
	}

	static void AddCamera() {
		GameObject camera = new GameObject("Main Camera");
		// An orthographicSize of 240 shows 480 units over the 720-pixel screen height, which is
		// 1.5 pixels a unit.
		camera.AddComponent<Camera>().orthographicSize = 240;
		camera.transform.localPosition = new Vector3(352, 198, -10);
	}

	public static void Wait(float seconds) {
		// Rounds seconds × 60 to whole frames: 0.1 gives 6 and 2/60 gives 2.
		for (int i = 0; i < Math.Round(seconds * 60); i++) EngineHost.Step(1f / 60);
	}

	public static void Run(string line) {
		string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		switch (w.Length == 0 ? "" : w[0]) {
		case "tap":
			Vector2 centre = new Vector2(Screen.width / 2, Screen.height / 2);
			EngineHost.Touch(0, TouchPhase.Began, centre);
			EngineHost.Step(1f / 60);
			EngineHost.Touch(0, TouchPhase.Ended, centre);
			Wait(2f / 60);		// The frame of the tap, and one for a scene it loads to start
			break;
		case "drag":
			int x = int.Parse(w[1]), y = int.Parse(w[2]);
			int dx = w[3] == "left" ? -1 : w[3] == "right" ? 1 : 0, dy = w[3] == "down" ? -1 : w[3] == "up" ? 1 : 0;
			// step is a quarter of the way from the tile's centre to its neighbour's. A direction
			// word other than the four gives (0, 0), which is a drag in place.
			Vector2 from = TileOnScreen(x, y), step = (TileOnScreen(x + dx, y + dy) - from) / 4;
			EngineHost.Touch(0, TouchPhase.Began, from);
			EngineHost.Step(1f / 60);
			for (int i = 1; i <= 5; i++) {
				// Four Moved touches reach 1/4 to 4/4 of the way, then Ended repeats the full
				// distance. With the Began frame, a drag takes six frames.
				EngineHost.Touch(0, i < 5 ? TouchPhase.Moved : TouchPhase.Ended, from + step * Math.Min(i, 4));
				EngineHost.Step(1f / 60);
			}
			break;
		// Invariant culture, so 0.5 parses the same under any locale.
		case "wait": Wait(float.Parse(w[1], System.Globalization.CultureInfo.InvariantCulture)); break;
		case "back": EngineHost.Key(KeyCode.Escape); EngineHost.Step(1f / 60); break;
		case "pause": EngineHost.Pause(true); break;
		case "resume": EngineHost.Pause(false); break;
		case "click": GameObject.Find(w[1]).GetComponent<ButtonComponent>().OnClick(); EngineHost.Step(1f / 60); break;
		case "show": Console.Write(Show()); break;
		default: Console.WriteLine("commands: tap | drag X Y left|right|up|down | wait SECONDS | back | pause | resume | click NAME | show"); break;
		}
	}

	static Vector2 TileOnScreen(int x, int y) {
		Vector2 centre = new Vector2(x * Game.blockWidth, y * Game.blockWidth) + Game.halfBlock;
		// The tile's centre in the Level object's space goes to world and then to screen through
		// the main camera.
		return Camera.main.WorldToScreenPoint(Game.inst.level.transform.TransformPoint(centre));
	}

	/// <summary>
	/// The board, a letter a tile (capital: showing decay, #: collapsing), the music and the walkers.
	/// </summary>
	public static string Show() {
		string text = "scene " + EngineHost.scene + ", music:";
		// Needs the Sounds object. A track counts as paused when it is not playing and its time is
		// above 0.
		foreach (AudioSource s in GameObject.Find("Sounds").GetComponents<AudioSource>())
			if (s.isPlaying || s.time > 0) text += " " + s.clip.name + (s.isPlaying ? " playing" : " paused");
		text += "\n";
		if (EngineHost.scene != "Game") return text;
		for (int y = Game.height - 1; y >= 0; y--) {
			text += y.ToString().PadLeft(2) + " ";
			for (int x = 0; x < Game.width; x++) {
				Block b = Game.inst.blocks[x, y];
				// Each tile's name must be in names; otherwise IndexOf gives -1 and indexing
				// legend throws.
				char letter = b.tile == Block.BlockType.unknown ? '?' : legend[names.ToList().IndexOf(b.tile.ToString())];
				// Collapsing takes priority over decay, and an unhealthy tile shows its letter in
				// capitals.
				text += b.collapsing ? '#' : b.healthy ? letter : char.ToUpper(letter);
			}
			text += "\n";
		}
		foreach (GameObject o in Game.inst.level.Children()) {
			Person p = o.GetComponent<Person>();
			if (p == null) continue;
			Vector3 at = o.transform.localPosition;
			text += "walker at " + (int)Math.Floor(at.x / Game.blockWidth) + "," + ((int)Math.Floor(at.y / Game.blockWidth) + 1) + " tribe " + p.tribe + " " + State(p) + "\n";
		}
		return text;
	}

	public static string State(Person p) {
		if (p.gameObject.FindChild("dying" + p.tribe).activeSelf) return "drowning";
		if (p.gameObject.FindChild("flying" + p.tribe).activeSelf) return "falling";
		// Reads the private murderous field by reflection. The dying and flying children must
		// exist, since FindChild returns null otherwise.
		return (bool)typeof(Person).GetField("murderous", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(p) ? "murderous" : "walking";
	}
}
