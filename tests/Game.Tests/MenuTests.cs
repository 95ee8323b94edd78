/*
 * Drives the menu scenes by clicking drawn lines and pressing named objects, then reads the
 * GUISettingss and GUINavegation statics, button textures and the saved PlayerPrefs file. Each
 * test begins with Play.Start, so it does not depend on the order in which tests run. The helpers
 * read the screen dump: only lines that carry an "@" position are treated as controls, and a
 * control reads as disabled when its line ends in "(off)".
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The menus: settings, mode buttons, car arrows, swatches, navigation bar, instructions.</summary>
public class MenuTests
{
	/// <summary>
	/// First drawn control whose line holds the text; First throws if no such line is on screen, so
	/// a missing control fails the test.
	/// </summary>
	static string Line(string text) { return Host.screen.Split('\n').First(l => l.Contains(text) && l.Contains("@")); }
	/// <summary>
	/// A toggle is ticked when its label is drawn right after "[x] ".
	/// </summary>
	static bool Ticked(string option) { return Line(option).Contains("[x] " + option); }
	static string Tex(string name) { return Play.Find(name).renderer.sharedMaterial.mainTexture.name; }
	/// <summary>
	/// Only the key names are kept, so two saves can be compared even if their values differ.
	/// </summary>
	static string[] Keys() { return File.ReadAllLines(PlayerPrefs.path).Select(l => l.Split('=')[0]).ToArray(); }

	[Fact]
	public void IslandAndTrackGridsSetSelectionGameAndCounterCourse()
	{
		Play.Start(island: 0);
		for (int i = 0; i < 3; i++)
			for (int t = 0; t < 4; t++)
			{
				Play.Click(GUISettingss.Island[i]);
				Play.Click(GUISettingss.Track[t]);
				// The game index is island * 2 + track / 2, so island 1 with track 3 gives 2 + 1 =
				// 3, and odd tracks are the counter course.
				Assert.Equal(i * 2 + t / 2, GUISettingss.selectionGame);
				Assert.Equal(t % 2 == 1, GUISettingss.countercourse);
				Assert.Contains("(*) " + GUISettingss.Island[i], Host.screen);
				Assert.Contains("(*) " + GUISettingss.Track[t], Host.screen);
				// After every click exactly two grids, island and track, show a selected entry
				// besides the Settings tab grid.
				Assert.Equal(2, Host.screen.Split('\n').Count(l => l.StartsWith("grid   (*)") && !l.Contains("Settings")));
			}
	}

	[Fact]
	public void OptionsToggleSameCarAndProRacerOnlyInMatchNewIslandOnlyOnRandomizedModeChangeRestarts()
	{
		Play.Start();
		foreach (string option in new[] { "Show Wheel", "Show Controls", "Play Music", "Faster Render" })
		{
			bool before = Ticked(option);
			Play.Click(option);
			Assert.NotEqual(before, Ticked(option));
		}
		bool island = GUISettingss.newisland;
		Play.Click("Same Car");
		Play.Click("Pro Racer");
		Play.Click("New Island");
		// In the starting mode these three clicks leave Same Car on, Pro Racer off and New Island
		// unchanged, and the New Island line is drawn disabled.
		Assert.True(GUISettingss.sameCar && !GUISettingss.proracer && GUISettingss.newisland == island);
		Assert.EndsWith("(off)", Line("New Island"));
		// While a race is marked STARTED, changing the mode has to turn the state to RESTART; the
		// step lets the press take effect.
		GUINavegation.gamestate = "STARTED";
		Host.Press("MatchButton");
		Host.Step();
		Assert.Equal("RESTART", GUINavegation.gamestate);
		Play.Click("Same Car");
		Play.Click("Pro Racer");
		// New Island can change only once Randomized is chosen, so it is clicked after it.
		Play.Click("Randomized");
		Play.Click("New Island");
		Assert.True(!GUISettingss.sameCar && GUISettingss.proracer && GUISettingss.newisland != island);
		Assert.True(!Ticked("Same Car") && Ticked("Pro Racer") && Ticked("New Island") != island);
	}

	[Fact]
	public void ModeButtonSetsModeShowsClickThenActiveAndOthersGoNormal()
	{
		Play.Start();
		Assert.Equal("Practice active", Tex("PracticeButton"));
		Host.Press("MatchButton");
		Assert.Equal(1, GUISettingss.selectionMode);
		Assert.Equal("Match click", Tex("MatchButton"));
		// The click texture is shown only briefly; after 0.1 s the pressed button shows active and
		// the previous one normal.
		Host.Run(0.1f);
		Assert.Equal("Match active", Tex("MatchButton"));
		Assert.Equal("Practice normal", Tex("PracticeButton"));
	}

	[Fact]
	public void CarArrowsStepSelectCarAndWrapAtBothEnds()
	{
		Play.Start();
		Host.Press("CarPrevious");
		// Previous from car 0 wraps round to the last index, and Next from the last index wraps
		// back to 0.
		Assert.Equal(GUISettingss.Car.Length - 1, GUISettingss.selectCar);
		Assert.Equal("arrow click", Play.Find("CarPrevious").renderer.sharedMaterial.mainTexture.name);
		Host.Run(0.1f);
		Assert.Equal("arrow normal", Play.Find("CarPrevious").renderer.sharedMaterial.mainTexture.name);
		Host.Press("CarNext");
		Assert.Equal(0, GUISettingss.selectCar);
	}

	[Fact]
	public void ColourSwatchSetsSelectedColor()
	{
		Play.Start();
		Host.Press("Color3");
		Assert.Equal(3, GUISettingss.selectedColor);
	}

	[Fact]
	public void NewGameShowsLoadingLoadsTheLevelAndSavesTheSettingsAsQuittingDoes()
	{
		Play.Start();
		Play.Click("Mediterranean");
		Play.Click("Off-Road B");
		Host.Press("CarNext");
		// The prefs file is deleted first, so the keys asserted below can only come from this
		// save.
		File.Delete(PlayerPrefs.path);
		Play.Click("[Game]");
		Assert.Contains("text   Loading...", Host.screen);
		Assert.True(Play.Until(() => Application.loadedLevelName == "Mediterranean Off-Road", 1));
		string[] saved = File.ReadAllLines(PlayerPrefs.path);
		Assert.Contains("Game=5", saved);
		Assert.Contains("CounterCourse=1", saved);
		Assert.Contains("Car=1", saved);
		// The key list written by New Game is kept so that quitting through [X] and Exit can be
		// checked to write the same keys in the same order.
		string[] keys = Keys();
		Play.Start();
		File.Delete(PlayerPrefs.path);
		Play.Click("[X]");
		Play.Click("Exit");
		Assert.True(Host.quit);
		Assert.Equal(keys, Keys());
	}

	[Fact]
	public void TabsLoadTheirScenesQuitDialogDisablesTheRestAndLicenceCheckGoesToAbout()
	{
		Play.Start();
		foreach (string tab in new[] { "Instructions", "About", "Settings" })
		{
			Play.Click("[" + tab + "]");
			Host.Step();
			Assert.Equal(tab, Application.loadedLevelName);
			Assert.Contains("grid   (*) " + tab, Host.screen);
		}
		bool wheel = GUISettingss.showWheel;
		Play.Click("[X]");
		Assert.True(GUINavegation.quitting);
		// While the quit dialog is open these clicks and presses must change nothing, which the
		// next assertion checks.
		foreach (string other in new[] { "Mediterranean", "Show Wheel", "[About]" }) Play.Click(other);
		Host.Press("CarNext");
		Host.Press("MatchButton");
		Host.Step();
		Assert.True(GUISettingss.selectIsland == 1 && GUISettingss.showWheel == wheel && GUISettingss.selectCar == 0 && GUISettingss.selectionMode == 0);
		Assert.Equal("Settings", Application.loadedLevelName);
		// Every control except the dialog's Exit and Cancel buttons and plain labels must be drawn
		// disabled.
		Assert.All(Host.screen.Split('\n').Where(l => l.Contains("@") && !l.StartsWith("label") && !l.Contains("[Exit]") && !l.Contains("[Cancel]")), l => Assert.EndsWith("(off)", l));
		Play.Click("Cancel");
		Assert.False(GUINavegation.quitting);
		Assert.DoesNotContain("(off)", Line("[About]"));
		// Setting checklicense makes the next frame load About with the game still locked.
		GUINavegation.checklicense = true;
		Host.Step();
		Assert.Equal("About", Application.loadedLevelName);
		Assert.False(GUIAbout.unlocked);
	}

	[Fact]
	public void InstructionArrowsTurnTheCylinderAndKeysShowTheirDescriptionOnHover()
	{
		Play.Start("Instructions");
		Transform cylinder = Play.Find("Cylinder").transform;
		GUISettingss.selectCar = 2;
		Host.Press("ScrollRight");
		Host.Run(0.5f);
		Assert.Equal(2, GUISettingss.selectCar);
		// The arrows turn the cylinder but leave selectCar alone; after ScrollLeft the angle is
		// compared through DeltaAngle, so 360 also counts as zero.
		Assert.Equal(1, cylinder.eulerAngles.y, 2);
		Host.Press("ScrollLeft");
		Host.Run(0.5f);
		Assert.Equal(2, GUISettingss.selectCar);
		Assert.Equal(0, Mathf.DeltaAngle(0, cylinder.eulerAngles.y), 2);
		Host.Hover("KeyUp");
		Host.Step();
		Assert.Contains("text   Up arrow: accelerate", Host.screen);
		Assert.Equal("key over", Tex("KeyUp"));
		Assert.Equal("border over", Tex("KeyUp/Border"));
		Host.Hover(null);
		Host.Step();
		Assert.Contains("text   Point at a key", Host.screen);
		Assert.Equal("key normal", Tex("KeyUp"));
		Assert.Equal("border normal", Tex("KeyUp/Border"));
		Host.Hover("KeyC");
		Assert.Equal("key over", Tex("KeyC"));
		// Hiding the hovered key for one frame must reset both the key and its border to their
		// normal textures once it is shown again.
		Play.Find("KeyC").renderer.enabled = false;
		Host.Step();
		Play.Find("KeyC").renderer.enabled = true;
		Host.Step();
		Assert.Equal("key normal", Tex("KeyC"));
		Assert.Equal("border normal", Tex("KeyC/Border"));
	}

	[Fact]
	public void WideScreenWidensWidthLimitOnce()
	{
		Play.Start();
		try
		{
			// ranOnce is cleared so the width limit is worked out on the next load; the second
			// load must keep the value, and finally restores both statics for the other tests.
			GUINavegation.ranOnce = false;
			Screen.width = 1280;
			Screen.height = 720;
			Host.LoadLevel("Instructions");
			Assert.Equal(1213, GUISettingss.widthLimit);
			Host.LoadLevel("Settings");
			Assert.Equal(1213, GUISettingss.widthLimit);
		}
		finally { GUINavegation.ranOnce = false; GUISettingss.widthLimit = 1024; }
	}
}
