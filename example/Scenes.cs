// The host's part: builds in code the objects each scene of the game would hold, and the car prefabs.
// Missing art is a blank placeholder texture named after what it stands for.
using System;
using UnityEngine;

public static class Scenes
{
	/// <summary>
	/// Side of the square course area in world units; RoadMap draws one pixel per unit, the terrain
	/// is sized to it, and the water, render camera and ortho meshes sit at its centre (128, 128).
	/// </summary>
	public const int TrackSize = 256;
	/// <summary>The course: a loop of four straights, corners at 60 and 196; the start on the south straight, heading east.</summary>
	static readonly Vector3[] checkpoints = { P(150, 60), P(196, 110), P(196, 160), P(128, 196), P(60, 160), P(60, 100) };
	/// <summary>
	/// Nine points round the loop, the first on the same spot as CP0; Race places each one as an
	/// empty object, WP0 to WP8, and gives the timer waypoints.Length - 1, which is 8.
	/// </summary>
	static readonly Vector3[] waypoints = { P(150, 60), P(190, 66), P(196, 110), P(190, 190), P(128, 196), P(66, 190), P(60, 100), P(66, 66), P(110, 60) };
	/// <summary>
	/// Turns a course point (x, z) into a ground-level position with y = 0.
	/// </summary>
	static Vector3 P(float x, float z) { return new Vector3(x, 0, z); }

	/// <summary>
	/// Makes a blank texture of size by size pixels, 4 by default, whose name says what it is; the
	/// maps pass 256 and the car paint passes 512.
	/// </summary>
	public static Texture2D Tex(string name, int size = 4) { Texture2D t = new Texture2D(size, size); t.name = name; return t; }
	/// <summary>
	/// With no texture given, the material gets a blank texture of its own name, so every material
	/// made here always has a main texture.
	/// </summary>
	static Material Mat(string name, Texture2D tex = null) { Material m = new Material(); m.name = name; m.mainTexture = tex ?? Tex(name); return m; }

	/// <summary>
	/// With no parent the object is at the root, so its local position is its world position.
	/// </summary>
	static GameObject Obj(string name, Transform parent = null, float x = 0, float y = 0, float z = 0)
	{
		GameObject g = new GameObject(name);
		// The check uses the engine's object truth test, so a null parent leaves the object at the
		// root.
		if (parent) g.transform.parent = parent;
		g.transform.localPosition = new Vector3(x, y, z);
		return g;
	}

	static T Add<T>(GameObject g) where T : Component { return g.AddComponent<T>(); }

	/// <summary>
	/// Obj plus a MeshRenderer whose material and texture both carry the object's name.
	/// </summary>
	static GameObject Shown(string name, Transform parent = null, float x = 0, float y = 0, float z = 0)
	{
		GameObject g = Obj(name, parent, x, y, z);
		Add<MeshRenderer>(g).sharedMaterial = Mat(name);
		return g;
	}

	/// <summary>Sets the host's scene builder and registers the car prefabs.</summary>
	public static void Register()
	{
		// The builder is set on every call, but the prefabs are built only once: a later Register
		// finds Host.prefabs non-empty and returns here.
		Host.SceneBuilder = Build;
		if (Host.prefabs.Count > 0) return;
		Host.Build(() =>
		{
			// One player prefab and one computer prefab for each entry of GUISettingss.Car, built
			// with the same index, so both share that index's paint texture and mask; the computer
			// one is named with an " AI" suffix.
			for (int i = 0; i < GUISettingss.Car.Length; i++)
			{
				playerCars[i] = Host.Prefab(Car(GUISettingss.Car[i], i, false)).transform;
				computerCars[i] = Host.Prefab(Car(GUISettingss.Car[i] + " AI", i, true)).transform;
			}
		});
	}

