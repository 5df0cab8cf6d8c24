/*
 * Runs one round of an endless runner for the player character. Each frame it reads swipes or
 * keys, slides the character between lanes, jumps, and fires a laser that destroys the nearest
 * robot on its ray. FixedUpdate drains hunger until death, and raises the stage when the score
 * passes a row of the stage table, which speeds up ground, animation and music. RunObstacle calls
 * back into Die, Eat, GainScore and TakeEgg. PersistentData is loaded in Awake and saved on a
 * post-tutorial death and on each egg; it holds upgrades, settings, statistics and a tutorial
 * counter that gates input until it reaches 5.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PlayerController : MonoBehaviour {
	public GameObject camera;
	public GameObject explosion;
	public GameObject eggTaken;
	public GameObject[] laserElements;
	public long score;
	public float laserProgress;
	public float moveSpeed = 0.2f;
	public float hunger = 100f;
	public UIController uiControl;
	public Animator tutorialAnimator;
	public Texture skin1;
	public Texture skin2;
	public Texture skin3;
	public SkinnedMeshRenderer dinoRenderer;
	public CameraShake camShake;

	[Serializable]
	public class PersistentData {
		public int hungerModifier { get; set; }
		public int laserModifier { get; set; }
		public int pointsModifier { get; set; }
		public int bonusModifier { get; set; }
		public int eggs { get; set; }
		public long bestScore { get; set; }
		public bool sfx { get; set; }
		public bool music { get; set; }
		public int tutorialStep { get; set; }
		public int totalEggs { get; set; }
		public int totalRobots { get; set; }
		public int totalMeat { get; set; }
		public int totalShots { get; set; }
		public int totalGames { get; set; }
		public bool skin2Locked { get; set; }
		public bool skin3Locked { get; set; }
		public bool skipSignIn { get; set; }
		public int useSkin { get; set; }
	}

	public Material[] stageSkies;

	/// <summary>
	/// Each row is (fromScore, runSpeed, musicPitch, groundSpeed) per the StageData constructor;
	/// once the score exceeds a row's fromScore the stage advances, and that row sets the new
	/// speeds.
	/// </summary>
	private StageData[] stageData = {
		new StageData(50000L,    1.1f,  1.02f, 1.20f ),
		new StageData(100000L,   1.15f, 1.04f, 1.40f ),
		new StageData(250000L,   1.2f,  1.06f, 1.60f ),
		new StageData(500000L,   1.25f, 1.08f, 1.80f ),
		new StageData(1000000L,  1.3f,  1.10f, 2.00f ),
		new StageData(2000000L,  1.35f, 1.11f, 2.20f ),
		new StageData(5000000L,  1.4f,  1.12f, 2.40f ),
		new StageData(10000000L, 1.45f, 1.13f, 2.50f ),
		new StageData(50000000L, 1.5f,  1.14f, 2.60f ),
		new StageData(100000000L,1.6f,  1.15f, 2.70f )
	};

	public Animator dinoAnimator;

	private Animator anim;
	private bool moving;
	private float startMove;
	private Vector3 newPos = new Vector3();
	/// <summary>
	/// Lane width; starting from x 0 the character reaches -1.5, 0 and 1.5, because a move is
	/// allowed only while x lies inside the outer lane.
	/// </summary>
	private float moveSize = 1.5f;
	private Vector3 startPos;
	private bool dead = false;
	private bool started = false;
	private float touchDeltaX;
	private float touchDeltaY;

	private Vector3 cameraStartPosition;
	private Quaternion cameraStartRotation;
	private Vector3 cameraPosition = new Vector3(0f, 7f, -4.2f);
	private Quaternion cameraRotation = new Quaternion(0.3f, 0f, 0f, 1f);
	private float cameraTime;

	private Vector3[] laserEndsDefault = new Vector3[2];
	private LineRenderer[] laserRenderers = new LineRenderer[2];
	private string saveName;

	private PlayServicesControl playServices;

	private bool camRotateDone = false;
	private System.Random rand = new System.Random();
	public AudioClip[] soundtracks;
	public AudioSource music;
	public AudioSource laser;
	public AudioSource jump;
	public AudioSource die;
	public AudioSource egg;
	public AudioSource bite;
	public AudioSource roar;
	public AudioSource stomp;
	public AudioSource growl;
	public PlayServicesControl gameServices;
	private int stage = 0;
	private float rot = 0.0f;
	private Material skyBoxMaterial;
	public GoogleAnalyticsV3 analyt;

	public PersistentData persData = new PersistentData();

	public float speedFactor = 1.0f;

	public enum DieReason {
		HUNGER,
		ENEMY,
		MINE
	}

	private void Awake () {
		Screen.fullScreen = false;
		anim = GetComponent<Animator>();
		cameraStartPosition = camera.transform.position;
		cameraStartRotation = camera.transform.rotation;
		laserRenderers[0] = laserElements[0].GetComponent<LineRenderer>();
		laserRenderers[1] = laserElements[1].GetComponent<LineRenderer>();
		playServices = GetComponent<PlayServicesControl>();
		laserEndsDefault[0] = new Vector3(0.15f, 0f, -50f);
		laserEndsDefault[1] = new Vector3(-0.15f, 0f, -50f);
		// LoadData must run before ReloadSkin and the sign-in check, since both read persData.
		LoadData();
		ReloadSkin();
		if(!persData.skipSignIn) {
			gameServices.SignIn();
		}
	}
	void Start() {
		try {
			analyt.LogScreen("LaserRaptorScreen");
		} catch {}

		skyBoxMaterial = camera.GetComponent<Skybox>().material;
	}

	private void Update() {
		if(dead || !started) {
			return;
		}

		if(!camRotateDone && camera.transform.position != cameraPosition && camera.transform.rotation != cameraRotation) {
			// The camera eases from its scene pose to the play view as cameraTime grows, and the
			// rest of Update is skipped until it arrives.
			camera.transform.position = Vector3.Lerp(cameraStartPosition, cameraPosition, cameraTime);
			camera.transform.rotation = Quaternion.Lerp(cameraStartRotation, cameraRotation, cameraTime);
			cameraTime += Time.deltaTime;
			return;
		}
		else {
			camRotateDone = true;
			camShake.enabled = true;
		}

		if(laserProgress < 1f) {
			// A modifier of 25 gives 11 - 2.5 = 8.5 seconds to recharge fully.
			laserProgress += Time.deltaTime / (11f - persData.laserModifier / 10f);
		}
		InputCheck();
	}

	private void FixedUpdate() {
		// Sky rotation runs before the early return, so it keeps turning before a round and after
		// death.
		rot += Time.deltaTime;
		rot %= 360;

		skyBoxMaterial.SetFloat("_Rotation", rot);

		if (dead || !started) {
			return;
		}

		if(moving) {
			if(startMove > 1f) {	// vector interpolation value is 0...1
				moving = false;
			}
			// With moveSpeed 0.2 a lane change takes 0.2 s; Lerp clamps above 1, so the last step
			// lands exactly on newPos and the flag clears on the next fixed step.
			startMove += Time.deltaTime / moveSpeed;
			gameObject.transform.position = Vector3.Lerp(startPos, newPos, startMove);
		}
		// Drain per second is 1 / (0.666 + hungerModifier/150): modifier 0 drains about 1.5 per
		// second, so a full 100 lasts about 67 s, and modifier 50 drains about 1.0.
		hunger -= Time.deltaTime / (0.666f + (persData.hungerModifier / 150f));
		if(hunger < 0f) {
			hunger = 0f;
			Die(DieReason.HUNGER);
		}

		// At most one stage is passed per fixed step; NextStage runs a second later and reads row
		// stage - 1, e.g. score 60000 passes 50000, stage becomes 1 and row 0 sets ground speed
		// 1.20.
		if (stage < stageData.Length && stageData[stage].fromScore < score) {
			stage++;
			Invoke("NextStage", 1);
		}
	}



	/// <summary>
	/// Waits out the current clip, picks a different random soundtrack, plays it and restarts
	/// itself; StopAllCoroutines in Die ends the chain.
	/// </summary>
	private IEnumerator nextClip() {
		yield return new WaitForSeconds(music.clip.length);
		AudioClip nextclip;
		do {
			nextclip = soundtracks[rand.Next() % soundtracks.Length];
		}
		while(nextclip == music.clip);
		music.clip = nextclip;
		music.Play();
		StartCoroutine(nextClip());
	}

	private void NextStage() {
		// Skies are chosen by modulo, so with more stages than sky materials they repeat from the
		// start.
		skyBoxMaterial = stageSkies[stage % stageSkies.Length];
		camera.GetComponent<Skybox>().material = skyBoxMaterial;
		speedFactor = stageData[stage - 1].groundSpeed;
		dinoAnimator.speed = stageData[stage - 1].runSpeed;
		music.pitch = stageData[stage - 1].musicPitch;
		stomp.pitch = stageData[stage - 1].runSpeed;
		camShake.shake = 1f;
		growl.Play();
		uiControl.NextStageEffect();
	}

	/// <summary>
	/// Ends the round and records the best score; Die saves only once the tutorial has reached step
	/// 5.
	/// </summary>
	public void Die(DieReason reason) {
		try {
			analyt.LogEvent("game", "die", string.Empty, 0L);
		} catch {}

		anim.SetTrigger("die");
		uiControl.SetDeathReasonText(reason);
		dead = true;
		if(persData.bestScore < score) {
			persData.bestScore = score;
		}
		gameServices.RoundOver(score);
		if(persData.tutorialStep >= 5) {
			SaveData();
		}
		if(persData.sfx) {
			die.Play();
		}
		music.Stop();
		StopAllCoroutines();
	}

	/// <summary>
	/// Resets round state; below tutorial step 5 the laser starts at 100, and any value of 1 or
	/// more counts as charged.
	/// </summary>
	public void StartRunning() {
		anim.SetTrigger("start");
		started = true;
		dead = false;
		score = 0;
		hunger = 100f;
		laserProgress = 0f;
		persData.totalGames++;
		if(persData.tutorialStep < 5) {
			laserProgress = 100f;
		}
		try {
			analyt.LogEvent("game", "start", string.Empty, 0L);
		} catch {}
		if(persData.music) {
			music.clip = soundtracks[rand.Next() % soundtracks.Length];
			music.Play();
			StartCoroutine(nextClip());
		}
	}

	public void Eat(float val) {
		hunger += val;
		if(hunger > 100f) {
			hunger = 100f;
		}

		try {
			analyt.LogEvent("game", "eat", string.Empty, 0L);
		} catch {}
		if(persData.sfx) {
			bite.Play();
		}
		persData.totalMeat++;
		uiControl.PulseHungerIcon();
		playServices.achiCheck(score);
	}

	/// <summary>
	/// Integer division truncates the bonus: val 1000 with pointsModifier 15 adds 1150, while val 5
	/// with modifier 15 adds only 5.
	/// </summary>
	public void GainScore(int val) {
		score += (val + val * persData.pointsModifier / 100);
	}

	public void TakeEgg(Vector3 pos) {
		// The effect is parented to the in-game canvas without keeping its world position, and is
		// removed after a second, when the egg counter refreshes.
		GameObject eggEffect = Instantiate(eggTaken);
		eggEffect.transform.SetParent(uiControl.inGameCanvas.gameObject.transform, false);
		Destroy(eggEffect, 1f);
		uiControl.Invoke("UpdateEggCount", 1f);
		GainScore(10000);
		persData.eggs++;
		persData.totalEggs++;
		if(persData.sfx) {
			egg.Play();
		}
		// Saved at once, so collected eggs are stored before the round ends.
		SaveData();
		playServices.achiCheck(score);

		try {
			analyt.LogEvent("game", "egg", string.Empty, 0L);
		} catch {}
	}

	public bool IsDead() {
		return dead;
	}

	public bool Started() {
		return started;
	}

	public bool IsJumping() {
		return anim.GetCurrentAnimatorStateInfo(0).IsName("Allosaurus_Jump");
	}

	public void ShootLaser() {
		// A shot needs a full charge; below tutorial step 3 it is ignored, and at step 3 it also
		// advances the tutorial.
		if(dead || !started || laserProgress < 1f) {
			return;
		}
		if(persData.tutorialStep == 3) {
			NextTutorStep();
		}
		else if(persData.tutorialStep < 3) {
			return;
		}

		try {
			analyt.LogEvent("game", "laser", string.Empty, 0L);
		} catch {}
		if(persData.tutorialStep >= 5) {
			persData.totalShots++;
		}
		Vector3 rayEnd = new Vector3(laserRenderers[0].bounds.center.x, laserRenderers[0].bounds.center.y, laserRenderers[0].bounds.center.z + 100f);
		RaycastHit[] hits = Physics.RaycastAll(laserRenderers[0].bounds.center - laserRenderers[0].bounds.extents, rayEnd);
		GameObject robot = null;
		// Among hits whose object name starts with "Robot", keeps the one closest to the
		// character.
		foreach(RaycastHit hit in hits) {
			if(hit.collider.gameObject.name.StartsWith("Robot")) {
				GameObject tempRobot = hit.collider.gameObject;
				if(robot == null || Vector3.Distance(gameObject.transform.position, tempRobot.transform.position) < Vector3.Distance(gameObject.transform.position, robot.transform.position)) {
					robot = tempRobot;
				}
			}
		}
		// The robot is flagged destroyed on its RunObstacle, exploded, and scores 5000 before
		// bonus; the explosion sound is muted when sfx is off.
		if(robot != null) {
			laserRenderers[0].SetPosition(1, gameObject.transform.TransformPoint(robot.transform.position));
			laserRenderers[1].SetPosition(1, gameObject.transform.TransformPoint(robot.transform.position));
			RunObstacle obs = robot.GetComponent<RunObstacle>();
			obs.destroyed = true;
			GameObject e = Instantiate(explosion, robot.transform.position, robot.transform.rotation);

			if(!persData.sfx) {
				AudioSource exSource = e.GetComponent<AudioSource>();
				if(exSource != null) {
					exSource.volume = 0f;
				}
			}

			camShake.shake = 0.2f;
			Destroy(e, 1f);
			GainScore(5000);
			persData.totalRobots++;
			playServices.achiCheck(score);
		}
		// Beams show for 0.25 s and the charge restarts from 0; StopLaser then hides them and
		// restores the default beam ends.
		foreach(GameObject lase in laserElements) {
			lase.SetActive(true);
		}
		if(persData.sfx) {
			laser.Play();
		}
		laserProgress = 0f;
		Invoke("StopLaser", 0.25f);
	}

	/// <summary>
	/// Steps advance on right move (0), left move (1), jump (2) and laser (3);
	/// TutorHandControl.LastStep also calls this, and from step 5 on the tutorial animator is no
	/// longer triggered.
	/// </summary>
	public void NextTutorStep() {
		persData.tutorialStep++;
		print("TutorStep: " + persData.tutorialStep);
		if(persData.tutorialStep < 5) {
			tutorialAnimator.SetTrigger("next");
		}
	}

	private void StopLaser() {
		foreach(GameObject lase in laserElements) {
			lase.SetActive(false);
		}
		laserRenderers[0].SetPosition(1, laserEndsDefault[0]);
		laserRenderers[1].SetPosition(1, laserEndsDefault[1]);
	}

	private void InputCheck() {
		// Swipe distance is summed from the first touch's Began to its Ended phase, and MoveLeft,
		// MoveRight and MoveUp judge the total when it ends.
		if(Input.touchCount > 0) {
			if(Input.GetTouch(0).phase == TouchPhase.Began) {
				touchDeltaX = 0f;
				touchDeltaY = 0f;
			}
			if(Input.GetTouch(0).phase == TouchPhase.Moved) {
				touchDeltaX += Input.GetTouch(0).deltaPosition.x;
				touchDeltaY += Input.GetTouch(0).deltaPosition.y;
			}
		}
		else {
			// With no touches, axis input is summed while the mouse button is held and reset on
			// each press.
			if(Input.GetMouseButtonDown(0)) {
				touchDeltaX = 0f;
				touchDeltaY = 0f;
			}
			if(Input.GetMouseButton(0)) {
				touchDeltaX += Input.GetAxis("Horizontal");
				touchDeltaY += Input.GetAxis("Vertical");
			}
		}

		if(MoveUp()) {
			if(persData.tutorialStep == 2) {
				NextTutorStep();
			}
			if(persData.sfx) {
				jump.Play();
			}
			try {
				analyt.LogEvent("game", "jump", string.Empty, 0L);
			} catch {}
			anim.SetTrigger("jump");
		}
		if(Input.GetKeyDown(KeyCode.A)) {
			ShootLaser();
		}

		// A new lane move starts only after the current one finishes and only toward an existing
		// lane; the target keeps y and z at 0.
		if(!moving) {
			if(MoveLeft()) {
				if(gameObject.transform.position.x > -moveSize) {
					try {
						analyt.LogEvent("game", "left", string.Empty, 0L);
					} catch {}
					if(persData.tutorialStep == 1) {
						NextTutorStep();
					}
					startPos = gameObject.transform.position;
					moving = true;
					startMove = 0f;
					newPos.Set(gameObject.transform.position.x - moveSize, 0f, 0f);
				}
			}

			if(MoveRight()) {
				if(gameObject.transform.position.x < moveSize) {
					try {
						analyt.LogEvent("game", "right", string.Empty, 0L);
					} catch {}
					if(persData.tutorialStep == 0) {
						NextTutorStep();
					}
					startPos = gameObject.transform.position;
					moving = true;
					startMove = 0f;
					newPos.Set(gameObject.transform.position.x + moveSize, 0f, 0f);
				}
			}
		}
	}

	/// <summary>
	/// A swipe counts as left when X moved more than 10 leftward and further than it moved
	/// vertically, e.g. (-40, 15) goes left; the left arrow key also counts.
	/// </summary>
	private bool MoveLeft() {
		bool result = false;

		if(Input.touchCount > 0) {
			if(Input.GetTouch(0).phase == TouchPhase.Ended) {
				result = (touchDeltaX < -10f && Mathf.Abs(touchDeltaX) > Mathf.Abs(touchDeltaY));
			}
		}
		return result || Input.GetKeyDown(KeyCode.LeftArrow);
	}

	private bool MoveRight() {
		bool result = false;

		if(Input.touchCount > 0) {
			if(Input.GetTouch(0).phase == TouchPhase.Ended) {
				result = (touchDeltaX > 10f && Mathf.Abs(touchDeltaX) > Mathf.Abs(touchDeltaY));
			}
		}
		return result || Input.GetKeyDown(KeyCode.RightArrow);
	}

	/// <summary>
	/// Up needs vertical movement over 10 that exceeds the horizontal one, e.g. (5, 30) jumps;
	/// Space also counts.
	/// </summary>
	private bool MoveUp() {
		bool result = false;

		if(Input.touchCount > 0) {
			if(Input.GetTouch(0).phase == TouchPhase.Ended) {
				result = (touchDeltaY > 10f && Mathf.Abs(touchDeltaX) < Mathf.Abs(touchDeltaY));
			}
		}
		return result || Input.GetKeyDown(KeyCode.Space);
	}

	/// <summary>
	/// A bool is stored inverted, true as 0 and false as 1, and a long as a string, since
	/// PlayerPrefs holds only int, float and string.
	/// </summary>
	public void SaveData() {
		foreach(System.Reflection.PropertyInfo pi in persData.GetType().GetProperties()) {
			if (pi.PropertyType == typeof(bool)) {
				PlayerPrefs.SetInt(pi.Name, ((bool)(pi.GetValue(persData, null)) ? 0 : 1));
			}
			else if (pi.PropertyType == typeof(Int32)) {
				PlayerPrefs.SetInt(pi.Name, (Int32)(pi.GetValue(persData, null)));
			}
			else if (pi.PropertyType == typeof(long)) {
				PlayerPrefs.SetString(pi.Name, ((long)(pi.GetValue(persData, null))).ToString());
			}
			else {
				Debug.LogError("No handler for persistent data property: " + pi.Name);
			}
		}
	}

	/// <summary>
	/// Reads each property back with the matching inversion; an absent key reads as int 0, so an
	/// absent bool loads as true, and an absent or empty long key keeps the current value.
	/// </summary>
	public void LoadData() {
		foreach(System.Reflection.PropertyInfo pi in persData.GetType().GetProperties()) {
			if (pi.PropertyType == typeof(bool)) {
				pi.SetValue(persData, PlayerPrefs.GetInt(pi.Name) == 0, null);
			}
			else if (pi.PropertyType == typeof(Int32)) {
				pi.SetValue(persData, PlayerPrefs.GetInt(pi.Name), null);
			}
			else if (pi.PropertyType == typeof(long)) {
				string value = PlayerPrefs.GetString(pi.Name);
				if(value != null && value.Length > 0) {
					pi.SetValue(persData, long.Parse(value), null);
				}
			}
			else {
				Debug.LogError("No handler for persistent data property: " + pi.Name);
			}
		}
	}

	/// <summary>
	/// Values other than 0, 1 or 2 leave the current texture in place.
	/// </summary>
	public void ReloadSkin() {
		switch(persData.useSkin) {
			case 0:
				dinoRenderer.material.mainTexture = skin1;
				break;
			case 1:
				dinoRenderer.material.mainTexture = skin2;
				break;
			case 2:
				dinoRenderer.material.mainTexture = skin3;
				break;
		}
	}

	public class StageData{
		public long fromScore;
		public float runSpeed;
		public float musicPitch;
		public float groundSpeed;

		public StageData(long fs, float rs, float mp, float gs) {
			fromScore = fs;
			runSpeed = rs;
			musicPitch = mp;
			groundSpeed = gs;
		}

	}
}
