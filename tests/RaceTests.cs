/*
 * Checks the race through the example host. Each test starts from a fresh Level1 built by the
 * constructor, feeds command lines through Race.Run, and then checks the car, the front wheel, the
 * interface, the prefs and the console lines printed for sounds and ads. A frame lasts 0.02 s at
 * full time scale, so the frame counts in the tests are timings: 50 frames make one second. The
 * helpers read the static instances afresh on each use, because a level load replaces them.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The engine's state is static: one test at a time, each from a fresh Level1.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class RaceTests
{
	/// <summary>
	/// Console output is redirected here, so Count can count the sound and ad lines that a test
	/// caused.
	/// </summary>
	readonly StringWriter output = new StringWriter();
	static Car car => Car.Static;
	static Ace_IngameUiControl ui => Ace_IngameUiControl.Static;
	static WheelCollider wheel => car.wheelColliders[0];
	static int coins => PlayerPrefs.GetInt("TotalCoins");
	static Vector3 CheckPoint(int i) => GameController.Static.checkPoints[i].position;

	public RaceTests()
	{
		// Prefs and input are static and survive a level load, so they are cleared before
		// Race.Load builds the new Level1.
		PlayerPrefs.DeleteAll();
		Input.held.Clear();
		Input.axes.Clear();
		Console.SetOut(output);
		Race.Load();
	}

	/// <summary>
	/// Every line must return null, so an unknown command or a missing collider fails the test at
	/// once.
	/// </summary>
	static void Run(params string[] lines)
	{
		foreach (string line in lines)
			Assert.Null(Race.Run(line));
	}

	int Count(string line) => output.ToString().Split('\n').Count(l => l.Trim() == line);

	/// <summary>
	/// Compares at one decimal, as Vector3.ToString prints: 0.04 and 0.0 both give "0.0".
	/// </summary>
	static void Near(Vector3 expected, Vector3 actual) => Assert.Equal(expected.ToString(), actual.ToString());

	static void Drive(float speed) => car.m_rigidBody.velocity = car.transform.forward * speed;

	[Fact]
	public void LevelStartSpawnsTheCarAtItsStartForTheSpeedometerOrReusesOneTaggedPlayer()
	{
		GameObject player = GameController.Static.playerobject;
		Assert.NotSame(GameController.Static.playerCars[0], player);
		Near(CheckPoint(0), player.transform.position);
		Assert.Same(player.GetComponent<Rigidbody>(), UnityEngine.Object.FindObjectOfType<SpeedoMeter>().carRigidBody);
		// With the prefab made active, the tagged car already in the scene is reused, and no
		// second Player appears.
		Engine.makeLevel = level =>
		{
			Race.MakeLevel(level);
			Engine.scene.Find(g => g.name == "Car").SetActive(true);
		};
		Application.LoadLevel("Level1");
		Assert.Same(GameController.Static.playerCars[0], GameController.Static.playerobject);
		Assert.Single(Engine.scene, g => g.tag == "Player");
	}

	[Fact]
	public void ThrottleAndSteeringDriveTheCar()
	{
		Run("axis Vertical 1", "axis Horizontal 1", "frames 20");
		Assert.Equal(car.maxTorque, wheel.motorTorque);
		Assert.InRange(wheel.steerAngle, car.End, car.start);
		Assert.True(car.transform.rotation.eulerAngles.y > 0);
		Assert.True(car.transform.position.z > 0);
		Near(wheel.transform.position, car.tireMeshes[0].position);
		Assert.Equal(2, SoundController.Static.engineSource.pitch);
	}

	[Fact]
	public void TorqueIsReversedAtTheSpeedLimitAndReverseStopsACarRollingOnTheGround()
	{
		Run("axis Vertical 1");
		// Half a unit under the limit keeps full torque; exactly at the limit, torque turns
		// negative.
		Drive(car.speedLimit - 0.5f);
		Run("frames 2");
		Assert.Equal(car.maxTorque, wheel.motorTorque);
		Drive(car.speedLimit);
		Run("frames 1");
		Assert.Equal(-car.maxTorque, wheel.motorTorque);
		// Off the ground, reversing leaves the speed unchanged; once the wheel is grounded again,
		// one frame stops the car.
		wheel.isGrounded = false;
		Run("axis Vertical -1", "frames 2");
		Assert.Equal(car.speedLimit, car.m_rigidBody.velocity.z);
		wheel.isGrounded = true;
		Run("frames 1");
		Assert.Equal(Vector3.zero, car.m_rigidBody.velocity);
	}

	[Fact]
	public void SpeedometerShowsTheForwardSpeedInKmH()
	{
		// 5 m/s times 3.6 gives 18 km/h.
		Drive(5);
		Run("frames 1");
		Assert.Equal("18 km/h", UnityEngine.Object.FindObjectOfType<SpeedoMeter>().speedText.text);
	}

	[Fact]
	public void BoostNeedsMoreThanATenthAndDoublesSteerAndTorque()
	{
		// A kinematic body gains no speed, and a reduce count of 0 keeps the bar fixed, so only
		// the 0.1 threshold decides: 0.1 does not boost, 0.11 does.
		car.m_rigidBody.isKinematic = true;
		ui.nitrousReduceCount = 0;
		ui.nitrousEnergy = 0.1f;
		Run("axis Vertical 1", "axis Horizontal 1", "hold Space", "frames 2");
		Assert.Equal(car.start, wheel.steerAngle);
		Assert.Equal(car.maxTorque, wheel.motorTorque);
		ui.nitrousEnergy = 0.11f;
		Run("frames 1");
		Assert.Equal(car.start * 2, wheel.steerAngle);
		Assert.Equal(car.maxTorque * 2, wheel.motorTorque);
	}

	[Fact]
	public void HeldBoosterBoostsAtItsRatesThenTheBarRefillsUpToOne()
	{
		Run("hold Space", "frames 2");
		float before = ui.nitrousEnergy, speed = car.m_rigidBody.velocity.z;
		Run("frames 1");
		// The drain per frame is the reduce rate less the refill rate, times the 0.02 s frame.
		Assert.Equal(before - (ui.nitrousReduceCount / 300 - ui.nitrousReduceCount / 2000) * 0.02f, ui.nitrousEnergy, 1e-5f);
		Assert.True(car.m_rigidBody.velocity.z > speed);
		Assert.Equal(car.maxTorque * 2, wheel.motorTorque);
		Assert.True(car.fire.enableEmission);
		Assert.True(Camera.main.fieldOfView > 60);
		Run("release Space", "frames 2");
		before = ui.nitrousEnergy;
		Run("frames 1");
		Assert.Equal(before + ui.nitrousReduceCount / 2000 * 0.02f, ui.NitrousBar.fillAmount, 1e-5f);
		Assert.False(car.fire.enableEmission);
		// Two refills take 0.9995 past 1, so this checks the bar is capped at 1.
		ui.nitrousEnergy = 0.9995f;
		Run("frames 2");
		Assert.Equal(1, ui.nitrousEnergy);
	}

	[Fact]
	public void ACheckpointCountsOnceNotWithinASecondOfTheLastAndIsWhereAFallRespawns()
	{
		// This first pass comes within a second of the level start and is not counted; 60 frames
		// make 1.2 s, and then CheckPoint2 right after CheckPoint1 is too soon.
		Run("pass CheckPoint1");
		Assert.Equal(0, Car.checkPointCount);
		Run("frames 60", "pass CheckPoint1", "pass CheckPoint2");
		Assert.Equal(1, Car.checkPointCount);
		Assert.Equal(1, Count("sound: CheckPoint"));
		// A counted checkpoint no longer has an enabled collider, so passing it again returns an
		// error.
		Assert.NotNull(Race.Run("pass CheckPoint1"));
		Run("hit Bounds");
		Near(CheckPoint(1), car.transform.position);
		Run("frames 60", "pass CheckPoint2");
		Assert.Equal(2, Car.checkPointCount);
	}

	[Fact]
	public void AFallCostsOneChanceUntilReArmedAndHoldsTheCarAtTheClampedCheckpointWithFullNitrous()
	{
		Drive(5);
		ui.nitrousEnergy = 0.5f;
		// The second hit costs nothing until Container1 re-arms the fall; the car goes back to the
		// start with no velocity.
		Run("frames 10", "hit Bounds", "hit Bounds");
		Assert.Equal(2, ui.chancesCount);
		Near(CheckPoint(0), car.transform.position);
		Assert.Equal(Vector3.zero, car.m_rigidBody.velocity);
		Assert.Equal(1, ui.nitrousEnergy);
		Run("hit Container1", "hit Bounds", "frames 4");
		Assert.Equal(1, ui.chancesCount);
		// The body stays kinematic after four frames and is free again after six.
		Assert.True(car.m_rigidBody.isKinematic);
		Run("frames 2");
		Assert.False(car.m_rigidBody.isKinematic);
		// A count past the last index is clamped to 3, the fourth checkpoint.
		Car.checkPointCount = 7;
		Run("hit Bounds");
		Assert.Equal(3, Car.checkPointCount);
		Near(CheckPoint(3), car.transform.position);
	}

	[Fact]
	public void TheFirstFinishTouchStopsTheCarAndOpensTheFinishMenuWithTheBestTimeCoinsAndAnAdEvent()
	{
		int raised = 0;
		Ace_IngameUiControl.showAdsOnFinish += (sender, e) => raised++;
		Run("axis Vertical 1", "hold Space", "frames 20", "hit LevelFinish", "hit LevelFinish");
		Assert.Equal(Vector3.zero, car.m_rigidBody.velocity);
		Assert.Equal(car.brakeForce * 10, wheel.brakeTorque);
		Assert.False(car.enabled);
		Assert.False(car.fire.enableEmission);
		Assert.Equal(1, Count("sound: claps"));
		// The finish menu opens between 14 and 16 frames after the finish, and the ad event fires
		// 48 to 52 frames after that.
		Run("frames 14");
		Assert.False(ui.gamefinishmenuparent.activeSelf);
		Run("frames 2");
		Assert.True(ui.gamefinishmenuparent.activeSelf);
		Assert.Equal(ui.currentRaceTime, ui.BestRaceTime);
		Assert.Equal(110, coins);
		Assert.Equal(1, PlayerPrefs.GetInt("Level1"));
		Run("frames 48");
		Assert.Equal(0, raised);
		Run("frames 4");
		Assert.Equal(1, raised);
		float best = ui.BestRaceTime;
		// 200 frames make this race slower, so the best time stays and only 10 coins are added; a
		// faster race adds 110.
		Run("click PlayAgain", "frames 200", "hit LevelFinish", "frames 20");
		Assert.Equal(best, ui.BestRaceTime);
		Assert.Equal(120, coins);
		Run("click PlayAgain", "hit LevelFinish", "frames 20");
		Assert.True(ui.BestRaceTime < best);
		Assert.Equal(230, coins);
	}

	[Fact]
	public void HudShowsTheRaceTimeAndTheChancesLeft()
	{
		// A time scale of 0 adds no time in the frame: 83.25 s shows as 1 minute, 23 s and 250 ms.
		Time.timeScale = 0;
		Time.timeSinceLevelLoad = 83.25f;
		Run("hit Bounds", "frames 1");
		Assert.Equal("1M:  23S:  250Ms", ui.Score.text);
		Assert.Equal("2", ui.chances.text);
	}

	[Fact]
	public void LeavingAContainerScoresAPoint()
	{
		Run("leave Container1");
		Assert.Equal(1, ui.ingamescore);
	}

	[Fact]
	public void GameOverComesOnlyBelowZeroChancesThenEscapeLeadsToMainMenu()
	{
		// Three chances, each re-armed by Container1: the third fall leaves 0 without ending the
		// game, and only the fourth does.
		Run("hit Bounds", "hit Container1", "hit Bounds", "hit Container1", "hit Bounds", "frames 1");
		Assert.Equal(0, ui.chancesCount);
		Assert.False(ui.gameendmenuparent.activeSelf);
		Run("hit Container1", "hit Bounds", "frames 1");
		Assert.True(ui.gameendmenuparent.activeSelf);
		Assert.Equal(0, AudioListener.volume);
		ui.nitrousEnergy = 0.5f;
		// With the game over, five frames leave the nitrous bar unchanged.
		Run("frames 5");
		Assert.Equal(0.5f, ui.nitrousEnergy);
		Run("press Escape");
		Assert.Equal("MainMenu", Application.loadedLevelName);
	}

	[Fact]
	public void EscapeAndThePauseButtonsPauseAndResume()
	{
		Run("press Escape");
		Assert.Equal(0, Time.timeScale);
		Assert.True(ui.Resumemenuparent.activeSelf);
		Run("press Escape");
		Assert.Equal(1, Time.timeScale);
		Assert.True(ui.pausemenuparent.activeSelf);
		Run("click Pause");
		Assert.Equal(0, Time.timeScale);
		Run("click Resume");
		Assert.Equal(1, Time.timeScale);
		ui.nitrousEnergy = 0;
		// Escape while paused resumes play, which brings the volume back and lets the bar refill.
		Run("click Pause", "press Escape", "frames 1");
		Assert.Equal(1, AudioListener.volume);
		Assert.True(ui.nitrousEnergy > 0);
	}

	[Fact]
	public void ReplaySpendsAChanceWhileOneRemainsAndHidesRetryAtTheLast()
	{
		Drive(5);
		Run("frames 10", "click Replay");
		Assert.Equal(2, ui.chancesCount);
		Near(CheckPoint(0), car.transform.position);
		Assert.True(ui.RetryButton.activeSelf);
		Run("click Replay", "click Replay");
		Assert.Equal(0, ui.chancesCount);
		Assert.False(ui.RetryButton.activeSelf);
		Run("click Replay");
		Assert.Equal(0, ui.chancesCount);
	}

	[Fact]
	public void MenuButtonsLoadTheirLevels()
	{
		GameController first = GameController.Static;
		Run("click PlayAgain");
		Assert.Equal("Level1", Application.loadedLevelName);
		Assert.NotSame(first, GameController.Static);
		Run("click NextLevel");
		Assert.Equal("Level2", Application.loadedLevelName);
		Run("click comingsoon");
		Assert.Equal("UpGradeLevel", Application.loadedLevelName);
		// UpGradeLevel has no UI to click, so Level1 is loaded again first.
		Race.Load();
		Run("click Home");
		Assert.Equal("MainMenu", Application.loadedLevelName);
	}

	[Fact]
	public void EveryMenuActionShowsTheReadyInterstitialAndLoadsTheNext()
	{
		Run("click Resume");
		// Resume readies the ad; clearing the output leaves only the two Replay ads to count.
		output.GetStringBuilder().Clear();
		Run("click Replay", "click Replay");
		Assert.Equal(2, Count("ad: interstitial"));
	}

	[Fact]
	public void SoundsPlayUnlessMutedAndTheNitrousLoopStartsOnce()
	{
		Run("hold Space", "frames 10");
		Assert.Equal(1, Count("sound: nitrous"));
		Run("release Space", "frames 2");
		Assert.False(SoundController.Static.nitrousSource.isPlaying);
		// The click counts show that a click makes no sound while the listener is muted.
		Run("click Pause", "click Replay");
		Assert.Equal(0, AudioListener.volume);
		Assert.Equal(1, Count("sound: click"));
		Run("click Resume", "click Replay");
		Assert.Equal(1, AudioListener.volume);
		Assert.Equal(2, Count("sound: click"));
	}
}
