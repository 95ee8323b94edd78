using System;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts the game from the example's scenes with fresh settings, and plays it as the host does.</summary>
public static class Play
{
	public static void Start(string level = "Settings", int mode = 0, int island = 1, int track = 0)
	{
		Host.Reset();
		GUISettingss.selectionMode = mode;
		GUISettingss.selectIsland = island;
		GUISettingss.selectTrack = track;
		GUISettingss.selectionGame = island * 2 + track / 2;
		GUISettingss.countercourse = track % 2 == 1;
		GUISettingss.selectCar = 0;
		GUISettingss.selectedColor = 8;
		GUISettingss.sameCar = true;
		GUISettingss.proracer = false;
		GUISettingss.disabled = GUISettingss.hideoptions = false;
		GUINavegation.quitting = GUINavegation.loading = GUINavegation.showchat = false;
		GUINavegation.gamestate = "RESTART";
		CheckPointsControl.myposition = "1St";
		GUIRadar.mycar = GUIRadar.othercar = null;
		Screen.width = 1024;
		Screen.height = 768;
		PlayerPrefs.path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "game-tests-prefs.txt");
		Scenes.Register();
		Host.LoadLevel(level);
		Host.Step();
	}

	/// <summary>Clicks the centre of the control drawn with this text, as the host's click would.</summary>
	public static void Click(string text)
	{
		string line = Host.screen.Split('\n').FirstOrDefault(l => l.Contains(text) && l.Contains("@"));
		Assert.True(line != null, "no control " + text + " on screen:\n" + Host.screen);
		int[] r = line.Substring(line.LastIndexOf('@') + 1).Split(' ')[0].Split(',').Concat(line.Substring(line.LastIndexOf('@') + 1).Split(' ')[1].Split('x')).Select(int.Parse).ToArray();
		Host.Click(r[0] + r[2] / 2, r[1] + r[3] / 2);
		Host.Step();
	}

	/// <summary>Runs frames until the condition holds, at most the given game seconds.</summary>
	public static bool Until(Func<bool> condition, float seconds = 10)
	{
		for (float end = Time.time + seconds; Time.time < end; Host.Step()) if (condition()) return true;
		return condition();
	}

	public static GameObject Find(string name) { return GameObject.Find(name); }
}
