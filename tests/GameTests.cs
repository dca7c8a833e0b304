/*
 * xUnit tests that drive the game through a scripted Player and a simulated EngineHost, then
 * inspect blocks, people, sounds and scenes. Map builds a grid of tile letters that ToIntro
 * registers before the Intro scene loads. ToGame then taps into the Game scene, and Play waits
 * briefly afterwards. Tests that must change objects before the game's Start runs call ToGame
 * instead of Play. Private members such as CombineBlocks and Person fields are reached by
 * reflection so rules and states can be set and checked directly.
 */
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using com.draritec.lib;
using Xunit;
using Type = Block.BlockType;

public class GameTests {
	static Block At(int x, int y) { return Game.inst.blocks[x, y]; }
	/// <summary>
	/// Converts a cell to a local position at its middle: each grid step is Game.blockWidth, offset
	/// by Game.halfBlock, with z left at 0.
	/// </summary>
	static Vector3 Centre(int x, int y) { return new Vector2(x * Game.blockWidth, y * Game.blockWidth) + Game.halfBlock; }
	/// <summary>
	/// Picks the first AudioSource on the "Sounds" object whose clip has this name; First throws if
	/// there is none, so a missing clip fails the test.
	/// </summary>
	static AudioSource Music(string name) { return GameObject.Find("Sounds").GetComponents<AudioSource>().First(s => s.clip != null && s.clip.name == name); }

	/// <summary>A map of earth with the tiles given as "x,y,letter".</summary>
	static string[] Map(params string[] tiles) {
		// Every cell starts as 'e' (earth), giving Game.height rows of Game.width characters.
		char[][] rows = Enumerable.Range(0, Game.height).Select(i => new string('e', Game.width).ToCharArray()).ToArray();
		foreach (string[] t in tiles.Select(t => t.Split(',')))
			rows[Game.height - 1 - int.Parse(t[1])][int.Parse(t[0])] = t[2][0];
		return rows.Select(r => new string(r)).ToArray();
	}

	static void ToIntro(string[] map) {
		Player.Register(map);
		Setup.Leave();
		EngineHost.LoadScene("Intro");
		Player.Wait(0.05f);
	}

	/// <summary>Taps into the game: its scene is built, its Start not yet run.</summary>
	static void ToGame(string[] map) {
		ToIntro(map);
		// A touch that begins and ends at the origin, each half followed by one 1/60 s step, acts
		// as a tap.
		EngineHost.Touch(0, TouchPhase.Began, Vector2.zero);
		EngineHost.Step(1f / 60);
		EngineHost.Touch(0, TouchPhase.Ended, Vector2.zero);
		EngineHost.Step(1f / 60);
	}

	static void Play(string[] map) {
		ToGame(map);
		// The extra wait lets the game's Start run, so the board is ready.
		Player.Wait(0.05f);
	}

