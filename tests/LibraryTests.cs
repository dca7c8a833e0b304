/*
 * Tests the com.draritec.lib helpers against the engine host by driving frames and checking
 * observable results. The image cache, the JSON updater and the device checks reach a LocalServer
 * that each test starts, and the assertions count and inspect its requests. Level progress goes
 * through PlayerPrefs. UI physics, colours, coordinates and arrays are checked directly on built
 * GameObjects. Shared state such as Levels.all, the Images registry and the persistent folder
 * lives across tests, so each test resets what it relies on before asserting.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using com.draritec.lib;
using com.draritec.lib.components;
using Xunit;

public class LibraryTests {
	/// <summary>
	/// Read once from the test output folder. Serve hands it out when no body is given, and the
	/// image tests write it to disk as a local file.
	/// </summary>
	static byte[] logo = File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "logo.png"));

	/// <summary>Each test starts in an empty scene.</summary>
	public LibraryTests() {
		// xUnit builds a new instance for each test, so every test first leaves any open Game
		// scene and then loads a blank one.
		Setup.Leave();
		EngineHost.RegisterScene("Empty", () => { });
		EngineHost.LoadScene("Empty");
	}

	/// <summary>
	/// Compares by the length of the difference, with a tolerance of 1e-3. This absorbs float error
	/// from scaling and camera conversions, which exact Equal would reject.
	/// </summary>
	static void Near(Vector3 expected, Vector3 actual) {
		Assert.True((expected - actual).magnitude < 1e-3f, expected + " != " + actual);
	}

	/// <summary>
	/// A null body serves the logo bytes, and any other body is served as UTF-8 text.
	/// </summary>
	static LocalServer Serve(string path, string body) {
		LocalServer server = new LocalServer(0);
		server.files[path] = body == null ? logo : Encoding.UTF8.GetBytes(body);
		return server;
	}

	[Fact]
	public void ImagesDownloadCacheAndReplaceAPlaceholder() {
		using LocalServer server = Serve("/img/a.png", null);
		Images.Init();
		Images.SetBaseURL(server.url + "img/");
		Images.Register("a.png");
		Example.Frames(10, () => Images.GetInfo("a.png").isAvailable);
		// A successful download is expected to be cached under persistentDataPath with the bare
		// file name.
		Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "a.png")));
		Image placeholder = new GameObject("placeholder").AddComponent<Image>();
		placeholder.rectTransform.sizeDelta = new Vector2(24, 24);
		Images.Replace(placeholder, "a.png");
		GameObject shown = GameObjects.FindNested(placeholder.gameObject, "ReplacedImage-a.png");
		// A 24 by 24 placeholder showing the 48-pixel-wide logo at 24 wide is a scale of one half.
		// The expected height of 16 therefore means the aspect ratio was kept rather than the
		// image being stretched to the square.
		Assert.Equal(new Vector2(24, 16), shown.GetComponent<RawImage>().rectTransform.sizeDelta);
		Assert.False(placeholder.enabled);
		Images.DisposeReplacement(placeholder, "a.png", true);
		// The replacement is only destroyed after a frame runs. Unity's == then reports the
		// destroyed object as null.
		Example.Frames(0, null);
		Assert.True(shown == null);
		Assert.True(placeholder.enabled);
		// Re-initialising and registering again, with no download, must find the cached file from
		// the first pass.
		Images.Init();
		Images.Register("a.png");
		Assert.True(Images.GetInfo("a.png").isDownloaded);
	}

	[Fact]
	public void ImagesQueueSkipsLocalImagesAndMarksUnreachableOnesMissing() {
		using LocalServer server = Serve("/other/c.png", null);
		File.WriteAllBytes(Path.Combine(Setup.streaming, "bundled.png"), logo);
		Directory.CreateDirectory(Application.persistentDataPath);
		File.WriteAllBytes(Path.Combine(Application.persistentDataPath, "kept.png"), logo);
		Images.Init();
		// With no base URL, names registered without their own URL cannot be fetched, so
		// nowhere.png is expected to end up missing.
		Images.SetBaseURL(null);
		Images.Register("bundled.png");
		Images.Register("nowhere.png");
		Images.RegisterPersistentData("kept.png");
		Images.RegisterPersistentData("gone.png");
		Images.Register("c.png", false, server.url + "other/c.png");
		Images.Register("d.png", false, server.url + "other/d.png");
		string log = Setup.Log(() => Example.Frames(10, () => Images.GetInfo("c.png").isDownloaded && Images.GetInfo("d.png").isMissing));
		Assert.True(Images.GetInfo("bundled.png").isStreamingAsset);
		Assert.True(Images.GetInfo("nowhere.png").isMissing);
		Assert.False(Images.GetInfo("kept.png").isMissing);
		Assert.Equal((true, false), (Images.GetInfo("gone.png").isMissing, Images.GetInfo("gone.png").isDownloaded));
		// Only c.png and d.png reach the server. Streaming, persistent and unreachable names must
		// not cause requests.
		Assert.Equal(2, server.requests);
		Assert.Contains("Failed to download " + server.url + "other/d.png: 404", log);
		Texture loaded = null;
		Images.GetInfo("bundled.png").LoadImage(info => loaded = info.texture);
		Assert.Equal(48, loaded.width);
	}

	[Fact]
	public void UpdaterHandsOnDefaultThenFetchedJsonAndRepeats() {
		using LocalServer server = Serve("/u.json", "{\"m\": \"fetched\"}");
		string seen = null;
		// The default JSON is expected to reach the callback inside the constructor, before any
		// frame. The body bytes make the check a POST, as the lastRequest assertions show.
		Updater updater = new Updater("news", server.url + "u.json", "{\"m\": \"default\"}", node => seen = node["m"].Value, true, Encoding.UTF8.GetBytes("x"));
		Assert.Equal("default", seen);
		Example.Frames(10, () => seen == "fetched");
		Assert.Equal("fetched", seen);
		Assert.StartsWith("POST /u.json?r=", server.lastRequest);
		// An interval of 1/30 gives two more checks within the frames, bringing the total from 1
		// to 3.
		updater.CheckRepeatedly(1f / 30);
		Example.Frames(10, () => server.requests == 3);
		Assert.Equal(3, server.requests);
		Assert.StartsWith("POST /u.json?r=", server.lastRequest);
		// Zero is expected to stop the repeats, so the only further request is the one CheckNow
		// makes, giving 4.
		updater.CheckRepeatedly(0);
		Example.Frames(1.5f, null);
		updater.CheckNow();
		Example.Frames(10, () => server.requests == 4);
		Assert.Equal(4, server.requests);
	}

	[Fact]
	public void UpdaterFallsBackOnErrorsAndBadJson() {
		using LocalServer server = Serve("/bad.json", "{not json");
		string first = null, second = null;
		// The missing URL returns an error, so first keeps the default it received in the
		// constructor.
		new Updater("errors", server.url + "missing.json", "{\"m\": \"default\"}", node => first = node["m"].Value);
		new Updater("badjson", server.url + "bad.json", "{\"m\": \"default\"}", node => second = node.ToString());
		// Unparseable JSON is expected to reach the callback as an empty node, which prints as {}.
		Example.Frames(10, () => second == "{}");
		Assert.Equal("default", first);
		Assert.Equal("{}", second);
	}

	[Fact]
	public void LevelsUnlockCompleteKeepBestsAndRoundTrip() {
		// Levels.all is static, so it is cleared to keep levels from other tests out of next, prev
		// and isFinalLevel.
		Levels.all.Clear();
		for (int i = 0; i < 3; i++) Levels.all.Add(new Level { id = "lv" + i, idx = i });
		Level first = Levels.all[0], last = Levels.all[2];
		// Each pair sets a better value and then a worse one. The assertions expect completed to
		// stay true, score and stars to keep the higher value and time to keep the lower one. They
		// also expect the completed first level to read as unlocked despite locked = true, and the
		// second level to be unlocked.
		first.completed = true;
		first.completed = false;
		first.locked = true;
		first.score = 50;
		first.score = 10;
		first.time = 30;
		first.time = 40;
		first.stars = 2;
		first.stars = 1;
		last.completed = true;
		Assert.Equal((true, false, false, false), (first.completed, first.locked, Levels.all[1].locked, last.locked));
		Assert.Equal((50, 30f, 2), (first.score, first.time, first.stars));
		Assert.True(last.isFinalLevel);
		Assert.Same(Levels.all[1], first.next);
		Assert.Null(first.prev);
		Assert.Equal(7, first.SetMeta("n", 7).GetMeta<int>("n"));
		first.SaveToPlayerPrefs();
		// Only the id is set. LoadFromPlayerPrefs must restore what lv0 saved.
		Level loaded = new Level { id = "lv0" };
		loaded.LoadFromPlayerPrefs();
		Assert.Equal((true, false, 50, 30f, 2), (loaded.completed, loaded.locked, loaded.score, loaded.time, loaded.stars));
		Level fresh = new Level { id = "never" };
		fresh.LoadFromPlayerPrefs();
		// A level that was never saved is expected to start locked, with time at float.MaxValue so
		// that any real time counts as a best.
		Assert.Equal((true, float.MaxValue), (fresh.locked, fresh.time));
	}

	[Fact]
	public void UIPhysicsMirrorsCopiesBackTracksAndDestroys() {
		// At 0.01 metres per unit, (300, 200) maps to (3, 2), the wall's 60 by 200 box maps to 0.6
		// by 2, and moving the copy to x = 3.6 maps back to 360.
		UIPhysics.metersPerUnit = 0.01f;
		UIPhysics.Init();
		GameObject ball = new GameObject("ball");
		ball.transform.localPosition = new Vector3(300, 200, 0);
		ball.AddComponent<CircleCollider2D>().radius = 20;
		ball.AddComponent<Rigidbody2D>().mass = 3;
		ball.AddComponent<TrackCollisions>();
		GameObject wall = new GameObject("wall");
		wall.transform.localPosition = new Vector3(400, 200, 0);
		wall.AddComponent<BoxCollider2D>().size = new Vector2(60, 200);
		wall.GetComponent<BoxCollider2D>().isTrigger = true;
		UIPhysics.TrackItems(Parent(ball, wall));
		UIPhysicsItem item = UIPhysics.GetItem(ball);
		Assert.Same(item, UIPhysics.GetItem(item.physicsItem));
		Assert.Equal(new Vector3(3, 2, 0), item.physicsItem.transform.localPosition);
		Near(new Vector2(0.6f, 2f), UIPhysics.GetItem(wall).physicsItem.GetComponent<BoxCollider2D>().size);
		Assert.Equal(3f, item.physicsItem.GetComponent<Rigidbody2D>().mass);
		item.physicsItem.transform.localPosition = new Vector3(3.6f, 2, 0);
		Example.Frames(0, null);
		Assert.Equal(360f, ball.transform.localPosition.x, 3);
		// The Rigidbody2D is expected to live only on the physics copy, while TrackCollisions on
		// the copy records the trigger wall.
		Assert.Null(ball.GetComponent<Rigidbody2D>());
		Assert.Equal("wall", item.physicsItem.GetComponent<TrackCollisions>().collisions.Single().name);
		UIPhysics.DestroyAllItems();
		Assert.Null(UIPhysics.GetItem(ball));
	}

	/// <summary>
	/// TrackItems takes one root, so the tested objects are gathered under a common parent.
	/// </summary>
	static GameObject Parent(params GameObject[] children) {
		GameObject parent = new GameObject("ui");
		foreach (GameObject child in children) child.transform.SetParent(parent.transform);
		return parent;
	}

	[Fact]
	public void ColoursRecolourRenderersAndParseHex() {
		GameObject parent = new GameObject("p");
		GameObject child = new GameObject("c");
		child.transform.SetParent(parent.transform);
		child.AddComponent<SpriteRenderer>();
		Colours.change(parent, Colours.fromHex("#FF8000"));
		Assert.Equal(new Color(1, 128 / 255f, 0), child.GetComponent<SpriteRenderer>().material.color);
		Assert.Equal(Colours.fromRGB(0x33, 0x66, 0x99), Colours.fromHex("0x336699"));
		// 0x80 is 128, so the green and alpha values are compared as 128/255.
		Assert.Equal(Color.red, Colours.fromHex("#FFF"));
		Assert.Equal(new Color(0, 0, 1, 128 / 255f), Colours.fromRGBA(0, 0, 255, 128));
	}

	[Fact]
	public void CoordsConvertBetweenSpacesCamerasAndUI() {
		GameObject parent = new GameObject("parent");
		parent.transform.localPosition = new Vector3(10, 5, 0);
		parent.transform.localScale = new Vector3(2, 2, 1);
		GameObject child = new GameObject("child");
		child.transform.SetParent(parent.transform, false);
		child.transform.localPosition = new Vector3(1, 1, 0);
		Camera cam = new GameObject("cam").AddComponent<Camera>();
		Camera other = new GameObject("other").AddComponent<Camera>();
		other.transform.localPosition = new Vector3(100, 0, 0);
		GameObject ui = new GameObject("ui");
		ui.AddComponent<Image>();
		ui.transform.localPosition = new Vector3(2, 2, 0);
		// The child at (1, 1) under a parent at (10, 5) with scale 2 lands at 10 + 2, 5 + 2, which
		// is (12, 7).
		Assert.Equal(new Vector3(12, 7, 0), Coords.getGlobal(child));
		Assert.Equal(new Vector3(1, 1, 0), Coords.getLocal(child, parent));
		Assert.Equal(new Vector3(14, 9, 0), Coords.getGlobal(new Vector3(2, 2, 0), parent));
		// The other camera sits 100 to the right, so (12, 7) becomes (112, 7). Subtracting the UI
		// object's (2, 2) gives the expected (110, 5), and a target without an Image yields zero.
		Near(new Vector3(112, 7, 0), Coords.CameraToCamera(child, cam, other));
		Near(new Vector2(110, 5), Coords.CameraToUI(child, cam, other, ui));
		Assert.Equal(Vector2.zero, Coords.CameraToUI(child, cam, other, parent));
	}

	[Fact]
	public void ArraysConcatShuffleAndPickEveryElement() {
		int[] all = Arrays.Concat(new[] { 1, 2 }, new[] { 3 });
		Assert.Equal(new[] { 1, 2, 3 }, all);
		Arrays.Shuffle(all);
		Assert.Equal(new[] { 1, 2, 3 }, all.OrderBy(i => i));
		// Both checks rely on chance. Under uniform picks, 3 is missed in 100 draws with chance
		// (2/3)^100, and 4 never comes first with chance 2^-100.
		Assert.Contains(3, Enumerable.Range(0, 100).Select(i => Arrays.RandomElement(all)));
		Assert.Contains(4, Enumerable.Range(0, 100).Select(i => { int[] two = { 3, 4 }; Arrays.Shuffle(two); return two[0]; }));
	}

	[Fact]
	public void DevicesSizeWebcamsPerModelAndKnowGyrosAndCameras() {
		// A Nexus 5 with only a front camera is expected to get a 1280 by 720 request and a
		// reliable gyro, but no back camera.
		EngineHost.SetDevice("LGE Nexus 5", true, new WebCamDevice { isFrontFacing = true });
		Assert.Equal((1280, 720), (Devices.GetWebcamTexture("x").requestedWidth, Devices.GetWebcamTexture("x").requestedHeight));
		Assert.True(Devices.HasReliableGyro());
		Assert.False(Devices.HasBackCamera());
		EngineHost.SetDevice("Samsung GT-I9100", true, new WebCamDevice { isFrontFacing = true }, new WebCamDevice());
		Assert.False(Devices.HasReliableGyro());
		Assert.True(Devices.HasBackCamera());
		EngineHost.SetDevice("Unknown", false);
		// An unknown model falls back to a width of 640, and the logged name is lower case.
		string log = Setup.Log(() => Assert.Equal(640, Devices.GetWebcamTexture("x").requestedWidth));
		Assert.Contains("Unknown device 'unknown'", log);
	}
}