	/// <summary>
	/// Indexed like GUISettingss.Car and filled by Register; Race hands these arrays themselves to
	/// the spawner, so it sees whatever Register has put in them.
	/// </summary>
	static readonly Transform[] playerCars = new Transform[GUISettingss.Car.Length], computerCars = new Transform[GUISettingss.Car.Length];
	static readonly Texture2D[] carTextures = new Texture2D[GUISettingss.Car.Length], masks = new Texture2D[GUISettingss.Car.Length];
	static readonly Color[] colors = { Color.red, Color.blue, Color.green, Color.yellow, Color.black, Color.white, new Color(1, 0.5f, 0), new Color(0.5f, 0, 0.5f) };

	/// <summary>A car: body with its collider two levels down, four wheel pivots, cameras, brake lights, engine sounds and network parts.</summary>
	static GameObject Car(string name, int index, bool ai)
	{
		GameObject car = Obj(name);
		Rigidbody body = Add<Rigidbody>(car);
		body.mass = 1000;
		// Two sources: the first is left unassigned here, and the second becomes the Car script's
		// enginesoundbass at the end.
		Add<AudioSource>(car);
		AudioSource bass = Add<AudioSource>(car);
		// The player and computer cars of one index both pass through here, so the first call
		// makes the paint and mask and the second finds them made and shares them.
		if (carTextures[index] == null)
		{
			// 512 square, the size the game's own paint code assumes; the mask leaves the lower half to the paint.
			carTextures[index] = Tex(name + " paint", 512);
			masks[index] = Tex(name + " mask", 512);
			for (int y = 0; y < 512; y++) for (int x = 0; x < 512; x++) masks[index].SetPixel(x, y, y < 256 ? Color.black : Color.white);
		}
		GameObject bodywork = Obj("Carroceria", car.transform);
		Add<MeshRenderer>(bodywork).sharedMaterial = Mat(name + " body", carTextures[index]);
		// The collider sits on a child of the bodywork, two levels below the Rigidbody; with
		// centre y 0.5 and height 1 the box spans y 0 to 1, so its bottom is level with the car's
		// origin and its ends are at z -2.2 and 2.2.
		BoxCollider box = Add<BoxCollider>(Obj("Collider", bodywork.transform));
		box.center = new Vector3(0, 0.5f, 0);
		box.size = new Vector3(2, 1, 4.4f);
		// Camera2, Camera3 and Cameraback are empty marker objects with no Camera component;
		// Cameraback sits 4 ahead and is turned 180 degrees so it faces backwards.
		Obj("Camera2", car.transform, 0, 1.2f, 0.3f);
		Obj("Camera3", car.transform, 0, 4, -9);
		Obj("Cameraback", car.transform, 0, 2, 4).transform.localRotation = Quaternion.Euler(0, 180, 0);
		GameObject lights = Obj("BrakeLights", car.transform, 0, 0.6f, -2.2f);
		Light[] lamps = new Light[4];
		// Lamps sit at x = -1.5, -0.5, 0.5 and 1.5 under a parent at z -2.2, the rear face of the
		// collider box.
		for (int i = 0; i < 4; i++) lamps[i] = Add<Light>(Obj("Light" + (i + 1), lights.transform, i - 1.5f, 0, 0));
		BrakeLights brakeLights = Add<BrakeLights>(lights);
		brakeLights.brakelight1 = lamps[0]; brakeLights.brakelight2 = lamps[1]; brakeLights.brakelight3 = lamps[2]; brakeLights.brakelight4 = lamps[3];
		Transform[] wheels = new Transform[4];
		string[] wheelNames = { "WheelFL", "WheelFR", "WheelBL", "WheelBR" };
		for (int i = 0; i < 4; i++)
		{
			// An even i is on the left (x -0.9) and an i below 2 is at the front (z 1.4), which
			// gives FL(-0.9, 1.4), FR(0.9, 1.4), BL(-0.9, -1.4) and BR(0.9, -1.4), in the order of
			// wheelNames.
			GameObject pivot = Obj(wheelNames[i], car.transform, i % 2 == 0 ? -0.9f : 0.9f, 0.4f, i < 2 ? 1.4f : -1.4f);
			Add<Wheel>(pivot);
			Shown("Mesh", pivot.transform);
			wheels[i] = pivot.transform;
		}
		NetworkView view = Add<NetworkView>(car);
		view.observed = Add<NetworkRigidbody>(car);
		Add<CarNetworkInit>(car);
		Car script = Add<Car>(car);
		script.wheelFL = wheels[0]; script.wheelFR = wheels[1]; script.wheelBL = wheels[2]; script.wheelBR = wheels[3];
		script.frontWheelSteering = true;
		script.rearWheelDrive = true;
		// Rear drive is always on, so index 2 and index 4 get all four wheels driven and every
		// other index drives only the rear.
		script.frontWheelDrive = index == 2 || index == 4;
		script.minSteeringAngleRoad = 6;
		script.minSteeringAngleOffRoad = 10;
		script.maxSteeringAngle = 30;
		script.highSpeed = 40;
		script.motorDrag = 2;
		// Acceleration grows by 2 per car index: index 0 gets 60 and index 3 gets 66.
		script.maxAcceleration = 60 + index * 2;
		script.maxMotorSpeed = 220;
		script.minTorque = 30;
		script.maxTorque = 300;
		script.centerOfMass = new Vector3(0, 0.3f, 0);
		script.enginesoundbass = bass;
		script.AIDriven = ai;
		return car;
	}

