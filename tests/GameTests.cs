/*
 * Drives the example's scene through Game.Command, Engine.Run and direct Input, then checks the
 * player, the UI and saved PlayerPrefs. The constructor points PlayerPrefs at a fresh temporary
 * file and redirects console output into log, so tests can search what was logged. Start can first
 * save tutorialStep 5 and then builds a Game, which resets the engine and rereads the file.
 * Parallel runs are turned off because the engine, Input, Console and the PlayerPrefs path are all
 * static.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test runs on the example's own scene, with a fresh PlayerPrefs file.
public class GameTests : IDisposable {
	private StringWriter log = new StringWriter();
	private Game game;
	private PlayerController player { get { return game.player; } }

	public GameTests() {
		// Setting the path drops cached prefs; the new temporary file is empty, so it reads as no
		// keys.
		PlayerPrefs.path = Path.GetTempFileName();
		Console.SetOut(log);
	}

	public void Dispose() {
		File.Delete(PlayerPrefs.path);
	}

	private void Start(bool tutorialDone, params string[] commands) {
		if(tutorialDone) {
			// This is written before Game's reset drops the cache, so the new scene reads it back.
			PlayerPrefs.SetInt("tutorialStep", 5);
		}
		game = new Game();
		foreach(string c in commands) {
			game.Command(c);
		}
	}

	private GameObject[] Named(string name) {
		// Every object has a Transform, so this finds every active object with the name; inactive
		// ones are missed.
		return UnityEngine.Object.FindObjectsOfType<Transform>().Select(t => t.gameObject).Where(o => o.name == name).ToArray();
	}

	[Fact]
	public void PlayMovesTheCameraThenShakesPlaysMusicAndTheSkyTurns() {
		PlayerPrefs.SetInt("hungerModifier", 150);
		Start(false);
		Material sky = player.stageSkies[0];
		Assert.True(sky.GetFloat("_Rotation") > 0f);
		player.StartRunning();
		Engine.Run(0.9f);
		Assert.False(player.camShake.enabled);
		// Together with the check above, this shows the shake turns on between 0.9 and 1.1 seconds
		// after StartRunning.
		Engine.Run(0.2f);
		Assert.True(player.camShake.enabled);
		Assert.Equal(new Vector3(0f, 7f, -4.2f), player.camera.transform.position);
		AudioClip first = player.music.clip;
		Assert.Contains(first, player.soundtracks);
		float turned = sky.GetFloat("_Rotation");
		Engine.Run(first.length);
		Assert.NotEqual(first, player.music.clip);
		Assert.True(player.music.isPlaying);
		Assert.True(sky.GetFloat("_Rotation") > turned);
		Assert.Contains("Analytics screen: LaserRaptorScreen", log.ToString());
		Assert.Contains("Analytics event: game start", log.ToString());
	}

	[Fact]
	public void LanesStopAtTheEdgesAndAMoveDuringAMoveIsIgnored() {
		// The lanes are 1.5 apart: two rights stop at 1.5.
		Start(true, "play", "right", "right");
		Assert.Equal(1.5f, player.transform.position.x);
		game.Command("swipe left");
		Assert.Equal(0f, player.transform.position.x);
		Input.keysDown.Add(KeyCode.LeftArrow);
		Engine.Step();
		Input.keysDown.Add(KeyCode.RightArrow);
		Engine.Run(0.3f);
		// The right press came while the left move was running, so it was ignored and the dino
		// reached -1.5.
		Assert.Equal(-1.5f, player.transform.position.x);
	}

	[Fact]
	public void AMineMidJumpGivesPointsElseEndsTheRunAndExplodesMuted() {
		PlayerPrefs.SetInt("sfx", 1);
		// The mine lands while the one-second jump is on, so it scores 1000; after "wait 1" the
		// jump is over and the next mine kills.
		Start(true, "play", "jump", "mine");
		Assert.Equal(1000L, player.score);
		Assert.False(player.IsDead());
		game.Command("wait 1");
		game.Command("mine");
		Assert.True(player.IsDead());
		Assert.Equal("You stepped on a mine", game.ui.deathReasonText.text);
		Assert.True(game.items["mine"].GetComponent<RunObstacle>().destroyed);
		// This is the copy of the explosion, not the template; with sfx saved as 1, which loads as
		// false, it plays at volume 0.
		AudioSource boom = UnityEngine.Object.FindObjectsOfType<AudioSource>().Single(s => s.gameObject.name == "Explosion" && s.gameObject != player.explosion);
		Assert.Equal(0f, boom.volume);
	}

	[Fact]
	public void TheLaserHitsTheNearerRobotOnlyAfterTutorialStep3AndRecharges() {
		Start(false, "play", "robot", "laser");
		GameObject near = game.items["robot"];
		Assert.False(near.GetComponent<RunObstacle>().destroyed);
		// A second Start builds a new scene; "right" puts the dino and the robot in lane 1.5.
		Start(true, "play", "wait 11", "right", "robot");
		near = game.items["robot"];
		// The copy stands 3 units further ahead, so only the nearer robot should be hit.
		GameObject far = UnityEngine.Object.Instantiate(near, near.transform.position + new Vector3(0f, 0f, 3f), Quaternion.identity);
		Input.keysDown.Add(KeyCode.A);
		Engine.Step();
		Assert.True(player.laserElements[0].activeSelf);
		Assert.Equal(0f, player.laserProgress);
		Engine.Run(0.3f);
		Input.keysDown.Add(KeyCode.A);
		Engine.Step();
		Assert.False(player.laserElements[0].activeSelf);
		Assert.True(near.GetComponent<RunObstacle>().destroyed);
		Assert.False(far.GetComponent<RunObstacle>().destroyed);
		Assert.Equal(5000L, player.score);
		Assert.Equal(1, player.persData.totalRobots);
		// The recharge ends between about 10.8 and 11.1 seconds after the second press.
		Engine.Run(10.5f);
		Assert.True(player.laserProgress < 1f);
		Engine.Run(0.3f);
		Assert.True(player.laserProgress >= 1f);
	}

	[Fact]
	public void MeatFeedsUpToAHundredAndAnEggIsSavedAtOnceAndCountedAfterASecond() {
		PlayerPrefs.SetInt("pointsModifier", 15);
		Start(true, "play", "wait 30");
		float hunger = player.hunger;
		game.Command("meat");
		Assert.InRange(player.hunger, hunger + 19f, hunger + 20f);
		Assert.Equal(1150L, player.score);
		Assert.False(game.items["meat"].activeSelf);
		Assert.True(game.ui.hungerIcon.GetCurrentAnimatorStateInfo(0).IsName("Pulse"));
		game.Command("meat");
		game.Command("meat");
		Assert.InRange(player.hunger, 99f, 100f);
		game.Command("egg");
		Assert.Equal(1, PlayerPrefs.GetInt("eggs"));
		// The egg is saved at once, while the counter text changes only after a second.
		Assert.Equal("0", game.ui.eggCountText.text);
		Assert.Single(Named("EggEffect"), o => o.transform.parent == game.ui.inGameCanvas.transform);
		game.Command("wait 1");
		Assert.Equal("1", game.ui.eggCountText.text);
		Assert.DoesNotContain(Named("EggEffect"), o => o.transform.parent != null);
	}

	[Fact]
	public void AWallEndsTheRunKeepsTheBestScoreAndReportsItWhenSignedIn() {
		PlayerPrefs.SetInt("skipSignIn", 1);
		Start(true, "play", "egg", "wall");
		Assert.True(player.IsDead());
		Assert.Equal("You ran into an obstacle", game.ui.deathReasonText.text);
		Engine.Run(player.music.clip.length);
		Assert.False(player.music.isPlaying);
		Assert.Contains("Reported achievement score-10000", log.ToString());
		// The egg and the wall leave a score of 10000, exactly the first achievement's threshold.
		Assert.Contains("Reported score 10000 to best-scores", log.ToString());
		// A new scene rereads the file, so this checks the saved best score.
		Start(false);
		Assert.Equal(10000L, player.persData.bestScore);
	}

	[Fact]
	public void InTheTutorialADeathSavesNothingAndUnsignedScoresAreRefused() {
		Start(false, "play", "wall");
		Assert.Equal(0L, player.persData.bestScore);
		// "" is what GetString gives for a missing key, so nothing was saved.
		Assert.Equal("", PlayerPrefs.GetString("bestScore"));
		Assert.Contains("Refused, not signed in: score 0", log.ToString());
	}

	[Fact]
	public void HungerEndsTheRunAfterAbout66Seconds() {
		// Counting play's own second, the dino is alive at about 65 seconds and dead by about 67.
		Start(true, "play", "wait 64");
		Assert.False(player.IsDead());
		game.Command("wait 2");
		Assert.True(player.IsDead());
		Assert.Equal("You starved", game.ui.deathReasonText.text);
	}

	[Fact]
	public void APassedStageSpeedsUpOneSecondLater() {
		Start(true, "play");
		// 50001 passes the stage score; the tests below show its effects arrive between 0.9 and
		// 1.1 seconds later.
		player.GainScore(50001);
		Engine.Run(0.9f);
		Assert.Equal(1f, player.speedFactor);
		Engine.Run(0.2f);
		Assert.Equal(1.2f, player.speedFactor);
		Assert.Equal(1.1f, player.dinoAnimator.speed);
		Assert.Equal(1.02f, player.music.pitch);
		Assert.Same(player.stageSkies[1], player.camera.GetComponent<Skybox>().material);
		Assert.True(player.camShake.shake > 0.5f);
		Assert.True(game.ui.stageEffect.GetCurrentAnimatorStateInfo(0).IsName("Shown"));
		Assert.Contains("Sound: growl", log.ToString());
	}

	[Fact]
	public void TheTutorialEndsWithTheHandsLastStep() {
		Start(false, "play", "right", "left", "swipe up", "laser");
		Assert.Equal(4, player.persData.tutorialStep);
		Assert.False(game.readyText.gameObject.activeSelf);
		// The hand's Ready state lasts one second and then sends LastStep, which finishes the
		// tutorial.
		game.Command("wait 1");
		Assert.Equal(5, player.persData.tutorialStep);
		Assert.True(game.readyText.gameObject.activeSelf);
	}

	[Fact]
	public void ProgressIsSavedWithBoolsInvertedAndLongsAsStrings() {
		Start(false);
		Assert.True(player.persData.sfx);
		player.persData.sfx = false;
		player.persData.eggs = 7;
		player.persData.bestScore = 12345678901L;
		player.SaveData();
		// Bools are stored inverted, so sfx false becomes 1 and music true becomes 0.
		Assert.Equal(1, PlayerPrefs.GetInt("sfx"));
		Assert.Equal(0, PlayerPrefs.GetInt("music"));
		// 12345678901 exceeds the int range, so it is kept as a string.
		Assert.Equal("12345678901", PlayerPrefs.GetString("bestScore"));
		Start(false);
		Assert.False(player.persData.sfx);
		Assert.True(player.persData.music);
		Assert.Equal(7, player.persData.eggs);
		Assert.Equal(12345678901L, player.persData.bestScore);
	}

	[Fact]
	public void EachSkinGoesOnTheDino() {
		Start(false);
		Texture[] skins = { player.skin1, player.skin2, player.skin3 };
		for(int i = 0; i < 3; i++) {
			player.persData.useSkin = i;
			player.ReloadSkin();
			Assert.Same(skins[i], player.dinoRenderer.material.mainTexture);
		}
	}

	[Fact]
	public void StarLinesStayOutsideTheBandAndComeBackForward() {
		Start(false);
		Transform[] lines = Named("StarLine").Where(o => o != game.stars.starLine).Select(o => o.transform).ToArray();
		Assert.Equal(30, lines.Length);
		// The lines are the 30 clones; the template starStarLine is left out.
		Assert.All(lines, t => Assert.True(Math.Abs(t.position.x) >= 3f));
		float z = lines[0].position.z;
		Engine.Step();
		Assert.True(lines[0].position.z < z);
		// Putting it just inside the lower z bound means the next frames carry it past -100; it
		// should then reappear near the far end.
		lines[0].localPosition = new Vector3(5f, 0f, -99.9f);
		Engine.Run(0.1f);
		Assert.True(lines[0].position.z > 90f);
	}
}