	static GameObject AddPerson(int x, int y) {
		GameObject person = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("sprites/person"));
		// Passing false keeps the prefab's local layout, so the next line positions it relative to
		// the level.
		person.transform.SetParent(Game.inst.level.transform, false);
		person.transform.localPosition = Centre(x, y);
		return person;
	}

	/// <summary>
	/// Returns null if no private instance field has this name, and GetValue or SetValue on that
	/// null then throws.
	/// </summary>
	static FieldInfo PersonField(string name) { return typeof(Person).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance); }

	[Fact]
	public void AppStartsOnceWithBuildInfoMusicAndClickHandler() {
		// Setup.Log returns the log written while the action runs, so only the missing music
		// report is captured in this string.
		string missing = Setup.Log(() => {
			ToIntro(Map());
			Sounds.RegisterMusic("missing");
			Sounds.ReportErrors();
		});
		Assert.Contains(Build.bundleID + " " + Build.version, Setup.log.ToString());
		// The "Built: " line must appear exactly once, which shows the app started only once.
		Assert.Single(Setup.log.ToString().Split('\n'), l => l.StartsWith("Built: "));
		Assert.Contains("Cannot load music missing", missing);
		Assert.NotNull(Music("game"));
		Assert.Equal(60, Application.targetFrameRate);
		Assert.Same(GameObject.Find("Canvas"), App.inst.canvas);
		Assert.NotNull(ButtonComponent.DefaultClickHandler);
	}

	[Fact]
	public void IntroPlaysMusicTapStartsTheGameBackQuits() {
		ToIntro(Map());
		Assert.True(Music("intro").isPlaying);
		Player.Run("tap");
		Player.Wait(0.05f);
		Assert.Equal("Game", EngineHost.scene);
		Assert.False(Music("intro").isPlaying);
		Player.Run("back");
		Player.Wait(0.05f);
		Assert.Equal("Intro", EngineHost.scene);
		Player.Run("back");
		Assert.True(EngineHost.quit);
	}

	[Fact]
	public void BoardFillsTheGridInDrawingOrderAndLogsUnknownTiles() {
		// 'n' is not a known letter, so it is logged and its cell stays unknown; (31,19) is the
		// far corner.
		string log = Setup.Log(() => Play(Map("4,3,n", "0,0,r", "31,19,h", "5,5,j")));
		Assert.Contains("Unhandled tile n at 4,3", log);
		Assert.Equal(Type.rock, At(0, 0).tile);
		Assert.Equal(Type.hut, At(31, 19).tile);
		Assert.Equal(Type.jungle, At(5, 5).tile);
		Assert.Equal(Type.unknown, At(4, 3).tile);
		Assert.Equal(0, At(0, 0).block.FindChild("healthy").GetComponent<SpriteRenderer>().sortingOrder);
		Assert.Equal(-639, At(31, 19).block.FindChild("healthy").GetComponent<SpriteRenderer>().sortingOrder);
		Player.Run("back");
		Assert.Equal("Intro", EngineHost.scene);
	}

	[Fact]
	public void SecondTileOnACellReplacesWaterOnly() {
		// ToGame is used so the two extra prefabs are placed on the water cell before the board is
		// filled.
		ToGame(Map("0,0,w"));
		GameObject level = GameObject.Find("Level");
		foreach (string name in new[] { "earth", "rock" }) {
			GameObject extra = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("blocks/" + name));
			extra.name = name;
			extra.transform.SetParent(level.transform, false);
			extra.transform.localPosition = Vector3.zero;
		}
		Player.Wait(0.05f);
		Assert.Equal(Type.earth, At(0, 0).tile);
		// The child count matching the grid size shows the extra objects were not left in the
		// level beside the cell blocks.
		Assert.Equal(Game.width * Game.height, level.transform.childCount);
	}

	[Fact]
	public void TilesDecayCollapseToEarthThenWater() {
		Play(Map("0,0,p", "1,0,h", "28,0,r", "29,0,k", "30,0,o"));
		Block far = At(31, 19);
		// The far corner is plain earth. At about 11.5 s it shows decay, at 20.5 s it is
		// collapsing, and 1.2 s later it is water. The special tiles on the bottom row stay at
		// full health throughout.
		Player.Wait(11.5f);
		Assert.False(far.healthy);
		Assert.True(far.block.FindChild("decay").activeSelf);
		Player.Wait(9f);
		Assert.True(far.collapsing);
		Assert.Equal(Type.earth, far.tile);
		Assert.True(far.block.FindChild("collapse").activeSelf);
		Player.Wait(1.2f);
		Assert.Equal(Type.water, far.tile);
		Assert.False(far.collapsing);
		foreach (Block b in new[] { At(0, 0), At(1, 0), At(28, 0), At(29, 0), At(30, 0) }) {
			Assert.True(b.healthy);
			Assert.Equal(b.maxHealth, b.health);
		}
	}

	[Fact]
	public void DecayThresholdsFollowMaxHealthAndCollapsingStopsDecay() {
		Play(Map());
		// Tile, ticks until it shows decay, ticks until it collapses (0: never)
		foreach (var (tile, unhealthyAfter, collapseAfter) in new[] { (Type.earth, 11, 20), (Type.flowerblue, 14, 20), (Type.jungle, 6, 20), (Type.sand, 16, 20), (Type.water, 11, 0) }) {
			// The same block is reused for each tile, so these checks only pass if SetTile
			// restores health and clears collapsing.
			Block b = At(10, 10);
			b.SetTile(tile);
			for (int tick = 1; tick <= 21; tick++) {
				b.Process();
				// Example for earth: ticks 1–10 are healthy, 11–19 unhealthy, and 20–21 healthy
				// again because collapsing counts as healthy. Water turns unhealthy at tick 11 and
				// never collapses.
				Assert.Equal(tick < unhealthyAfter || tick >= collapseAfter && collapseAfter > 0, b.healthy);
				Assert.Equal(collapseAfter > 0 && tick >= collapseAfter, b.collapsing);
			}
		}
	}

	[Fact]
	public void DraggingAHealthyTileOntoWaterMakesEarth() {
		Play(Map("5,5,w"));
		// Dragging (4,5) right onto water turns the water into earth and leaves both cells
		// unhealthy.
		Player.Run("drag 4 5 right");
		Assert.Equal(Type.earth, At(5, 5).tile);
		Assert.False(At(4, 5).healthy);
		Assert.False(At(5, 5).healthy);
		Assert.Null(Game.inst.overlay.FindChild("cursor(Clone)"));
	}

	[Fact]
	public void CombineRulesAndCollapsingTilesStayApart() {
		Play(Map());
		MethodInfo combine = typeof(Game).GetMethod("CombineBlocks", BindingFlags.NonPublic | BindingFlags.Instance);
		Block a = At(10, 10), b = At(11, 10);
		var rules = new[] {
			(Type.earth, Type.water, Type.earth, Type.earth), (Type.earth, Type.sand, Type.earth, Type.earth),
			(Type.water, Type.earth, Type.water, Type.water), (Type.water, Type.sand, Type.water, Type.water),
			(Type.rock, Type.rock, Type.sand, Type.skull), (Type.flowerblue, Type.flowerred, Type.sand, Type.sunflower),
			(Type.flowerblue, Type.flowerblue, Type.sand, Type.jungle), (Type.flowerred, Type.flowerblue, Type.sand, Type.sunflower),
			(Type.flowerred, Type.flowerred, Type.sand, Type.jungle), (Type.sunflower, Type.skull, Type.sand, Type.sand),
			(Type.forrest, Type.jungle, Type.forrest, Type.forrest), (Type.jungle, Type.forrest, Type.jungle, Type.jungle),
			(Type.sand, Type.earth, Type.water, Type.rock), (Type.sand, Type.sand, Type.water, Type.earth),
			(Type.sand, Type.water, Type.sand, Type.sand), (Type.skull, Type.rock, Type.skull, Type.skull),
			(Type.skull, Type.forrest, Type.skull, Type.skull), (Type.skull, Type.jungle, Type.skull, Type.skull),
			(Type.spawner, Type.earth, Type.spawner, Type.earth) };
		foreach (var (tileA, tileB, resultA, resultB) in rules) {
			a.SetTile(tileA);
			b.SetTile(tileB);
			// Arguments are the source then the target. Each tuple lists both tiles before the
			// combine and the expected tiles after it; comparing whole tuples makes a failure show
			// which rule broke.
			combine.Invoke(Game.inst, new object[] { a, b });
			Assert.Equal((tileA, tileB, resultA, resultB), (tileA, tileB, a.tile, b.tile));
		}
		a.SetTile(Type.earth);
		b.SetTile(Type.earth);
		// Earth on earth has a random outcome, so only the set of allowed results is checked.
		combine.Invoke(Game.inst, new object[] { a, b });
		Assert.Equal(Type.sand, a.tile);
		Assert.Contains(b.tile, new[] { Type.flowerred, Type.flowerblue, Type.sunflower });

		a.SetTile(Type.earth);
		b.SetTile(Type.earth);
		b.Collapse();
		// A collapsing target is not combined: the source keeps its earth tile and its health.
		combine.Invoke(Game.inst, new object[] { a, b });
		Assert.True(b.collapsing);
		Assert.Equal(Type.earth, a.tile);
		Assert.True(a.healthy);
	}

	[Fact]
	public void UnhealthyTilesCannotBeDragged() {
		Play(Map());
		At(6, 6).SetHealthy(false);
		Player.Run("drag 6 6 up");
		Assert.Equal(Type.earth, At(6, 6).tile);
		Assert.Equal(Type.earth, At(6, 7).tile);
	}

	[Fact]
	public void SpawnersAndHutsSpawnTheirTribeUntilGone() {
		ToGame(Map("10,10,p", "20,10,h"));
		// The hut's tribe is set before Start, because ToGame has not yet run it.
		GameObject.Find("Level").Children().First(o => o.name == "hut").GetComponent<Spawner>().tribe = 2;
		Player.Wait(0.05f);
		int tribe = At(10, 10).tribe;
		// Combines with no rule rebuild both; each keeps its tribe.
		Player.Run("drag 10 10 right");
		Player.Run("drag 20 10 right");
		Assert.Equal((tribe, 2), (At(10, 10).tribe, At(20, 10).tribe));
		// After 3.2 s at least two people exist, and every one belongs to one of the two spawners'
		// tribes.
		Player.Wait(3.2f);
		Person[] people = Game.inst.level.GetComponentsInChildren(typeof(Person)).Cast<Person>().ToArray();
		Assert.True(people.Length >= 2);
		Assert.All(people, p => Assert.Contains(p.tribe, new[] { At(10, 10).tribe, At(20, 10).tribe }));
		At(10, 10).SetTile(Type.earth);
		At(20, 10).SetTile(Type.earth);
		// With both spawners turned to earth, the person count must not grow over the next 3.5 s.
		int count = Game.inst.level.GetComponentsInChildren(typeof(Person)).Length;
		Player.Wait(3.5f);
		Assert.Equal(count, Game.inst.level.GetComponentsInChildren(typeof(Person)).Length);
	}

	[Fact]
	public void WalkersWalkRefreshTilesTurnMurderousAndDrown() {
		Play(Map("5,5,k", "7,5,f", "9,5,w"));
		GameObject walker = AddPerson(3, 3);
		Person person = walker.GetComponent<Person>();
		// A lowered health back at its maximum within 0.5 s shows the walker refreshed the tile it
		// stands on.
		At(3, 3).health = 3;
		Player.Wait(0.5f);
		Assert.Equal(At(3, 3).maxHealth, At(3, 3).health);
		Assert.NotEqual(Centre(3, 3), walker.transform.localPosition);
		walker.transform.localPosition = Centre(5, 5);
		Player.Wait(0.05f);
		Assert.Equal("murderous", Player.State(person));
		walker.transform.localPosition = Centre(7, 5);
		Player.Wait(0.05f);
		Assert.Equal("walking", Player.State(person));
		// The walker is shuttled between the water cell and a far cell, for at most 25 rounds,
		// until it starts falling.
		for (int i = 0; i < 25 && Player.State(person) != "falling"; i++) {
			walker.transform.localPosition = Centre(9, 5);
			Player.Wait(0.05f);
			walker.transform.localPosition = Centre(12, 12);
			Player.Wait(0.05f);
		}
		Assert.Equal("falling", Player.State(person));
		Player.Wait(1.6f);
		Assert.Equal("drowning", Player.State(person));
		Player.Wait(2.1f);
		// Unity's overloaded == makes a destroyed GameObject compare equal to null.
		Assert.True(walker == null);
	}

	[Fact]
	public void WalkersBounceOffSolidAndCollapsingTiles() {
		Play(Map("11,5,r"));
		// One walker meets a rock at (11,5) and the other a collapsing tile at (11,8).
		At(11, 8).Collapse();
		foreach (int y in new[] { 5, 8 }) {
			GameObject walker = AddPerson(10, y);
			Player.Wait(0.02f);
			// The walker starts 14.5 units left of the next cell's centre and is forced to walk
			// right. A negative x afterwards shows it turned back.
			walker.transform.localPosition = Centre(11, y) - new Vector3(14.5f, 0, 0);
			PersonField("walkDir").SetValue(walker.GetComponent<Person>(), new Vector3(1, 0, 0));
			Player.Wait(0.2f);
			Assert.True(((Vector3)PersonField("walkDir").GetValue(walker.GetComponent<Person>())).x < 0);
		}
	}

	[Fact]
	public void PauseAndResumeTheMusicAndButtonsBuzz() {
		ToIntro(Map());
		EngineHost.Pause(true);
		Assert.False(Music("intro").isPlaying);
		EngineHost.Pause(false);
		Assert.True(Music("intro").isPlaying);
		// The default click handler vibrates, as seen in the log. After a custom handler is set,
		// OnClick passes it the button's GameObject and no vibration is logged.
		Assert.Contains("Handheld.Vibrate", Setup.Log(() => Player.Run("click Play")));
		ButtonComponent play = GameObject.Find("Play").GetComponent<ButtonComponent>();
		GameObject clicked = null;
		play.ClickHandler = button => clicked = button;
		Assert.DoesNotContain("Handheld.Vibrate", Setup.Log(() => play.OnClick()));
		Assert.Same(play.gameObject, clicked);
	}
}
