// The example plays the engine's part: it holds the build list, makes the race level's objects as
// its scene would, and passes typed input, button clicks and contacts to the stand-in engine.
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public static class Race
{
	/// <summary>
	/// Build list order: Application.LoadLevel(int) and Application.loadedLevel go by this index,
	/// so Level1 is 1 and Level2 is 2.
	/// </summary>
	public static readonly string[] Levels = { "MainMenu", "Level1", "Level2", "UpGradeLevel" };

	/// <summary>
	/// The object is in Engine.scene as soon as it is constructed, even when inactive; x and z are
	/// local to the parent when one is given, and y is always 0.
	/// </summary>
	static GameObject Make(string name, Transform parent = null, float x = 0, float z = 0, bool active = true)
	{
		GameObject made = new GameObject(name);
		made.SetActive(active);
		if (parent != null)
			made.transform.SetParent(parent);
		made.transform.localPosition = new Vector3(x, 0, z);
		return made;
	}

	/// <summary>
	/// Each component gets its own object named after it, because contacts are found by the
	/// collider's name.
	/// </summary>
	static T Add<T>(string name, Transform parent = null, float x = 0, float z = 0) where T : Component, new() => Make(name, parent, x, z).AddComponent<T>();

	static AudioClip Clip(string name) => new AudioClip { name = name };

	// Makes the objects of the race level (Level1, Level2); other levels are empty.
	public static void MakeLevel(string level)
	{
		if (!level.StartsWith("Level"))
			return;
		Make("Main Camera").AddComponent<Camera>().gameObject.tag = "MainCamera";

		// Kept inactive, so the engine neither starts it nor finds it by its Player tag; the tests
		// show the level spawning an active copy at the start checkpoint.
		GameObject carPrefab = Make("Car", active: false);
		carPrefab.tag = "Player";
		carPrefab.AddComponent<Rigidbody>();
		Car car = carPrefab.AddComponent<Car>();
		car.centerOfMass = Make("CenterOfMass", carPrefab.transform).transform;
		car.fire = Add<ParticleSystem>("Fire", carPrefab.transform, 0, -2);
		for (int i = 0; i < 4; i++)
		{
			// i % 2 * 2 - 1 puts wheels 0 and 2 at x -1 and wheels 1 and 3 at x +1; wheels 0 and 1
			// sit at z 1.5, wheels 2 and 3 at z -1.5.
			car.wheelColliders[i] = Add<WheelCollider>("WheelCollider" + i, carPrefab.transform, i % 2 * 2 - 1, i < 2 ? 1.5f : -1.5f);
			car.tireMeshes[i] = Make("Tire" + i, carPrefab.transform).transform;
		}
		// Held at the ends: 10 gives 0.5, and 20 or more gives 1.
		car.steerCurve = AnimationCurve.Linear(0, 0, 20, 1);
		car.start = 30;
		car.End = 10;
		car.speedLimit = 15;
		car.brakeForce = 100;

		// Index 0 is the start at the origin; CheckPoint i lies at z 50i (50, 100, 150) and
		// Container i halfway before it, at 50i - 25.
		Transform[] checkPoints = { Add<Collider>("StartingLocation").transform, null, null, null };
		for (int i = 1; i < 4; i++)
		{
			Add<Collider>("Container" + i, null, 0, 50 * i - 25);
			checkPoints[i] = Add<Collider>("CheckPoint" + i, null, 0, 50 * i).transform;
		}
		// RespawnPoint is a child of Bounds, so it moves with Bounds at z 100.
		Make("RespawnPoint", Add<Collider>("Bounds", null, 0, 100).transform);
		Add<Collider>("LevelFinish", null, 0, 200);

		GameController gameController = Add<GameController>("GameController");
		gameController.checkPoints = checkPoints;
		gameController.playerCars = new[] { carPrefab };

		Ace_IngameUiControl ui = Add<Ace_IngameUiControl>("Canvas");
		ui.pausemenuparent = Make("PauseButton");
		ui.Resumemenuparent = Make("PauseMenu", active: false);
		ui.gameendmenuparent = Make("GameOverMenu", active: false);
		ui.gamefinishmenuparent = Make("FinishMenu", active: false);
		ui.RetryButton = Make("RetryButton");
		ui.Score = Add<Text>("Score");
		ui.chances = Add<Text>("Chances");
		ui.NitrousBar = Add<Image>("NitrousBar");
		ui.nitrousEnergy = 1;
		ui.nitrousReduceCount = 100;

		SoundController sound = Add<SoundController>("SoundController");
		sound.audioSource = Add<AudioSource>("Effects");
		sound.nitrousSource = Add<AudioSource>("Nitrous");
		sound.nitrousSource.clip = Clip("nitrous");
		sound.engineSource = Add<AudioSource>("Engine");
		sound.clips = new[] { Clip("click"), Clip("claps"), Clip("CheckPoint") };

		Add<InputController>("InputController");
		Add<SpeedoMeter>("SpeedoMeter").speedText = Add<Text>("SpeedText");
		Add<Startpoint>("Startpoint");
	}

	public static void Load()
	{
		// Both must be set before loading, because loading calls makeLevel; the frame then runs
		// one FixedUpdate and Update before the first status.
		Engine.levels = Levels;
		Engine.makeLevel = MakeLevel;
		Application.LoadLevel("Level1");
		Engine.Frame();
	}

	// Carries out one command; returns what it has to say, or null.
	public static string Run(string line)
	{
		// Missing words come back as null, so a short line hands null to a Parse call, which
		// throws an ArgumentException that Main reports as unreadable.
		string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		string command = words.ElementAtOrDefault(0), name = words.ElementAtOrDefault(1);
		bool race = Application.loadedLevelName.StartsWith("Level");
		switch (command)
		{
			case "frames":
				for (int i = int.Parse(name); i > 0; i--)
					Engine.Frame();
				return null;
			case "axis" when name == "Horizontal" || name == "Vertical":
				Input.axes[name] = float.Parse(words.ElementAtOrDefault(2), CultureInfo.InvariantCulture);
				return null;
			case "hold":
				Input.held.Add(Enum.Parse<KeyCode>(name));
				return null;
			case "release":
				Input.held.Remove(Enum.Parse<KeyCode>(name));
				return null;
			case "press":
				// Frame clears the down keys at its end, so a pressed key is down for exactly this
				// one frame.
				Input.down.Add(Enum.Parse<KeyCode>(name));
				Engine.Frame();
				return null;
			// Outside a race level there is no UI, so a click falls through to unknown command.
			case "click" when race:
				Ace_IngameUiControl.Static.OnbuttonClick(name);
				return null;
			case "hit":
			case "leave":
			case "pass":
				// hit and leave arrive as collisions and pass as a trigger, all sent to the player
				// object's behaviours; the error comes back outside a race level or when no
				// active, enabled collider has that name.
				string message = command == "hit" ? "OnCollisionEnter" : command == "leave" ? "OnCollisionExit" : "OnTriggerEnter";
				return race && Engine.Contact(GameController.Static.playerobject, message, name) ? null : "no enabled collider named " + name;
		}
		return "unknown command: " + line;
	}

	public static string Status()
	{
		string level = Application.loadedLevelName;
		if (!level.StartsWith("Level"))
			return level + ": empty, its scene is not part of this project | timeScale " + Time.timeScale;
		Ace_IngameUiControl ui = Ace_IngameUiControl.Static;
		Transform car = Car.Static.transform;
		WheelCollider wheel = Car.Static.wheelColliders[0];
		var menus = new[] { ui.pausemenuparent, ui.Resumemenuparent, ui.gameendmenuparent, ui.gamefinishmenuparent, ui.RetryButton }.Where(g => g.activeSelf).Select(g => g.name);
		return FormattableString.Invariant($"{level} | {ui.Score.text} | chances {ui.chances.text} | nitrous {ui.NitrousBar.fillAmount:F2} | {UnityEngine.Object.FindObjectOfType<SpeedoMeter>().speedText.text} | car {car.position} heading {car.rotation.eulerAngles.y:F0} | steer {wheel.steerAngle:F1} torque {wheel.motorTorque:F0} | menus {string.Join(",", menus)} | score {ui.ingamescore} coins {PlayerPrefs.GetInt("TotalCoins")} best {ui.BestRaceTime:F2} | volume {AudioListener.volume} pitch {SoundController.Static.engineSource.pitch:F2} | timeScale {Time.timeScale}");
	}

	static void Main()
	{
		Load();
		Console.WriteLine(Status());
		string line;
		while ((line = Console.ReadLine()) != null)
		{
			string said;
			try
			{
				said = Run(line);
			}
			catch (Exception e) when (e is FormatException || e is ArgumentException || e is OverflowException)
			{
				said = "cannot read: " + line;
			}
			if (said != null)
				Console.WriteLine(said);
			Console.WriteLine(Status());
		}
	}
}