	/// <summary>Builds the objects of the named scene.</summary>
	public static void Build(string level)
	{
		// Every scene, menu or race, first gets a camera tagged MainCamera 5 units up and a GUI
		// object carrying the navigation.
		GameObject camera = Obj("Camera", null, 0, 5, 0);
		camera.tag = "MainCamera";
		Add<Camera>(camera);
		GameObject gui = Obj("GUI");
		GUINavegation navigation = Add<GUINavegation>(gui);
		GameObject loading = Obj("Loading");
		// Only scenes whose name is not in GUISettingss.Game get the loading text; race scenes get
		// an empty Loading object. Either way it starts inactive and is handed to the navigation.
		if (Array.IndexOf(GUISettingss.Game, level) < 0) Add<GUIText>(loading).text = "Loading...";
		loading.active = false;
		navigation.loadingImage = loading;
		// Menu names are tested before race names. An unknown name throws only after the camera,
		// GUI and Loading objects have already been created.
		if (level == "Settings") Settings(gui);
		else if (level == "Instructions") Instructions();
		else if (level == "About") Add<GUIText>(Obj("AboutText")).text = "About: trial version, locked.";
		else if (Array.IndexOf(GUISettingss.Game, level) >= 0) Race(level, camera, gui, navigation);
		else throw new ArgumentException("no scene named " + level);
	}

	static void Settings(GameObject gui)
	{
		// The colour texture list is an empty array, not null.
		Add<GUISettingss>(gui).colorsList = new Texture2D[0];
		GameObject connection = Obj("ConnectionGUI");
		Add<NetworkView>(connection);
		Add<GUIQuabetix>(connection);
		string[] modes = { "Practice", "Match", "Online" };
		// myNumber follows the order of modes: Practice 0, Match 1, Online 2.
		for (int i = 0; i < modes.Length; i++)
		{
			ModeSelector mode = Add<ModeSelector>(Shown(modes[i] + "Button"));
			mode.myNumber = i;
			mode.normalText = Tex(modes[i] + " normal"); mode.overText = Tex(modes[i] + " over"); mode.clickText = Tex(modes[i] + " click"); mode.activeText = Tex(modes[i] + " active");
		}
		// Step -1 makes CarPrevious and +1 makes CarNext; the step is stored as the arrow's
		// addition.
		foreach (int step in new[] { -1, 1 })
		{
			CarSelector arrow = Add<CarSelector>(Shown(step < 0 ? "CarPrevious" : "CarNext"));
			arrow.addition = step;
			arrow.normalText = Tex("arrow normal"); arrow.overText = Tex("arrow over"); arrow.clickText = Tex("arrow click");
		}
		// Nine colour buttons, Color0 to Color8, each numbered by its own index.
		for (int i = 0; i <= 8; i++) Add<ColorSelector>(Shown("Color" + i)).mynumber = i;
	}

