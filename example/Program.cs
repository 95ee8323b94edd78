// The start: the host's part. It builds the scenes (Scenes.cs), starts at "Settings", feeds the
// player's input lines from standard input to the engine stand-in, runs the frames at a fixed step
// paced to the clock, and prints the screen after each line when it changed.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;

public static class Program
{
	const string Help = "input: click X Y | press NAME | hover [NAME] | key NAME | hold NAME | release NAME | axis NAME VALUE | type TEXT | touch X Y PHASE | tilt X Y | wait SECONDS | show NAME | state";

	public static int Main(string[] args)
	{
		Run(Console.In, Console.Out, !args.Contains("--fast"));
		return 0;
	}

	/// <summary>Runs the game on the input lines until the input ends or the game quits.</summary>
	public static void Run(TextReader input, TextWriter output, bool paced)
	{
		Scenes.Register();
		Host.LoadLevel("Settings");
		BlockingCollection<string> lines = new BlockingCollection<string>();
		new Thread(() => { string l; while ((l = input.ReadLine()) != null) lines.Add(l); lines.CompleteAdding(); }) { IsBackground = true }.Start();
		Stopwatch clock = Stopwatch.StartNew();
		float start = Time.time, waitUntil = 0;
		string shown = null;
		bool due = false;
		output.WriteLine(Help);
		while (!Host.quit)
		{
			string line = null;
			if (Time.time >= waitUntil && !lines.TryTake(out line))
			{
				if (lines.IsCompleted || (!paced && !lines.TryTake(out line, -1))) break;
			}
			if (line != null)
			{
				due = true;
				// A '#' at the start or after a space begins a comment.
				int comment = line.StartsWith("#") ? 0 : line.IndexOf(" #");
				line = (comment < 0 ? line : line.Substring(0, comment)).Trim();
				string[] w = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
				float seconds;
				if (w.Length == 2 && w[0] == "wait" && Float(w[1], out seconds)) waitUntil = Time.time + seconds;
				else if (line != string.Empty && !Apply(line, output)) output.WriteLine("? " + line + "\n" + Help);
			}
			Host.Step();
			// A touch begins for one frame and then stays; an ended one is gone after its frame.
			Input.touches = Input.touches.Where(t => t.phase != TouchPhase.Ended && t.phase != TouchPhase.Canceled).Select(t => { if (t.phase == TouchPhase.Began) t.phase = TouchPhase.Stationary; return t; }).ToArray();
			if (paced) { int ahead = (int)((Time.time - start) * 1000 - clock.ElapsedMilliseconds); if (ahead > 0) Thread.Sleep(ahead); }
			if (due && Time.time >= waitUntil && Host.screen != shown)
			{
				due = false;
				shown = Host.screen;
				output.WriteLine("=== " + Host.screenLevel + "  t=" + Time.time.ToString("0.00", CultureInfo.InvariantCulture) + " ===\n" + shown);
			}
		}
		output.Flush();
	}

	static bool Float(string s, out float value) { return float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out value); }

	/// <summary>Hands one input line to the engine stand-in; false when the command is unknown or a value is missing or unreadable.</summary>
	public static bool Apply(string line, TextWriter output)
	{
		string[] w = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
		string rest = line.Substring(w[0].Length).Trim();
		float x = 0, y = 0;
		bool point = w.Length >= 3 && Float(w[1], out x) && Float(w[2], out y);
		switch (w[0])
		{
			case "click": if (!point || w.Length != 3) return false; Host.Click(x, y); return true;
			case "press": if (!Host.Press(rest)) output.WriteLine("no active object named " + rest); return true;
			case "hover": if (!Host.Hover(rest == string.Empty ? null : rest)) output.WriteLine("no active object named " + rest); return true;
			case "key": Input.Tap(rest); return true;
			case "hold": Input.Hold(rest); return true;
			case "release": Input.Release(rest); return true;
			case "axis": if (w.Length != 3 || !Float(w[2], out x)) return false; Input.SetAxis(w[1], x); return true;
			case "type": Host.Type(rest); return true;
			case "tilt": if (!point || w.Length != 3) return false; Input.acceleration = new Vector3(x, y, 0); return true;
			case "touch":
				TouchPhase phase;
				if (!point || w.Length != 4 || !Enum.TryParse(w[3], true, out phase) || !Enum.IsDefined(typeof(TouchPhase), phase)) return false;
				Input.touches = new[] { new Touch { position = new Vector2(x, y), phase = phase } };
				return true;
			case "show": Show(rest, output); return true;
			case "state":
				output.WriteLine(string.Format("mode {0} island {1} track {2} game {3} countercourse {4} car {5} colour {6} gamestate {7} checkpoints {8}/{9} position {10}",
					GUISettingss.selectionMode, GUISettingss.selectIsland, GUISettingss.selectTrack, GUISettingss.selectionGame, GUISettingss.countercourse, GUISettingss.selectCar,
					GUISettingss.selectedColor, GUINavegation.gamestate, CheckPointsControl.currentnumber, CheckPointsControl.opponentnumber, CheckPointsControl.myposition));
				return true;
		}
		return false;
	}

	/// <summary>Prints where an object is and what it shows: its texture and colour (a car's are its body's), lights, speed and gear.</summary>
	static void Show(string name, TextWriter output)
	{
		GameObject g = GameObject.Find(name);
		if (!g) { output.WriteLine("no active object named " + name); return; }
		string text = name + " at " + g.transform.position + " facing " + g.transform.eulerAngles;
		Renderer shown = g.renderer ? g.renderer : (Renderer)g.GetComponentInChildren(typeof(Renderer));
		Material material = shown ? shown.sharedMaterial : null;
		if (material)
		{
			Texture2D texture = material.mainTexture as Texture2D;
			text += " texture " + (material.mainTexture ? material.mainTexture.name : "none") + (shown.enabled ? string.Empty : " (hidden)");
			if (material.HasProperty("_TintColor")) text += " colour " + material.GetColor("_TintColor");
			else if (texture) text += " colour " + texture.GetPixel(0, 0);
		}
		Car car = g.GetComponent<Car>();
		if (car) text += " speed " + car.myspeed.ToString("0.0", CultureInfo.InvariantCulture) + " gear " + car.gear + (car.offRoad ? " off-road" : " on road");
		BrakeLights lights = (BrakeLights)g.GetComponentInChildren(typeof(BrakeLights));
		if (lights) text += " brake lights " + (lights.brakelight1.enabled ? "on" : "off");
		output.WriteLine(text);
	}
}
