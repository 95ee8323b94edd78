/*
 * Plays races on the example levels and checks driving, the computer car, checkpoints, timing, HUD
 * and effects. Race starts from Settings as New Game does, while Start loads the race level
 * directly; both wait until the player's Car exists. Tests then put cars on checkpoint gates or
 * points with To and Place, set input axes and touches, run frames through Host, and read the
 * statics that CheckPointsControl, GUICounter, UnderwaterEffects and MaterialSwap expose. Because
 * the results live in statics, each race reloads the level before it is checked.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>Races played on the example's race levels; cars are moved onto checkpoints to reach a state quickly.</summary>
public class RaceTests
{
	/// <summary>Starts a race from the Settings scene with these choices, as New Game does, and waits for the player's car.</summary>
	static void Race(int mode = 0, int island = 1, int track = 0, int car = 0, int colour = 8, bool same = true)
	{
		Play.Start("Settings", mode, island, track);
		GUISettingss.selectCar = car;
		GUISettingss.selectedColor = colour;
		GUISettingss.sameCar = same;
		// The fixed seed makes the computer car's random model the same on every run.
		Random.seed = 1;
		Host.LoadLevel(GUISettingss.Game[GUISettingss.selectionGame]);
		Assert.True(Play.Until(() => Play.Find("Car"), 5));
		Host.Step();
	}

	/// <summary>Loads the race level of these settings and runs until the player's car has started.</summary>
	static void Start(int mode = 0, int track = 0, int island = 1)
	{
		// The level index is island * 2 + track / 2, so island 0 and track 0 load Game[0], which
		// the locked game test names Randomized On-Road.
		Play.Start(GUISettingss.Game[island * 2 + track / 2], mode, island, track);
		Assert.True(Play.Until(() => Play.Find("Car"), 5));
		Host.Step();
	}

	static Car Driver(string name = "Car") { return Play.Find(name).GetComponent<Car>(); }
	static Transform T(string name) { return Play.Find(name).transform; }
	static CameraControl Cam { get { return Camera.main.GetComponent<CameraControl>(); } }
	/// <summary>
	/// The texture belongs to the prefab and is shared by every spawn, so painting one car changes
	/// it for later races too.
	/// </summary>
	static Texture2D Paint(int car) { return (Texture2D)Host.prefabs[GUISettingss.Car[car]].transform.Find("Carroceria").renderer.sharedMaterial.mainTexture; }
	static string Body(string car) { return T(car).Find("Carroceria").renderer.sharedMaterial.name; }
	static Color Tint { get { return Play.Find("Smoke").GetComponent<MaterialSwap>().smokeMaterial.GetColor("_TintColor"); } }
	static string Line(string text) { return Host.screen.Split('\n').FirstOrDefault(l => l.Contains(text)); }

	/// <summary>Puts the car on the spot (a checkpoint's gate, by name, or a point), then lets the triggers see it.</summary>
	static void To(string car, string spot, float seconds = 0.06f) { Place(car, T(spot).position); Host.Run(seconds); }
	/// <summary>
	/// Velocity is zeroed so the car stays where it was put instead of carrying its old speed.
	/// </summary>
	static void Place(string car, Vector3 at) { T(car).position = at; Play.Find(car).rigidbody.velocity = Vector3.zero; }
	static void Lap(string car, params int[] cps) { foreach (int i in cps) To(car, "CP" + i); }
	/// <summary>
	/// The list replaces every current touch, so a call holds one finger only, and a frame is run
	/// to read it.
	/// </summary>
	static void Touch(float x, float y, TouchPhase phase) { Input.touches = new[] { new Touch { position = new Vector2(x, y), phase = phase } }; Host.Step(); }
	/// <summary>The level was loaded this long ago (the trial limit counts from the load).</summary>
	static void Loaded(float seconds) { typeof(Time).GetField("levelStart", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, Time.time - seconds); Host.Step(); Host.Step(); }
	static void Near(Vector3 a, Vector3 b, float by = 0.3f) { Assert.True((a - b).magnitude < by, a + " is not at " + b); }
	static void Is(float expected, float actual, float by = 0.01f) { Assert.True(Mathf.Abs(expected - actual) < by, actual + " is not " + expected); }

	// race start
	[Fact]
	public void PracticeSpawnsTheCarPaintedInTheChosenColourOrStockAndTheCameraAndRadarFollowIt()
	{
		// Both pixel sets are copied before the races; car 3 is restored in finally because colour
		// 0 paints into its shared texture.
		Color[] stock = Paint(3).GetPixels(), other = Paint(4).GetPixels();
		try
		{
			Race(car: 3, colour: 0);
			Assert.Equal("Exotic body", Body("Car"));
			Assert.Equal(Color.red, Paint(3).GetPixel(5, 2));
			// GetPixels is flat and row by row, so index 300 * 512 + 5 is column 5 of row 300,
			// which must keep its stock colour.
			Assert.Equal(stock[300 * 512 + 5], Paint(3).GetPixel(5, 300));
			Assert.Same(T("Car"), Cam.target);
			Assert.Same(T("Car"), GUIRadar.mycar);
			Assert.Equal("STARTED", GUINavegation.gamestate);
			Assert.False(GUINavegation.loading);
			Assert.Null(Play.Find("CarAI"));
			Race(car: 4);
			// Colour 8, the default in Race, leaves the stock texture untouched.
			Assert.Equal(other, Paint(4).GetPixels());
		}
		finally { Paint(3).SetPixels(stock); }
	}

	[Fact]
	public void MatchAddsTheComputerCarOfTheSameOrARandomModelAndTheBTrackTurnsTheSpawnRound()
	{
		Race(mode: 1, car: 2);
		Assert.Equal("Rally AI body", Body("CarAI"));
		// The computer car spawns 4 units to the player's left, within 0.6.
		Near(T("Car").TransformPoint(Vector3.left * 4), T("CarAI").position, 0.6f);
		Assert.Same(T("CarAI"), GUIRadar.othercar);
		Race(mode: 1, car: 2, same: false);
		Assert.NotEqual("Rally AI body", Body("CarAI"));
		Assert.EndsWith(" AI body", Body("CarAI"));
		// The B track turns both cars to 270 degrees and swaps the spawn spots, player at z 64 and
		// computer at z 60.
		Race(mode: 1, track: 1);
		Is(270, T("Car").eulerAngles.y, 1);
		Is(270, T("CarAI").eulerAngles.y, 1);
		Near(new Vector3(110, 0, 64), T("Car").position, 0.6f);
		Near(new Vector3(110, 0, 60), T("CarAI").position, 0.6f);
	}

	[Fact]
	public void TheCountdownHoldsTheCarsThenReleasesThem()
	{
		Start(1);
		Input.SetAxis("Acceleration", 1);
		Assert.NotNull(Line("label  3 "));
		Host.Run(1.5f);
		Assert.NotNull(Line("label  2 "));
		// Until the countdown ends accelcontrol stays 0, so the held accelerator does not move the
		// car off its spawn.
		Assert.Equal(0, GUICounter.accelcontrol);
		Near(new Vector3(110, 0, 60), T("Car").position, 0.6f);
		Assert.True(Play.Until(() => GUICounter.accelcontrol == 1, 2));
		Assert.Null(Line("label  1 "));
		Host.Run(1);
		Assert.True(T("Car").position.x > 111);
	}

	[Fact]
	public void ACarFoundUnderTheWaterLevelIsPutBackAtTheSpawnPoint()
	{
		Start();
		Assert.Equal(T("Water").position.y, UnderwaterEffects.waterLevel);
		Place("Car", new Vector3(128, 0, 128));
		// Raising the water level above the car makes it count as sunk; after about a second it is
		// back at the spawn point.
		UnderwaterEffects.waterLevel = 2;
		Host.Run(1.1f);
		Near(new Vector3(110, 0.5f, 60), T("Car").position, 0.6f);
	}

	// driving
	[Fact]
	public void AccelerationMovesBrakeSlowsSteeringTurnsReverseIsHalfThrottleAndThePitchFollowsTheMotor()
	{
		Start();
		Car car = Driver();
		// The engine pitch is taken only after the countdown has released the car.
		Play.Until(() => GUICounter.accelcontrol == 1, 4);
		float idle = car.audio.pitch;
		Input.SetAxis("Acceleration", 1);
		Host.Run(4);
		Assert.True(car.myspeed > 10 && T("Car").position.x > 120);
		Assert.True(car.audio.pitch > idle + 0.5f);
		Is(90, T("Car").eulerAngles.y, 1);
		Input.SetAxis("Steering", 1);
		Host.Run(0.5f);
		Assert.True(T("Car").eulerAngles.y > 100);
		Input.SetAxis("Steering", 0);
		Input.SetAxis("Acceleration", 0);
		Input.SetAxis("Brake", 0.5f);
		float speed = car.myspeed;
		int gear = car.gear;
		Host.Run(1);
		Assert.True(car.myspeed < speed - 2 && car.gear <= gear, "half brake: " + car.myspeed + " in gear " + car.gear + " from " + speed + " in gear " + gear);
		Input.SetAxis("Brake", 1);
		speed = car.myspeed;
		float pitch = car.audio.pitch;
		Host.Run(1);
		Assert.True(car.myspeed < speed - 3, "braked to " + car.myspeed + " from " + speed);
		Assert.True(car.audio.pitch < pitch, "the engine winds down");
		Input.SetAxis("Brake", 0);
		Input.SetAxis("Acceleration", -1);
		Host.Step();
		// Full reverse gives a motor input of -0.5.
		Assert.Equal(-0.5f, car.motorInput);
	}

	[Fact]
	public void OnDirtTheCarIsOffRoadWithBrownSmokeOnTheRoadWhiteAndWithNoWheelDownItFlies()
	{
		Start();
		Host.Run(0.5f);
		Assert.False(Driver().offRoad);
		Assert.Equal(MaterialSwap.whitecolor, Tint);
		Assert.False(UnderwaterEffects.carflying);
		Place("Car", new Vector3(128, 0, 128));
		Host.Run(0.1f);
		Assert.True(Driver().offRoad);
		Assert.Equal(MaterialSwap.browncolor, Tint);
		Place("Car", new Vector3(128, 5, 128));
		Host.Step();
		Assert.True(UnderwaterEffects.carflying);
		Host.Run(1.5f);
		Assert.False(UnderwaterEffects.carflying);
	}

	[Fact]
	public void GearsGoUpPastMotorSpeed100AndDownUnder50OneStepAtATimeWithin0To4()
	{
		Start();
		Car car = Driver();
		Input.SetAxis("Brake", 1);
		List<float[]> shifts = new List<float[]>();
		for (int frame = 0, gear = 0; frame < 120; frame++)
		{
			// With the brake held the car stays put, so only the motor force of the first 20
			// frames drives the gears up, and they fall back as the motor slows.
			if (frame < 20) car.AddForceOnMotor(40);
			Host.Step();
			// Each shift records the time, the step (+1 or -1) and the motor speed worked back
			// from the engine pitch.
			if (car.gear != gear) shifts.Add(new[] { Time.time, car.gear - gear, (car.audio.pitch - 0.2f) * car.freqdiv });
			gear = car.gear;
		}
		Assert.Equal(new float[] { 1, 1, 1, 1, -1, -1, -1, -1 }, shifts.Select(s => s[1]));
		Assert.All(shifts.Take(4), s => Assert.True(s[2] > 100, "up at " + s[2]));
		Assert.All(shifts.Skip(4), s => Assert.True(s[2] < 50, "down at " + s[2]));
		// At least 0.05 s passes between the first two up-shifts and between the first two
		// down-shifts.
		Assert.True(shifts[1][0] - shifts[0][0] >= 0.05f && shifts[5][0] - shifts[4][0] >= 0.05f, "the clutch delay holds the next shift");
		Assert.Equal(0, car.gear);
	}

	// computer driver
	[Fact]
	public void TheComputerCarTakesTheWaypointsInOrderDescendingOnTheCounterCourseAndPassesTheCheckpoints()
	{
		foreach (int track in new[] { 0, 1 })
		{
			Play.Start("Tropical On-Road", 1, 1, track);
			GUICounter.accelcontrol = 1;
			// A waypoint is recorded whenever it changes; track 0 must run upwards from 0 until
			// the computer car passes its first checkpoint, and track 1 downwards from 8 until it
			// reaches 5.
			List<int> seen = new List<int> { Car.WPnumber };
			Assert.True(Play.Until(() => { if (Car.WPnumber != seen.Last()) seen.Add(Car.WPnumber); return track == 0 ? CheckPointsControl.opponentnumber == 1 : Car.WPnumber == 5; }, 8));
			Assert.Equal(track == 0 ? seen.OrderBy(n => n) : seen.OrderByDescending(n => n), seen);
			Assert.Equal(track == 0 ? 0 : 8, seen[0]);
		}
	}

	[Fact]
	public void TheComputerCarBacksOutWhenStalledAndEasesOffWhileThePlayerIsSecond()
	{
		Start(1);
		Car ai = Driver("CarAI");
		GUICounter.accelcontrol = 0.2f;
		// With accelcontrol 0.2 the computer car stalls and backs out at -0.2, keeps reversing for
		// about 2 s, then drives forward again.
		Assert.True(Play.Until(() => ai.motorInput < 0, 1));
		Assert.Equal(-0.2f, ai.motorInput);
		Host.Run(1.9f);
		Assert.True(ai.motorInput < 0);
		Assert.True(Play.Until(() => ai.motorInput > 0, 0.2f));
		GUICounter.accelcontrol = 1;
		Place("CarAI", new Vector3(70, 0, 64));
		Place("Car", new Vector3(0, 0, 60));
		Assert.True(Play.Until(() => ai.motorInput > 0.5f, 2));
		Assert.Equal("2nd", CheckPointsControl.myposition);
		// While the player is second, the computer car's throttle is 50 / thedistance, so at a
		// distance of 100 it is 0.5; once the player leads it goes back to 1.
		Is(50 / CheckPointsControl.thedistance, ai.motorInput);
		Place("Car", new Vector3(140, 0, 60));
		Host.Run(0.1f);
		Assert.Equal("1St", CheckPointsControl.myposition);
		Assert.Equal(1, ai.motorInput);
	}

	// brake lights
	[Fact]
	public void BrakeLightsGoOnWhileTheBrakeRisesAndOffWhenItFalls()
	{
		Start();
		Light light = T("Car").Find("BrakeLights/Light1").GetComponent<Light>();
		Assert.False(light.enabled);
		// Each step sets the brake and checks the light after 0.04 s: it stays on while the brake
		// rises or holds, goes off when it falls, stays off at the same value and comes on again
		// at 0.6.
		foreach (var step in new[] { (0.5f, true), (0.5f, true), (1f, true), (0.3f, false), (0.3f, false), (0.6f, true) })
		{
			Input.SetAxis("Brake", step.Item1);
			Host.Run(0.04f);
			Assert.Equal(step.Item2, light.enabled);
		}
	}

	// camera
	[Fact]
	public void CameraKeysCycleTheViewsLookBackTopViewAndMouseDrivingAndSetTargetFollowsAnotherCar()
	{
		Start(1);
		Transform cam = Camera.main.transform;
		Renderer wheel = Play.Find("Camera/DrivingWheel").renderer;
		Host.Run(2);
		Is(T("Car").eulerAngles.y, cam.eulerAngles.y, 1);
		foreach (string view in new[] { "Camera2", "Camera3" })
		{
			// Each Camera tap moves to the next view, Camera2 then Camera3, and a third tap
			// returns to view 1.
			Input.Tap("Camera");
			Host.Step();
			Near(T("Car/" + view).position, cam.position);
		}
		Input.Tap("Camera");
		Host.Step();
		Assert.Equal(1, Cam.cameranumber);
		// Looking back moves the camera behind the car and hides the driving wheel until the key
		// is released.
		Input.Hold("LookBack");
		Host.Step();
		Near(T("Car/Cameraback").position, cam.position);
		Assert.False(wheel.enabled);
		Input.Release("LookBack");
		Host.Step();
		Assert.True(wheel.enabled);
		Assert.True((T("Car/Cameraback").position - cam.position).magnitude > 1);
		Input.Hold("TopView");
		Host.Run(1);
		Assert.True(Cam.height > 100);
		Input.Release("TopView");
		Host.Step();
		// Releasing TopView sets the camera height back to 3.
		Assert.Equal(3, Cam.height);
		Input.Tap("MouseDriving");
		Host.Step();
		Assert.False(wheel.enabled);
		Input.Tap("MouseDriving");
		Host.Step();
		Assert.True(wheel.enabled);
		// After SetTarget the views follow the computer car instead of the player's.
		Camera.main.SendMessage("SetTarget", T("CarAI"));
		Input.Tap("Camera");
		Host.Step();
		Near(T("CarAI/Camera2").position, cam.position);
	}

	// touch controls and tilt
	[Fact]
	public void TouchButtonsDriveTheSameInputsAndTiltSteersAndTurnsTheWheelModel()
	{
		Start();
		Car car = Driver();
		GUICounter.accelcontrol = 1;
		// The lower part of the screen has touch buttons: right at x 900 accelerates, x 700
		// brakes, x 100 reverses at half throttle and x 250 looks back; the top corners switch the
		// camera and hold the top view.
		Touch(900, 150, TouchPhase.Began);
		Touch(900, 150, TouchPhase.Stationary);
		Assert.Equal(1, car.motorInput);
		Touch(900, 150, TouchPhase.Ended);
		Touch(700, 150, TouchPhase.Began);
		Assert.Equal(1, car.brakeInput);
		Touch(700, 150, TouchPhase.Ended);
		Touch(100, 150, TouchPhase.Began);
		Assert.Equal(-0.5f, car.motorInput);
		Touch(100, 150, TouchPhase.Ended);
		Touch(700, 150, TouchPhase.Began);
		// Two fingers change their phases over three frames; when the accelerator finger ends
		// last, mouseAccelInput must be 0.
		Touch brake = new Touch { fingerId = 0, position = new Vector2(700, 150), phase = TouchPhase.Stationary };
		Touch accel = new Touch { fingerId = 1, position = new Vector2(900, 150), phase = TouchPhase.Began };
		Input.touches = new[] { brake, accel };
		Host.Step();
		brake.phase = TouchPhase.Ended;
		accel.phase = TouchPhase.Stationary;
		Input.touches = new[] { brake, accel };
		Host.Step();
		accel.phase = TouchPhase.Ended;
		Input.touches = new[] { accel };
		Host.Step();
		Assert.Equal(0, DrivingWheelControl.mouseAccelInput);
		Touch(900, 700, TouchPhase.Began);
		Touch(900, 700, TouchPhase.Ended);
		Assert.Equal(2, Cam.cameranumber);
		Touch(250, 150, TouchPhase.Began);
		Near(T("Car/Cameraback").position, Camera.main.transform.position);
		Touch(250, 150, TouchPhase.Ended);
		Touch(100, 700, TouchPhase.Began);
		for (int i = 0; i < 10; i++) Touch(100, 700, TouchPhase.Stationary);
		Assert.True(Cam.height > 10);
		Touch(100, 700, TouchPhase.Ended);
		Assert.Equal(3, Cam.height);
		Input.touches = new Touch[0];
		// Tilting the device by -0.25 turns the wheel model to 45 degrees, sets mouseSteeringInput
		// to 0.5625 and turns the car.
		Input.acceleration = new Vector3(0, -0.25f, 0);
		Input.SetAxis("Acceleration", 1);
		Host.Run(2);
		Is(45, Play.Find("Camera/DrivingWheel").transform.localEulerAngles.z);
		Is(0.5625f, DrivingWheelControl.mouseSteeringInput);
		Assert.True(T("Car").eulerAngles.y > 100);
	}

	// checkpoints and position
	[Fact]
	public void PassedCheckpointsCountPlayTheirSoundAndHideAndThePlaceFollowsTheCounts()
	{
		Start(1);
		// Passing CP0 counts it, hides its gate and plays its sound once; when the computer car
		// has passed more checkpoints the player is second.
		Lap("Car", 0);
		Assert.Equal(1, CheckPointsControl.currentnumber);
		Assert.False(Play.Find("CP0").renderer.enabled);
		Assert.Equal(1, Play.Find("CP0").audio.plays);
		Assert.Equal("1St", CheckPointsControl.myposition);
		Lap("CarAI", 0, 1);
		Assert.Equal(2, CheckPointsControl.opponentnumber);
		Assert.True(Play.Find("CP1").renderer.enabled);
		Assert.Equal("2nd", CheckPointsControl.myposition);
	}

	[Fact]
	public void CheckpointsCountOnlyInOrderAndOnTheCounterCourseTheLastComesFirst()
	{
		foreach (int track in new[] { 0, 1 })
		{
			Start(0, track);
			int[] order = track == 0 ? new[] { 0, 1, 2 } : new[] { 5, 4, 3 };
			// Only the next checkpoint counts: on track 0 the order 1, 0, 2, 0, 1, 2 counts 0,
			// then 1, then 2, ending at 3; track 1 runs 5, 4, 3 in the same way.
			Lap("Car", order[1], order[0], order[2], order[0], order[1], order[2]);
			Assert.Equal(3, CheckPointsControl.currentnumber);
			// The last passed gate is hidden while the one at the far end of the course is still
			// shown.
			Assert.True(Play.Find("CP" + order[2]).renderer.enabled == false && Play.Find("CP" + (track == 0 ? 5 : 0)).renderer.enabled);
		}
	}

	[Fact]
	public void OnATieOfCheckpointsTheCarNearerTheNextOneIsFirst()
	{
		Start(1);
		Lap("Car", 0);
		Lap("CarAI", 0);
		// Both cars have one checkpoint, so the place is decided by nearness to the next one,
		// which the computer car wins first and the player after moving.
		Place("CarAI", new Vector3(190, 0, 90));
		Place("Car", new Vector3(180, 0, 60));
		Host.Run(0.06f);
		Assert.Equal("2nd", CheckPointsControl.myposition);
		Place("Car", new Vector3(196, 0, 95));
		Host.Run(0.06f);
		Assert.Equal("1St", CheckPointsControl.myposition);
	}

	// timer and result
	[Fact]
	public void TheLapTimeRunsFromTheFirstCheckpointAndPracticeEndsWithItsBand()
	{
		Start();
		Host.Run(1);
		Assert.NotNull(Line("Lap Time / 00:00:00"));
		Lap("Car", 0);
		Host.Run(1.2f);
		// The timer starts at CP0; 1.2 s plus the frames of the move lets the display read 1.02 or
		// 1.03 s.
		Assert.Matches("Lap Time / 00:01:0[23]", Line("Lap Time"));
		Lap("Car", 1, 2, 3, 4, 5);
		Assert.Equal("Professional\nRacer", Play.Find("FinishText").guiText.text);
		// Finishing stops the car and freezes the lap time, which must not change over the next
		// half second.
		Assert.Equal(0, GUICounter.accelcontrol);
		string time = Line("Lap Time");
		Host.Run(0.5f);
		Assert.Equal(time, Line("Lap Time"));
	}

	[Fact]
	public void PracticeBandsProfessionalBelowLowerTimeIntermediateUpToUpperTimeAmateurFromIt()
	{
		foreach (var band in new[] { (0f, "Professional"), (0.9f, "Intermediate"), (2f, "Amateur") })
		{
			Start();
			GUITimer timer = Play.Find("GUI").GetComponent<GUITimer>();
			timer.lowertime = 1;
			timer.uppertime = 2;
			Lap("Car", 0);
			// The lap time is the wait plus the five moves of 0.06 s each, about 0.3 s more, so
			// 0.9 gives about 1.2 s, between lowertime 1 and uppertime 2.
			Host.Run(band.Item1);
			Lap("Car", 1, 2, 3, 4, 5);
			Assert.Equal(band.Item2 + "\nRacer", timer.finishtext.text);
		}
	}

	[Fact]
	public void AMatchEndsWonWhenThePlayerFinishesFirstAndLostWhenSecond()
	{
		Start(1);
		Lap("Car", 0, 1, 2, 3, 4, 5);
		Assert.Equal("Congratulations\nYou won the race", Play.Find("FinishText").guiText.text);
		Start(1);
		// The computer car finishes first here, so the player's finish reads as lost.
		Lap("CarAI", 0, 1, 2, 3, 4, 5);
		Lap("Car", 0, 1, 2, 3, 4, 5);
		Assert.Equal("Sorry\nYou lost the race", Play.Find("FinishText").guiText.text);
	}

	[Fact]
	public void TheLockedGameGoesToAboutAfter90sOrMoreThan4CheckpointsOnRandomizedAnd120sElsewhere()
	{
		Start(0, 0, 0);
		// On Randomized four checkpoints are allowed; the fifth loads About.
		Lap("Car", 0, 1, 2, 3);
		Assert.Equal("Randomized On-Road", Application.loadedLevelName);
		Lap("Car", 4);
		Assert.Equal("About", Application.loadedLevelName);
		Start(0, 0, 0);
		Loaded(91);
		Assert.Equal("About", Application.loadedLevelName);
		// Elsewhere the limit is only time: five checkpoints and 119 s keep the race, 121 s ends
		// it.
		Start();
		Lap("Car", 0, 1, 2, 3, 4);
		Loaded(119);
		Assert.Equal("Tropical On-Road", Application.loadedLevelName);
		Loaded(121);
		Assert.Equal("About", Application.loadedLevelName);
	}

	// HUD
	[Fact]
	public void TheHudShowsPlaceAndCheckpointsAndTheRadarDotWhereTheOpponentIs()
	{
		Start();
		// Practice has no opponent, so neither the place nor the radar dot is drawn.
		Assert.Null(Line("Place"));
		Assert.Null(Line("radar dot"));
		Start(1);
		UnderwaterEffects.passing = false;
		Place("CarAI", T("Car").position + new Vector3(30, 0, -20));
		Host.Step();
		string dot = Line("<radar dot>");
		// The dot's screen position is the "x,y" pair after "@"; an opponent 30 units ahead in x
		// and 20 back in z must land within 1 of 88,83.
		int[] at = dot.Substring(dot.IndexOf('@') + 1).Split(' ')[0].Split(',').Select(int.Parse).ToArray();
		Assert.True(Mathf.Abs(at[0] - 88) <= 1 && Mathf.Abs(at[1] - 83) <= 1, dot);
		Lap("CarAI", 0);
		Lap("Car", 0);
		Assert.Contains("2nd Place", Line("Place"));
		Place("CarAI", new Vector3(110, 0, 64));
		Host.Run(0.06f);
		Assert.Contains("1St Place", Line("Place"));
		Assert.NotNull(Line("Checkpoints / 1 / 6"));
		// passing, cleared before, must be set again once the player overtakes.
		Assert.True(UnderwaterEffects.passing);
	}

	// effects
	[Fact]
	public void SmokeTintFollowsEachRequestAndThePlayersCarFlagsSwapEvery2sAndADirtZoneSetsTheSplatMap()
	{
		Start(1);
		Host.Run(0.5f);
		Place("CarAI", new Vector3(128, 0, 128));
		Host.Run(0.1f);
		Assert.True(Driver("CarAI").offRoad);
		Assert.Equal(MaterialSwap.whitecolor, Tint);
		// Each request sets the smoke tint on the next frame: dark brown, brown, then white again
		// when nothing is asked, even with the computer car off road.
		foreach (var request in new (System.Action, Color)[] { (() => MaterialSwap.changetodarkbrown = true, MaterialSwap.darkbrowncolor), (() => MaterialSwap.changetobrown = true, MaterialSwap.browncolor), (() => { }, MaterialSwap.whitecolor) })
		{
			request.Item1();
			Host.Step();
			Assert.Equal(request.Item2, Tint);
		}
		Assert.NotNull(Play.Find("FlagA"));
		// The flags swap 2 s after the level loads and every 2 s after that.
		Host.Run(2.05f - Time.timeSinceLevelLoad);
		Assert.Null(Play.Find("FlagA"));
		Assert.NotNull(Play.Find("FlagB"));
		Host.Run(2);
		Assert.NotNull(Play.Find("FlagA"));
		Assert.Null(Play.Find("FlagB"));
		Place("Car", T("DirtZone").position);
		Host.Step();
		// Driving into the dirt zone gives Wheel its splat map.
		Assert.Same(Play.Find("DirtZone").GetComponent<AssignSplatMap>().splatMap, Wheel.splatMap);
	}
}