	static void Instructions()
	{
		// One cylinder is shared by both scroll arrows.
		GameObject cylinder = Shown("Cylinder");
		foreach (int step in new[] { -1, 1 })
		{
			InstructionsScroller arrow = Add<InstructionsScroller>(Shown(step < 0 ? "ScrollLeft" : "ScrollRight"));
			arrow.addition = step;
			arrow.cilinder = cylinder.transform;
			arrow.normalText = Tex("scroll normal"); arrow.overText = Tex("scroll over"); arrow.clickText = Tex("scroll click");
		}
		TextMesh description = Add<TextMesh>(Obj("Description"));
		string generic = "Point at a key to see what it does.";
		description.text = generic;
		// Each row holds an object name and the text shown for that key. Every key controller
		// writes to the one description TextMesh and falls back to the generic text.
		string[,] keys = { { "KeyUp", "Up arrow: accelerate" }, { "KeyDown", "Down arrow: brake" }, { "KeyLeft", "Left arrow: steer left" }, { "KeyRight", "Right arrow: steer right" }, { "KeyC", "C: change camera" }, { "KeyTab", "Tab: top view" } };
		for (int i = 0; i < keys.GetLength(0); i++)
		{
			GameObject key = Shown(keys[i, 0]);
			KeysController controller = Add<KeysController>(key);
			// Border is a drawn child of the key, and its renderer goes to the controller.
			controller.borderButton = Shown("Border", key.transform).renderer;
			controller.textMesh = description;
			controller.description = keys[i, 1];
			controller.genericDesc = generic;
			controller.normalText = Tex("key normal"); controller.overText = Tex("key over");
			controller.normalTextBorder = Tex("border normal"); controller.overTextBorder = Tex("border over");
		}
	}

	/// <summary>A road stripe (alpha 1) along the loop on a field (alpha 0), one pixel a unit.</summary>
	public static Texture2D RoadMap(string name, float halfWidth)
	{
		Texture2D map = Tex(name, TrackSize);
		for (int y = 0; y < TrackSize; y++)
			for (int x = 0; x < TrackSize; x++)
			{
				// d is the distance to the nearest of the lines x = 60, x = 196, y = 60 and y =
				// 196, the centre lines of the four straights. For example, pixel (100, 65) has d
				// = 5, and pixel (100, 128) has d = min(40, 96, 68, 68) = 40.
				float d = Mathf.Min(Mathf.Min(Mathf.Abs(x - 60), Mathf.Abs(x - 196)), Mathf.Min(Mathf.Abs(y - 60), Mathf.Abs(y - 196)));
				// This bound stops the lines at the corners instead of running on to the map's
				// edges. With halfWidth 10, pixel (30, 60) has d = 0 but fails x > 50, so it stays
				// alpha 0.
				bool inside = x > 60 - halfWidth && x < 196 + halfWidth && y > 60 - halfWidth && y < 196 + halfWidth;
				// With halfWidth 10, pixel (100, 65) gets alpha 1 and (100, 128) gets alpha 0.
				// With halfWidth 0, d < 0 never holds, so the whole map is alpha 0.
				map.SetPixel(x, y, new Color(0, 0, 0, inside && d < halfWidth ? 1 : 0));
			}
		return map;
	}

