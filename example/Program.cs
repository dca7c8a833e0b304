/*
 * Runs each of the library's public calls once against an HTTP server in the same process and
 * prints what comes back. LocalServer answers every request from an in-memory table of paths to
 * bytes on a background task, so the URLs given to Images and Updater point at this process. Main
 * fills that table first. It then works through the sections in order, calling Frames after each
 * step that needs frames to finish before its result is read. Leaving Main disposes the server,
 * which closes the listener and ends its serving loop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using com.draritec.lib;
using com.draritec.lib.components;

/// <summary>Serves files from memory on 127.0.0.1; any other path answers 404.</summary>
public class LocalServer : IDisposable {
	HttpListener listener = new HttpListener();
	/// <summary>
	/// Keyed by the URL's absolute path, such as /config.json. Main fills it before any request is
	/// made, and the serving task only reads it.
	/// </summary>
	public Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();
	public int requests;
	public string lastRequest;		// Method and path with query
	public string url { get; private set; }

	/// <param name="port">0: any free port</param>
	public LocalServer(int port) {
		// Port 0 asks the system for a free port: a TcpListener bound to loopback port 0 is
		// assigned one, its number is read, and the probe is stopped so the HttpListener can take
		// that number.
		if (port == 0) {
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
		}
		// HttpListener prefixes must end with a slash; callers append paths to this same string.
		url = "http://127.0.0.1:" + port + "/";
		listener.Prefixes.Add(url);
		listener.Start();
		Task.Run(Serve);
	}

	async Task Serve() {
		try {
			while (true) {
				HttpListenerContext context = await listener.GetContextAsync();
				requests++;
				lastRequest = context.Request.HttpMethod + " " + context.Request.RawUrl;
				context.Request.InputStream.CopyTo(Stream.Null);
				byte[] body;
				// The query is not part of AbsolutePath, so /config.json?v=2 still finds
				// /config.json. A hit keeps the default status 200.
				if (files.TryGetValue(context.Request.Url.AbsolutePath, out body)) context.Response.OutputStream.Write(body);
				else context.Response.StatusCode = 404;
				context.Response.Close();
			}
		}
		catch (Exception) {
			// The listener was closed.
		}
	}

	/// <summary>
	/// Closing makes the pending GetContextAsync throw, which ends Serve through its catch.
	/// </summary>
	public void Dispose() { listener.Close(); }
}

/// <summary>The library's public calls, each printing what comes back. EXAMPLE_PORT sets the server's port.</summary>
public static class Example {
	public static void Main() {
		string folder = Path.Combine(Path.GetTempPath(), "draritec-example");
		EngineHost.SetPaths(Path.Combine(folder, "persistent"), Path.Combine(folder, "streaming"));
		using LocalServer server = new LocalServer(int.Parse(Environment.GetEnvironmentVariable("EXAMPLE_PORT") ?? "0"));
		server.files["/images/logo.png"] = File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "logo.png"));
		server.files["/config.json"] = Encoding.UTF8.GetBytes("{\"message\": \"hello from the server\"}");

		Console.WriteLine("== Images");
		Images.Init();
		Images.SetBaseURL(server.url + "images/");
		Images.Register("logo.png");
		// Waits at most 5 seconds, 300 frames, and stops as soon as the logo reports itself
		// available.
		Frames(5, () => Images.GetInfo("logo.png").isAvailable);
		Image placeholder = new GameObject("placeholder").AddComponent<Image>();
		placeholder.rectTransform.sizeDelta = new Vector2(40, 40);
		Images.Replace(placeholder, "logo.png");
		RawImage shown = GameObjects.FindNested(placeholder.gameObject, "ReplacedImage-logo.png").GetComponent<RawImage>();
		Console.WriteLine("texture " + shown.texture.width + "x" + shown.texture.height + " shown at " + shown.rectTransform.sizeDelta + " in a 40x40 placeholder");
		Images.DisposeReplacement(placeholder, "logo.png", true);
		// Frames(0, null) still runs one frame, since Math.Max(1, 0) is 1. That frame lets objects
		// passed to Destroy go before the check below.
		Frames(0, null);
		Console.WriteLine("disposed: " + (GameObjects.FindNested(placeholder.gameObject, "ReplacedImage-logo.png") == null) + ", placeholder shown: " + placeholder.enabled);

		Console.WriteLine("== Updater");
		// One Updater reads a path the server holds and the other a path it answers with 404. Both
		// have the same default JSON and print their message when their callback runs.
		new Updater("config", server.url + "config.json", "{\"message\": \"default\"}", node => Console.WriteLine("config: " + node["message"].Value));
		new Updater("missing", server.url + "missing.json", "{\"message\": \"default\"}", node => Console.WriteLine("missing: " + node["message"].Value));
		Frames(3, null);

		Console.WriteLine("== Levels");
		Levels.all.Clear();
		for (int i = 0; i < 3; i++) Levels.all.Add(new Level { id = "level" + i, idx = i, number = i + 1 });
		Level first = Levels.all[0];
		first.completed = true;
		first.score = 120;
		first.time = 42.5f;
		first.stars = 2;
		first.SetMeta("name", "Beach");
		first.SaveToPlayerPrefs();
		Level loaded = new Level { id = "level0" };
		loaded.LoadFromPlayerPrefs();
		Console.WriteLine("level0 loaded: completed " + loaded.completed + ", score " + loaded.score + ", time " + loaded.time + ", stars " + loaded.stars + "; level1 locked " + Levels.all[1].locked + "; name " + first.GetMeta<string>("name"));

		Console.WriteLine("== UIPhysics");
		UIPhysics.metersPerUnit = 0.01f;
		UIPhysics.Init();
		GameObject ball = new GameObject("ball");
		// The ball's circle spans x 280 to 320 and the wall's box spans x 370 to 430 and y 100 to
		// 300, so the two do not touch where they start.
		ball.transform.localPosition = new Vector3(300, 200, 0);
		ball.AddComponent<CircleCollider2D>().radius = 20;
		ball.AddComponent<Rigidbody2D>();
		ball.AddComponent<TrackCollisions>();
		GameObject wall = new GameObject("wall");
		wall.transform.localPosition = new Vector3(400, 200, 0);
		BoxCollider2D box = wall.AddComponent<BoxCollider2D>();
		box.size = new Vector2(60, 200);
		box.isTrigger = true;
		UIPhysics.Add(ball);
		UIPhysics.Add(wall);
		UIPhysicsItem item = UIPhysics.GetItem(ball);
		Console.WriteLine("physics copy at " + item.physicsItem.transform.localPosition);
		item.physicsItem.transform.localPosition = new Vector3(3.6f, 2, 0);
		Frames(0, null);
		Console.WriteLine("moved to " + ball.transform.localPosition + ", touching " + string.Join(",", item.physicsItem.GetComponent<TrackCollisions>().collisions.ConvertAll(o => o.name)));

		Console.WriteLine("== Colours");
		GameObject sprite = new GameObject("sprite");
		sprite.AddComponent<SpriteRenderer>();
		Colours.change(sprite, Colours.fromHex("#FF8000"));
		Console.WriteLine("#FF8000 -> " + sprite.GetComponent<SpriteRenderer>().material.color + ", 0x336699 -> " + Colours.fromHex("0x336699") + ", RGBA -> " + Colours.fromRGBA(0, 0, 255, 128) + ", bad -> " + Colours.fromHex("12"));

		Console.WriteLine("== Coords");
		GameObject camera = new GameObject("camera");
		Camera cam = camera.AddComponent<Camera>();
		camera.transform.localPosition = new Vector3(0, 0, -10);
		GameObject parent = new GameObject("parent");
		parent.transform.localPosition = new Vector3(10, 5, 0);
		parent.transform.localScale = new Vector3(2, 2, 1);
		GameObject child = new GameObject("child");
		child.transform.SetParent(parent.transform, false);
		child.transform.localPosition = new Vector3(1, 1, 0);
		GameObject ui = new GameObject("ui");
		ui.AddComponent<Image>();
		ui.transform.localPosition = new Vector3(2, 2, 0);
		// Through TransformPoint, the parent at (10, 5) with scale 2 puts the child's (1, 1) at
		// world (12, 7, 0). The camera at (0, 0, -10) keeps the default orthographicSize of 5, so
		// on the 1280 × 720 screen a unit is 72 pixels from the centre (640, 360).
		// WorldToScreenPoint of that point gives (1504, 864, 10).
		Console.WriteLine("child global " + Coords.getGlobal(child) + ", local to ui " + Coords.getLocal(child, ui) + ", on camera to ui " + Coords.CameraToUI(child, cam, cam, ui) + ", screen " + cam.WorldToScreenPoint(Coords.getGlobal(child)));

		Console.WriteLine("== Arrays");
		int[] numbers = Arrays.Concat(new[] { 1, 2, 3 }, new[] { 4, 5 });
		Arrays.Shuffle(numbers);
		Console.WriteLine("shuffled " + string.Join(",", numbers) + ", picked " + Arrays.RandomElement(numbers));

		Console.WriteLine("== Devices");
		foreach (string model in new[] { "LGE Nexus 5", "Unknown Phone" }) {
			// Each pass sets the same flag and the same front-facing webcam, so the two printed
			// lines differ only by model name.
			EngineHost.SetDevice(model, true, new WebCamDevice { name = "front", isFrontFacing = true });
			WebCamTexture webcam = Devices.GetWebcamTexture("front");
			Console.WriteLine(model + ": webcam " + webcam.requestedWidth + "x" + webcam.requestedHeight + ", reliable gyro " + Devices.HasReliableGyro() + ", back camera " + Devices.HasBackCamera());
		}
	}

	/// <summary>Runs frames, a few milliseconds apart, for the seconds given or until done says so.</summary>
	public static void Frames(float seconds, Func<bool> done) {
		// Runs seconds × 60 frames of 1/60 s, at least one: 5 gives 300 and 0 gives 1. done is
		// checked before each frame, and the 5 ms sleep gives the server and web request tasks
		// real time to run.
		for (int i = 0; i < Math.Max(1, seconds * 60) && (done == null || !done()); i++) {
			EngineHost.Step(1f / 60);
			System.Threading.Thread.Sleep(5);
		}
	}
}
