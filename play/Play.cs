// The host's part: builds the scene that the editor would hold and runs the engine's frame loop on typed commands.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;
using TMPro;

public static class Play {
	public static void Main(string[] args) {
		// Editor mode is on only when one argument is exactly "--editor"; the tests set
		// Application.isEditor directly instead.
		Application.isEditor = args.Contains("--editor");
		Console.WriteLine(Build());
		string line;
		// Reads one command per line and prints one reply for each. The loop ends at end of input
		// or once a frame has set the quit flag, so "quit" is printed once and no later command
		// runs.
		while (!Application.quit && (line = Console.ReadLine()) != null)
			Console.WriteLine(Run(line));
	}

	// Builds the scene, runs its first frame and returns what the screen shows; values left out are the defaults.
	public static string Build() {
		// With the invariant culture, Status prints "0.00" with a dot and Run parses "1.5" the
		// same way on every machine; a comma-decimal culture would change both.
		CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
		// Clearing first marks every object of an earlier Build as gone, so old references compare
		// equal to null and Build can run again in one process, as the tests do.
		Engine.Clear();
		var camera = new GameObject("Main Camera") { tag = "MainCamera" };
		camera.transform.position = new Vector3(0f, 20f, 0f);
		// With the camera's 800x600 pixels it sees 8 units each way in z and 8*800/600, about
		// 10.67, each way in x. For example, pixel (700, 225) maps to x = (700/800 - 0.5) * 2 *
		// 10.67 = 8 and z = (225/600 - 0.5) * 16 = -2.
		camera.AddComponent<Camera>().orthographicSize = 8f;

		var canvas = new GameObject("Canvas") { tag = "Canvas" };
		var hud = Child("HUD", canvas);
		hud.AddComponent<Animator>();
		var count = Child("Count", hud).AddComponent<TextMeshProUGUI>();
		var time = Child("Time", canvas).AddComponent<TextMeshProUGUI>();
		time.text = "0.00";
		time.gameObject.AddComponent<Animator>();
		var bar = Child("Mortality", canvas);
		bar.AddComponent<Animator>();
		var bars = new[] { Child("Bar", bar).AddComponent<Image>(), Child("Bar", bar).AddComponent<Image>() };
		var gameOver = Child("Game Over", canvas).AddComponent<TextMeshProUGUI>();
		gameOver.gameObject.AddComponent<Animator>();
		var start = Child("Start", canvas);

		var ground = new GameObject("Ground");
		ground.transform.position = new Vector3(0f, -0.5f, 0f);
		// The box is centred 0.5 below the origin with height 1, so its top is at y = 0, and it
		// spans -8 to 8 in x and z.
		ground.AddComponent<BoxCollider>().size = new Vector3(16f, 1f, 16f);
		var marker = new GameObject("Marker");

		var sound = Prefab("Sound");
		sound.AddComponent<AudioSource>();
		sound.AddComponent<RandomPitch>();
		var chicken = Prefab("Chicken");
		var entity = chicken.AddComponent<Entity>();
		entity.deathParticles = Prefab("Death Particles");
		entity.audioSourcePrefab = sound;
		entity.splashSound = new AudioClip { length = 1f };
		chicken.AddComponent<NavMeshAgent>();
		chicken.AddComponent<Animator>();
		// As a trigger, a chicken that overlaps a saw blade gets OnTriggerEnter from the physics
		// step instead of being landed on top of the blade.
		var body = chicken.AddComponent<BoxCollider>();
		body.isTrigger = true;
		body.size = new Vector3(0.5f, 0.5f, 0.5f);

		var blade = Prefab("Saw Blade");
		blade.tag = "Saw Blade";
		var saw = blade.AddComponent<SawBlade>();
		saw.model = blade.transform;
		saw.movementSpeed = 4f;
		blade.AddComponent<Rigidbody>();
		blade.AddComponent<BoxCollider>();
		var sign = Prefab("Sign");
		sign.AddComponent<RectTransform>();
		var signImage = sign.AddComponent<Image>();
		sign.AddComponent<Animator>();

		var game = new GameObject("Game");
		var controller = game.AddComponent<GameController>();
		controller.difficultyCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
		controller.chickenCountText = count;
		controller.timeText = time;
		controller.gameOverText = gameOver;
		controller.startText = start;
		controller.mortalityBar = bar;
		controller.mortalityRateBars = bars;
		var spawnPoints = new List<SawBladeSpawn>();
		for (int i = 0; i < 10; i++) {
			var point = new GameObject("Spawn Point").AddComponent<SawBladeSpawn>();
			// Five points sit on the far z edge and five on the far x edge. For example, i = 2
			// gives offset 0 and position (0, 0, 7), and i = 8 gives offset 2 and position (7, 0,
			// 2).
			float offset = i % 5 * 2f - 4f;
			point.transform.position = i < 5 ? new Vector3(offset, 0f, 7f) : new Vector3(7f, 0f, offset);
			point.direction = i < 5 ? SawBladeSpawn.Direction.zAxis : SawBladeSpawn.Direction.xAxis;
			point.sawBladePrefab = blade;
			// Every point shares the one sign prefab's Image as its template.
			point.warningSign = signImage;
			point.colorChangeSpeed = 2f;
			point.startColor = Color.white;
			point.endColor = Color.red;
			spawnPoints.Add(point);
		}
		// The field is non-public, so it is set by reflection. If the name stops matching,
		// GetField returns null and this line throws.
		typeof(GameController).GetField("spawnPoints", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(controller, spawnPoints);
		var entities = game.AddComponent<EntityController>();
		entities.prefab = chicken;
		entities.spawnTime = 3f;
		entities.marker = marker.transform;

		// This one frame runs Awake and Start on every script, which sets the controller instances
		// that Status reads.
		Step(1);
		return Status();
	}

	public static string Run(string command) {
		// Empty entries are dropped, so repeated spaces don't matter, but each pattern needs its
		// exact word count.
		switch (command.Split(' ', StringSplitOptions.RemoveEmptyEntries)) {
			// Enum.TryParse is case-sensitive here, so "key r" falls through to the help text and
			// no frame runs.
			case ["key", var name] when Enum.TryParse(name, out KeyCode key):
				Input.keys.Add(key);
				Step(1);
				break;
			case [var button and ("left" or "right"), var x, var y] when float.TryParse(x, out var px) && float.TryParse(y, out var py):
				Input.buttons.Add(button == "left" ? 0 : 1);
				Input.mousePosition = new Vector3(px, py, 0f);
				Step(1);
				break;
			case ["wait", var s] when float.TryParse(s, out var seconds):
				// Frames are 0.02 s long, so the wait is rounded to a frame count: wait 1.1 runs
				// 55 frames, and a negative wait runs none.
				Step((int)Math.Round(seconds / 0.02f));
				break;
			default:
				return "commands: key NAME | left X Y | right X Y | wait S";
		}
		return Application.quit ? "quit" : Status();
	}

	static void Step(int frames) {
		// Input is cleared after each frame, so a key or click lasts exactly one frame and a wait
		// runs with nothing pressed.
		for (int i = 0; i < frames && !Application.quit; i++) {
			Engine.Frame();
			Input.keys.Clear();
			Input.buttons.Clear();
		}
	}

	public static string Status() {
		var game = GameController.instance;
		var agents = EntityController.instance.agents;
		var marker = EntityController.instance.marker.position;
		var flock = Vector3.zero;
		// This is the mean chicken position. With no chickens the lambda never runs, so flock
		// stays at zero.
		agents.ForEach(a => flock += a.transform.position * (1f / agents.Count));
		// Blades are counted by tag and signs by name, among scene objects only, so the prefabs
		// that Prefab removed are not counted.
		return $"state={game.gameState} chickens={game.chickenCountText.text} time={game.timeText.text} bar={game.mortalityRateBars[0].fillAmount:0.00}"
			+ $" start={Shown(game.startText.activeSelf)} gameover={Shown(game.gameOverText.GetComponent<Animator>().GetBool("GameOver"))}"
			+ $" blades={Engine.scene.Count(g => g.tag == "Saw Blade")} signs={Engine.scene.Count(g => g.name == "Sign")}"
			+ $" marker=({marker.x:0.0},{marker.y:0.0},{marker.z:0.0}) flock=({flock.x:0.0},{flock.z:0.0})";
	}

	static string Shown(bool shown) => shown ? "shown" : "hidden";

	static GameObject Child(string name, GameObject parent) {
		var child = new GameObject(name);
		child.transform.parent = parent.transform;
		return child;
	}

	// Kept out of the scene, a prefab never runs.
	static GameObject Prefab(string name) {
		var prefab = new GameObject(name);
		// The constructor adds every object to the scene. Removing it at once keeps it out of
		// frames, physics and raycasts, while clones made by Instantiate join the scene.
		Engine.scene.Remove(prefab);
		return prefab;
	}
}