	static void Race(string level, GameObject camera, GameObject gui, GUINavegation navigation)
	{
		// Level names that start with Randomized get the road tool on a flat splat map; all other
		// levels get the painted loop from RoadMap.
		bool randomized = level.StartsWith("Randomized");
		GameObject terrain = Obj("Terrain");
		terrain.layer = 8;
		Terrain ground = Add<Terrain>(terrain);
		// The terrain covers 256 by 256 units, the same size as the 256-pixel maps, and is 100
		// high.
		ground.terrainData.size = new Vector3(TrackSize, 100, TrackSize);
		Add<UnderwaterEffects>(Obj("Water", null, TrackSize / 2, -3, TrackSize / 2));

		Add<CameraControl>(camera);
		GameObject wheel = Shown("DrivingWheel", camera.transform, 0, -0.5f, 1);
		DrivingWheelControl touch = Add<DrivingWheelControl>(wheel);
		touch.AccelButton = Tex("accelerate button"); touch.BrakeButton = Tex("brake button"); touch.LookBackButton = Tex("look back button");

		GameObject finish = Obj("FinishText");
		GUIText finishText = Add<GUIText>(finish);
		navigation.finishtext = finishText;
		GUITimer timer = Add<GUITimer>(gui);
		timer.finishtext = finishText;
		timer.uppertime = 70;
		timer.lowertime = 45;
		timer.waypoints = waypoints.Length - 1;
		Add<GUIPosition>(gui);
		GUIRadar radar = Add<GUIRadar>(gui);
		radar.radartext = Tex("radar"); radar.radarpoint = Tex("radar dot"); radar.radarTriangle = Tex("radar sweep");
		Add<GUICounter>(gui);

		GameObject[] cps = new GameObject[checkpoints.Length];
		for (int i = 0; i < checkpoints.Length; i++)
		{
			GameObject cp = Shown("CP" + i, null, checkpoints[i].x, 0, checkpoints[i].z);
			// Checkpoints on the west and east straights (x 60 or 196) keep rotation 0, so the
			// 90-wide gate spans x across the road. The others are turned 90 degrees so the gate
			// spans z. For example, CP0 at (150, 60) is turned.
			bool northSouth = checkpoints[i].x == 60 || checkpoints[i].x == 196;
			cp.transform.rotation = Quaternion.Euler(0, northSouth ? 0 : 90, 0);
			BoxCollider gate = Add<BoxCollider>(cp);
			gate.isTrigger = true;
			gate.center = new Vector3(0, 5, 0);
			// Wide gates: the computer driver switches waypoints 30 units early and cuts the corners of this short loop.
			gate.size = new Vector3(90, 10, 2);
			Add<AudioSource>(cp);
			Add<CheckPointsControl>(cp).mynumber = i;
			cps[i] = cp;
		}
		// The start is CP0 at (150, 60) and the finish is the last one, CP5 at (60, 100).
		timer.startCheckPoint = cps[0];
		timer.finishCheckPoint = cps[cps.Length - 1];
		for (int i = 0; i < waypoints.Length; i++) Obj("WP" + i, null, waypoints[i].x, 0, waypoints[i].z);

		MaterialSwap smoke = Add<MaterialSwap>(Obj("Smoke"));
		smoke.smokeMaterial = Mat("smoke");
		// The same smoke material is handed to MaterialSwap and also drawn by the object's own
		// renderer.
		Add<MeshRenderer>(smoke.gameObject).sharedMaterial = smoke.smokeMaterial;
		smoke.whitec = new Color(1, 1, 1, 0.5f); smoke.brownc = new Color(0.5f, 0.35f, 0.2f, 0.5f); smoke.darkbrownc = new Color(0.3f, 0.2f, 0.1f, 0.5f);
		AlternateObjects flags = Add<AlternateObjects>(Obj("Flags"));
		flags.objectDefault = Shown("FlagA");
		flags.alternateObject = Shown("FlagB");
		// Only FlagA starts active.
		flags.alternateObject.active = false;
		Texture2D splat;
		if (randomized)
		{
			splat = Tex(level + " splat map", TrackSize);
			// Every pixel is (0.4, 0.3, 0.3, 0), so the alpha is 0 everywhere, the same value
			// RoadMap gives off the road.
			for (int y = 0; y < TrackSize; y++) for (int x = 0; x < TrackSize; x++) splat.SetPixel(x, y, new Color(0.4f, 0.3f, 0.3f, 0));
			RoadTool(terrain, splat);
		}
		else splat = RoadMap(level + " splat map", level.Contains("Off-Road") ? 0 : 10);
		// A dirt stretch on the west straight: its zone sets an all-dirt map, and a zone 20 units on
		// each side (either course direction) gives the level's own map back.
		Zone("DirtZone", 130, RoadMap("dirt map", 0));
		Zone("RoadZoneSouth", 110, splat);
		Zone("RoadZoneNorth", 150, splat);
		// The spawn point is on the south straight at x 110, 40 units before CP0. Turning it 90
		// degrees about y points its forward along +x.
		GameObject spawnPoint = Obj("SpawnPoint", null, 110, 0.5f, 60);
		spawnPoint.transform.rotation = Quaternion.Euler(0, 90, 0);
		Add<AudioSource>(spawnPoint);
		CarSpawnPrefab spawn = Add<CarSpawnPrefab>(spawnPoint);
		spawn.playerPrefab = playerCars;
		spawn.computerPrefab = computerCars;
		// The spawner gets the level's own map, the same one that the two road zones hand back.
		spawn.splatMap = splat;
		spawn.carTexturesList = carTextures;
		spawn.masksList = masks;
		spawn.theColorsList = colors;
	}

