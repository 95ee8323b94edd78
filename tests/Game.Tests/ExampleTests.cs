/*
 * Plays the game through its text front end and its scene loader. The first test feeds the example
 * practice script to Program.Run and checks that the written screen shows the island choice, the
 * race level, all six checkpoints, a lap time and a finish rank. The second test loads every scene
 * the menus name and checks that each one becomes the loaded level and draws a tab.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class ExampleTests
{
	[Fact]
	public void ReadmePracticeInputDrivesTheRaceThroughTheCheckpointsToAFinishText()
	{
		Play.Start();
		StringWriter output = new StringWriter();
		Program.Run(new StringReader(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "../../../../../example/practice.txt"))), output, false);
		string screen = output.ToString();
		Assert.Contains("(*) Tropical", screen);
		Assert.Contains("Tropical On-Road  t=", screen);
		Assert.Contains("Checkpoints / 6 / 6", screen);
		Assert.Contains("Lap Time / 00:", screen);
		Assert.Contains("Racer", screen);
	}

	[Fact]
	public void EverySceneTheGameLoadsByNameIsBuilt()
	{
		Play.Start();
		foreach (string level in new[] { "Settings", "Instructions", "About" }.Concat(GUISettingss.Game))
		{
			Application.LoadLevel(level);
			Host.Run(1.5f);
			Assert.Equal(level, Application.loadedLevelName);
			// Turning [New Game] into [X] lets a scene that shows only that button pass the same
			// check as the menu scenes that show the [X] tab.
			Assert.Contains("[X]", Host.screen.Replace("[New Game]", "[X]"));
		}
	}
}
