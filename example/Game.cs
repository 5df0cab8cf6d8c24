/*
 * Reads commands from standard input one line at a time, hands each to Command and prints the
 * Status line after it, until input ends. The constructor first resets the engine. It then wires
 * the camera, the dino and its player, the UI canvas, the tutorial hand, the stars and five
 * inactive items. Last, it steps one frame so that their components wake and start. Each command
 * becomes a key press, a run of touch frames or a placed item, and then simulated time moves on,
 * so its effects are in place before Status reads the player and the UI.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Does the host's part: builds in code the scene that Unity would load, runs the engine's frames
/// and turns typed commands into input.
/// </summary>
public class Game {
	public PlayerController player;
	public UIController ui;
	public StarController stars;
	public Text readyText;
	public Dictionary<string, GameObject> items = new Dictionary<string, GameObject>();
	private GameObject current;
	/// <summary>
	/// Each word's key is held for one frame only, because Engine.Step clears Input.keysDown at its
	/// end.
	/// </summary>
	private static Dictionary<string, KeyCode> keys = new Dictionary<string, KeyCode> {
		{ "left", KeyCode.LeftArrow }, { "right", KeyCode.RightArrow }, { "jump", KeyCode.Space }, { "laser", KeyCode.A }
	};
	/// <summary>
	/// A swipe is 50 units along one axis, sent as the delta of the Moved touch.
	/// </summary>
	private static Dictionary<string, Vector2> swipes = new Dictionary<string, Vector2> {
		{ "left", new Vector2(-50f, 0f) }, { "right", new Vector2(50f, 0f) }, { "up", new Vector2(0f, 50f) }
	};

	public static void Main() {
		Game game = new Game();
		string line;
		while((line = Console.ReadLine()) != null) {
			game.Command(line);
			Console.WriteLine(game.Status());
		}
	}

	public Game() {
		// This must come first: it drops the objects and timers of any earlier scene and the
		// cached PlayerPrefs, so a second Game starts clean and reads saved values again.
		Engine.Reset();
		GameObject cam = new GameObject("Camera");
		cam.transform.position = new Vector3(0f, 3f, -8f);
		Skybox sky = cam.AddComponent<Skybox>();
		CameraShake shake = cam.AddComponent<CameraShake>();
		// Starting disabled matters, because the engine sends OnEnable only when a behaviour turns
		// from off to on; CameraShake records its rest position there.
		shake.enabled = false;

		GameObject dino = new GameObject("Dino");
		// The dino starts in Idle; "Idle start Run" means that the trigger start moves Idle to
		// Run.
		Animator anim = Animated(dino, "Idle", "Idle start Run", "Run jump Allosaurus_Jump", "Run die Die", "Allosaurus_Jump die Die", "Die start Run");
		// The jump lasts one second at animator speed 1 and then falls back to Run by itself.
		anim.AddState("Allosaurus_Jump", 1f, "Run");
		dino.AddComponent<Collider>().size = new Vector3(1f, 2f, 1f);
		PlayServicesControl services = dino.AddComponent<PlayServicesControl>();
		services.leaderboardId = "best-scores";
		services.achievementIds = new string[] { "score-10000", "score-50000", "score-1000000" };
		services.achievementScores = new long[] { 10000L, 50000L, 1000000L };
		player = dino.AddComponent<PlayerController>();
		player.camera = cam;
		player.camShake = shake;
		player.dinoAnimator = anim;
		player.gameServices = services;
		// The two beams sit 0.15 to either side of the dino as inactive children, so they follow
		// its lane.
		player.laserElements = new GameObject[] { Laser(dino, 0.15f), Laser(dino, -0.15f) };
		player.explosion = new GameObject("Explosion");
		player.explosion.AddComponent<AudioSource>().clip = Clip("explosion", 1f);
		player.eggTaken = new GameObject("EggEffect");
		player.stageSkies = new Material[] { new Material(), new Material(), new Material() };
		// Status reports the stage as the index of the camera's sky material in stageSkies, so
		// this starts it at 0.
		sky.material = player.stageSkies[0];
		player.skin1 = new Texture();
		player.skin2 = new Texture();
		player.skin3 = new Texture();
		player.dinoRenderer = dino.AddComponent<SkinnedMeshRenderer>();
		player.dinoRenderer.material = new Material();
		player.soundtracks = new AudioClip[] { Clip("track 1", 60f), Clip("track 2", 75f), Clip("track 3", 90f) };
		player.music = Sound(dino, "music");
		player.laser = Sound(dino, "laser");
		player.jump = Sound(dino, "jump");
		player.die = Sound(dino, "die");
		player.egg = Sound(dino, "egg");
		player.bite = Sound(dino, "bite");
		player.roar = Sound(dino, "roar");
		player.stomp = Sound(dino, "stomp");
		player.growl = Sound(dino, "growl");
		player.analyt = new GameObject("Analytics").AddComponent<GoogleAnalyticsV3>();

		GameObject canvas = new GameObject("InGameCanvas");
		ui = canvas.AddComponent<UIController>();
		ui.player = player;
		ui.inGameCanvas = canvas.AddComponent<Canvas>();
		ui.deathReasonText = new GameObject("DeathReason").AddComponent<Text>();
		ui.eggCountText = new GameObject("EggCount").AddComponent<Text>();
		ui.hungerIcon = Animated(new GameObject("HungerIcon"), "Idle", "Idle pulse Pulse");
		ui.hungerIcon.AddState("Pulse", 0.5f, "Idle");
		ui.stageEffect = Animated(new GameObject("StageEffect"), "Hidden", "Hidden show Shown");
		ui.stageEffect.AddState("Shown", 1f, "Hidden");
		player.uiControl = ui;

		GameObject hand = new GameObject("TutorialHand");
		player.tutorialAnimator = Animated(hand, "Right", "Right next Left", "Left next Jump", "Jump next Laser", "Laser next Ready");
		// After one second in Ready the hand moves to Done and sends LastStep to every component
		// on its object.
		player.tutorialAnimator.AddState("Ready", 1f, "Done", "LastStep");
		TutorHandControl tutor = hand.AddComponent<TutorHandControl>();
		tutor.player = player;
		readyText = tutor.readyText = new GameObject("ReadyText").AddComponent<Text>();
		readyText.gameObject.SetActive(false);

		stars = new GameObject("Stars").AddComponent<StarController>();
		stars.starLine = new GameObject("StarLine");
		stars.minBounds = new Vector3(-20f, -5f, -100f);
		stars.maxBounds = new Vector3(20f, 10f, 100f);
		stars.speedMin = -2f;
		stars.speedMax = -0.5f;
		stars.count = 30;

		// Items are keyed in lower case, so "Robot" is reached by the command "robot", the name
		// that Place checks.
		Item("meat", RunObstacle.ObstacleType.BONUS);
		Item("egg", RunObstacle.ObstacleType.BONUS);
		Item("mine", RunObstacle.ObstacleType.JUMPABLE);
		Item("wall", RunObstacle.ObstacleType.SOLID);
		Item("Robot", RunObstacle.ObstacleType.DESTROYABLE);
		// Inactive objects are skipped, so the items' components wake only once they are placed.
		Engine.Step();
	}

	// Each transition is "from trigger to".
	private static Animator Animated(GameObject go, string state, params string[] transitions) {
		Animator anim = go.AddComponent<Animator>();
		anim.state = state;
		foreach(string t in transitions) {
			string[] w = t.Split(' ');
			anim.AddTransition(w[0], w[1], w[2]);
		}
		return anim;
	}

	private static GameObject Laser(GameObject dino, float x) {
		GameObject laser = new GameObject("Laser");
		laser.AddComponent<LineRenderer>();
		// Passing false keeps the offset local, so the position set next is relative to the dino.
		laser.transform.SetParent(dino.transform, false);
		laser.transform.localPosition = new Vector3(x, 0.5f, 0.5f);
		laser.SetActive(false);
		return laser;
	}

	private static AudioClip Clip(string name, float length) {
		AudioClip clip = new AudioClip();
		clip.name = name;
		clip.length = length;
		return clip;
	}

	private static AudioSource Sound(GameObject go, string name) {
		AudioSource source = go.AddComponent<AudioSource>();
		// Every source gets a one-second clip named after it, which is what the log shows as
		// "Sound: name" on Play.
		source.clip = Clip(name, 1f);
		return source;
	}

	private void Item(string name, RunObstacle.ObstacleType type) {
		GameObject item = new GameObject(name);
		item.AddComponent<Collider>().size = new Vector3(1f, 2f, 1f);
		RunObstacle obstacle = item.AddComponent<RunObstacle>();
		obstacle.player = player;
		obstacle.type = type;
		// It stays inactive until placed, so it has no collisions and gets no frames.
		item.SetActive(false);
		items[name.ToLower()] = item;
	}

	/// <summary>
	/// One item stands on the field at a time: it comes in ahead in the dino's lane and, but for a
	/// robot, moves on to touch the dino.
	/// </summary>
	private void Place(string name) {
		if(current != null) {
			// Deactivating the previous item keeps one item on the field.
			current.SetActive(false);
		}
		current = items[name];
		current.transform.position = new Vector3(player.transform.position.x, 0f, 5f);
		current.SetActive(true);
		// This frame with the item 5 units apart takes its pair out of the engine's touching set.
		// Moving it onto the dino afterwards then counts as a new overlap and sends
		// OnTriggerEnter, even when the same item is placed twice in a row.
		Engine.Step();
		// A robot is never moved and stays 5 units ahead.
		if(name != "robot") {
			current.transform.position = player.transform.position;
		}
	}

	public void Command(string line) {
		// Words are split on single spaces, so a doubled space yields an empty word; "wait  1"
		// then fails to parse and counts as unknown.
		string[] w = line.Trim().Split(' ');
		float seconds = 0f;
		// The cases are tried in order, so the key words win over items and a bare "swipe" or
		// "wait" falls to default.
		switch(w[0]) {
			case "play":
				player.StartRunning();
				// play runs a full second, 50 frames, and skips the shared 0.3 seconds below.
				Engine.Run(1f);
				break;
			case string key when keys.ContainsKey(key):
				Input.keysDown.Add(keys[key]);
				break;
			case "swipe" when w.Length > 1 && swipes.ContainsKey(w[1]):
				// Began, Moved and Ended arrive on three consecutive frames, because touches are
				// cleared after each one; the Ended frame runs as the first frame of the Run
				// below.
				Input.touches.Add(new Touch { phase = TouchPhase.Began });
				Engine.Step();
				Input.touches.Add(new Touch { phase = TouchPhase.Moved, deltaPosition = swipes[w[1]] });
				Engine.Step();
				Input.touches.Add(new Touch { phase = TouchPhase.Ended });
				break;
			case string item when items.ContainsKey(item):
				Place(item);
				break;
			// Invariant culture makes "1.5" parse the same in every locale; "wait 1" runs 50
			// frames and skips the extra 0.3 seconds.
			case "wait" when w.Length > 1 && float.TryParse(w[1], NumberStyles.Float, CultureInfo.InvariantCulture, out seconds):
				Engine.Run(seconds);
				return;
			default:
				Console.WriteLine("Unknown command: " + line);
				// An unknown line lets no time pass.
				return;
		}
		// The command takes 0.3 seconds, or 15 frames of 0.02.
		Engine.Run(0.3f);
	}

	public string Status() {
		return string.Format(CultureInfo.InvariantCulture, "score {0} hunger {1:0.0} lane {2:0.0} laser {3:0.00} stage {4} tutorial {5} dead {6} reason '{7}' eggs {8} best {9}",
			player.score, player.hunger, player.transform.position.x, player.laserProgress,
			Array.IndexOf(player.stageSkies, player.camera.GetComponent<Skybox>().material), player.persData.tutorialStep,
			player.IsDead(), ui.deathReasonText.text, ui.eggCountText.text, player.persData.bestScore);
	}
}