	/// <summary>
	/// Every zone sits on the west straight at x 60; only z and the map differ between zones.
	/// </summary>
	static void Zone(string name, float z, Texture2D map)
	{
		GameObject zone = Obj(name, null, 60, 0, z);
		BoxCollider box = Add<BoxCollider>(zone);
		box.isTrigger = true;
		box.center = new Vector3(0, 5, 0);
		// Across x the box spans 40 to 80, wider than the 50 to 70 stripe of a half-width-10 road;
		// along z it is only 4 deep.
		box.size = new Vector3(40, 10, 4);
		Add<AssignSplatMap>(zone).splatMap = map;
	}

	/// <summary>The road tool on the terrain: track, roadMap, blur and ModifyTerrain, the render camera and the meshes it snaps.</summary>
	static void RoadTool(GameObject terrain, Texture2D splat)
	{
		// myTexture and road are reached through the type name, so they are static and shared by
		// every track; they are set before the component is added.
		track.myTexture = RoadMap("road texture", 6);
		track.road = Shown("Road");
		track tool = Add<track>(terrain);
		tool.splatmap = splat;
		tool.roadMaterial = Mat("road");
		tool.roadMaterialOrth = Mat("road orthographic");
		GameObject renderCamera = Obj("RenderCamera", null, TrackSize / 2, 100, TrackSize / 2);
		tool.renderCam = Add<Camera>(renderCamera);
		// The render camera is disabled, so it only draws when something calls Render on it.
		tool.renderCam.enabled = false;
		roadMap roads = Add<roadMap>(terrain);
		roads.splatmap = splat;
		GameObject back = Shown("orthoBack", null, TrackSize / 2, 0, TrackSize / 2);
		back.renderer.sharedMaterial = Mat("white", Tex("white"));
		// The white back and the ortho mesh both take their layer from roads.roadlayer, so the
		// roadMap must be added before these lines.
		back.layer = roads.roadlayer;
		GameObject mesh = Obj("orthoMesh", null, TrackSize / 2, 0, TrackSize / 2);
		Add<MeshRenderer>(mesh);
		mesh.layer = roads.roadlayer;
		roads.splatMesh = mesh.transform;
		roads.splatMeshBack = back.transform;
		roads.splatMeshMaterial = Mat("splat shader");
		Add<blur>(terrain);
		Add<ModifyTerrain>(terrain);
	}
}
