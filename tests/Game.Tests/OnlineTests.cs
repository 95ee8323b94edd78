/*
 * Plays online against a room server started on a free port for each test. Both
 * HttpClient.DefaultProxy and the second process's http_proxy point at that server, so the game's
 * lobby requests reach it. The other player is either "Ann", driven directly through the aroom.php
 * form posts, or a second game process fed commands on its standard input, whose output is
 * collected into otherLog and searched with Seen. Until paces both sides frame by frame. The
 * constructor clears the static lobby state that an earlier test could leave behind, and Dispose
 * ends the process, removes its directory, stops the server and restores the proxy.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;

/// <summary>Online play against the room server stand-in started here; the other player is played
/// through the room server's protocol ("Ann") or is a second game process (the built example).</summary>
public class OnlineTests : IDisposable
{
	readonly RoomServer room = RoomServer.Start(0);
	readonly IWebProxy savedProxy = HttpClient.DefaultProxy;
	static readonly HttpClient web = new HttpClient(new HttpClientHandler { UseProxy = false });
	/// <summary>
	/// Ann's user id and name as the server gave them; Join replaces both, so a second Join makes
	/// later calls act for the new player.
	/// </summary>
	string annId = "0", annName = "Ann";
	Process other;
	string dir;
	readonly StringBuilder otherLog = new StringBuilder();
	/// <summary>
	/// mark is where Seen searches from in otherLog; frame counts local frames; sent and answered
	/// count state requests to the other process and the replies it has printed.
	/// </summary>
	int mark, frame, sent, answered;

	public OnlineTests()
	{
		// Every HttpClient made with the default proxy, the game's included, now goes through the
		// room server.
		HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:" + room.Port);
		Network.Disconnect();
		GUIQuabetix.loggedin = GUIQuabetix.hidesome = false;
		GUIQuabetix.invited = GUIQuabetix.invitedby = GUIQuabetix.msgstring = GUIQuabetix.errorstring = GUIQuabetix.status = string.Empty;
		GUIQuabetix.lastID = "0";
	}

	public void Dispose()
	{
		// The process may already have exited, in which case Kill throws InvalidOperationException
		// and the wait and disposal still run.
		if (other != null) { try { other.Kill(true); } catch (InvalidOperationException) { } other.WaitForExit(5000); other.Dispose(); }
		if (dir != null) Directory.Delete(dir, true);
		Network.Disconnect();
		room.Stop();
		HttpClient.DefaultProxy = savedProxy;
	}

	string Url(string file) { return "http://127.0.0.1:" + room.Port + "/RacingRoom/" + file; }
	/// <summary>
	/// Logs in as available#name and takes as the id the text between the first pair of single
	/// quotes on the eighth line of the answer.
	/// </summary>
	void Join(string name) { annName = name; annId = web.GetStringAsync(Url("blab.php?blab_name=available%23" + name)).Result.Split('\n')[7].Split('\'')[1]; }
	/// <summary>Ann posts a line (or none) as the game does; the answer holds every message and the users.</summary>
	string Say(string line = "")
	{
		// ajx_last is always "0", so every answer repeats the whole message history and a later
		// call can still find a line posted long before.
		var form = new Dictionary<string, string> { ["ajx_user"] = annId, ["ajx_name"] = "available#" + annName, ["ajx_last"] = "0", ["ajx_line"] = line };
		return web.PostAsync(Url("aroom.php"), new FormUrlEncodedContent(form)).Result.Content.ReadAsStringAsync().Result;
	}
	static string Me { get { return GUIQuabetix.username; } }
	static bool Shows(string text) { return Host.screen.Contains(text); }
	/// <summary>
	/// The invitation text carries the protocol, the game index and the addresses; the tests change
	/// the protocol, the index or the nat status to get the other answers.
	/// </summary>
	static string Invitation(string protocol, int game, string to) { return protocol + " " + game + " False invitation to " + to + " withpublicip 127.0.0.1 andlocalip 127.0.0.1 natstatus D"; }

	/// <summary>Runs frames (a 1 ms pause each) until the condition holds; the other process gets its time in steps of
	/// 0.1 s and answers each with its state, so that neither runs ahead.</summary>
	bool Until(Func<bool> condition, float seconds = 20)
	{
		Stopwatch clock = Stopwatch.StartNew();
		// The loop ends on game time or after 30 s of wall time, whichever comes first, so a
		// stalled game cannot hang the test.
		for (float end = Time.time + seconds; Time.time < end && clock.ElapsedMilliseconds < 30000; Thread.Sleep(1))
		{
			if (condition()) return true;
			// If more than two state requests are still unanswered, this side skips its frame so
			// that it never runs more than about 0.3 s ahead of the other process.
			if (other != null && sent > Volatile.Read(ref answered) + 2) continue;
			Host.Step();
			// Every fifth local frame the other process is told to run 0.1 s and print its state;
			// its "mode " line counts as the answer.
			if (other != null && ++frame % 5 == 0) { sent++; other.StandardInput.WriteLine("wait 0.1\nstate"); }
		}
		return condition();
	}

	/// <summary>The other process printed this text since the last text found.</summary>
	bool Seen(string text)
	{
		lock (otherLog)
		{
			// Searching only after mark means that text found once is not found again, so repeated
			// messages need fresh output.
			int i = otherLog.ToString(mark, otherLog.Length - mark).IndexOf(text, StringComparison.Ordinal);
			if (i >= 0) mark += i + text.Length;
			return i >= 0;
		}
	}

	void LogIn()
	{
		Play.Start();
		Host.Press("OnlineButton");
		Assert.True(Until(() => Shows("Checking network. Please wait...")));
		// The screen dump is passed as the failure message so that a failed login shows what the
		// lobby drew.
		Assert.True(Until(() => Shows("Online Players") && Shows(annName) && Shows(" me ")), Host.screen);
	}

	void Invite()
	{
		Play.Click(annName);
		Play.Click("[Invite]");
		Assert.True(Until(() => Shows("Waiting for a response from " + annName + ".")));
	}

	[Fact]
	public void LobbyLogsInAfterTheNetworkTestListsBothPlayersAndDeniesAnInvitation()
	{
		Join("Ann");
		LogIn();
		// Once the game has polled, the server's user list marks the player with a trailing "*".
		Assert.True(Until(() => Say().Contains("available#" + Me + "*")));
		// Game 2 is the Tropical On-Road race, as the next line expects.
		Say(Invitation("004", 2, Me));
		Assert.True(Until(() => Shows("You have been invited to race Tropical On-Road by Ann.")));
		Play.Click("[No]");
		Assert.True(Until(() => Say().Contains("*004 Invitation denied from " + Me + " to Ann")));
		Assert.True(Shows("[Invite]") && !Shows("invited"));
	}

	[Fact]
	public void LoginPicksAnotherNameWhenTakenAndADownServerGoesBackToThePreviousMode()
	{
		// Seeding both generators with 5 makes Ann take the name the game is about to pick, so the
		// game has to choose another.
		UnityEngine.Random.seed = 5;
		Join(SystemInfo.deviceModel + "Lite" + new System.Random(5).Next(100, 1000));
		LogIn();
		Assert.NotEqual(annName, Me);
		Play.Click("[Logout]");
		Assert.True(Until(() => GUISettingss.selectionMode == 0 && !GUIQuabetix.loggedin));
		// With the server stopped, Online must fail with a network message and then fall back to
		// the mode it was chosen from, Match here.
		room.Stop();
		Host.Press("MatchButton");
		Until(() => false, 0.1f);
		Host.Press("OnlineButton");
		Assert.True(Until(() => Shows("Please check your network and try again.")));
		Assert.Equal(2, GUISettingss.selectionMode);
		Assert.True(Until(() => GUISettingss.selectionMode == 1 && !Shows("Error")));
	}

	[Fact]
	public void ReceivedInvitationsSkipMalformedAnswerAnotherVersionAndClearWhenCancelled()
	{
		Join("Ann");
		LogIn();
		// The first line lacks the address fields and the second names game 9; only the third,
		// with nat status N, may be shown, as Mediterranean On-Road.
		Say("004 2 False invitation to " + Me);
		Say(Invitation("004", 9, Me));
		Say(Invitation("004", 4, Me).Replace("natstatus D", "natstatus N"));
		Assert.True(Until(() => Shows("You have been invited to race Mediterranean On-Road by Ann.")));
		Say("004 Invitation cancelled from Ann to " + Me);
		Assert.True(Until(() => Shows("Invitation cancelled from Ann") && Shows("[Invite]") && !Shows("invited")));
		// Protocol 003 differs from the game's 004, so the game answers with "Different protocols"
		// instead of showing the invitation.
		Say(Invitation("003", 2, Me));
		Assert.True(Until(() => Shows("Ann sent you an invitation from a different game version.")));
		Assert.True(Until(() => Say().Contains("*003 Different protocols from " + Me + " to Ann")));
		Assert.False(Shows("You have been invited"));
	}

	[Fact]
	public void SentInvitationsAreDeniedCancelledIncompatibleOrNotOnline()
	{
		Join("Ann");
		LogIn();
		Invite();
		Assert.True(Until(() => Say().Contains("*" + Invitation("004", 2, "Ann"))));
		Say("004 Invitation denied from Ann to " + Me);
		Assert.True(Until(() => Shows("Ann did not accept your invitation.") && Shows("[Invite]")));
		Invite();
		Play.Click("[Cancel]");
		Assert.True(Shows("[Invite]"));
		Assert.True(Until(() => Say().Contains("*004 Invitation cancelled from " + Me + " to Ann")));
		Invite();
		Say("004 Different protocols from Ann to " + Me);
		Assert.True(Until(() => Shows("Game versions are incompatible.")));
		Invite();
		// Ann's logout is noticed only after more than 6 s of game time, which the next assertions
		// check.
		web.GetStringAsync(Url("logout.php?name=" + annId)).Wait();
		float left = Time.time;
		Assert.True(Until(() => Shows("Ann is not online.")));
		Assert.True(Time.time - left > 6, "after " + (Time.time - left) + " s");
		Join("Bob");
		Assert.True(Until(() => Shows("Bob")));
		Play.Click("Bob");
		// annId now belongs to Bob, so this logs Bob out while he is still selected.
		web.GetStringAsync(Url("logout.php?name=" + annId)).Wait();
		Assert.True(Until(() => !Shows("Bob")));
		Play.Click("[Invite]");
		Assert.True(Shows("Please invite another player"));
	}

	[Fact]
	public void OnlineRaceAgainstASecondProcessFromInvitationToLogout()
	{
		// A fresh working directory keeps the second process's saved prefs apart from this
		// process's.
		dir = Directory.CreateTempSubdirectory("online-test").FullName;
		ProcessStartInfo start = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "Example.dll") + "\" --fast")
			{ RedirectStandardInput = true, RedirectStandardOutput = true, WorkingDirectory = dir };
		// The upper-case and no_proxy variables are removed so that only http_proxy decides where
		// the second process sends its requests.
		foreach (string v in new[] { "HTTP_PROXY", "no_proxy", "NO_PROXY" }) start.Environment.Remove(v);
		start.Environment["http_proxy"] = "http://127.0.0.1:" + room.Port;
		other = Process.Start(start);
		// The handler runs on another thread, so the log is locked and answered is incremented
		// atomically; Until reads it with Volatile.Read.
		other.OutputDataReceived += (s, e) => { lock (otherLog) otherLog.AppendLine(e.Data); if (e.Data != null && e.Data.StartsWith("mode ")) Interlocked.Increment(ref answered); };
		other.BeginOutputReadLine();
		other.StandardInput.WriteLine("press Color1\npress OnlineButton");
		Play.Start();
		Host.Press("Color2");
		Host.Press("OnlineButton");
		string rival = null;
		// The rival is the first name in the lobby list that is not this player, taken from the
		// GUIQuabetix object once login has finished.
		Assert.True(Until(() => GUIQuabetix.loggedin && (rival = ((GUIQuabetix)UnityEngine.Object.FindObjectOfType(typeof(GUIQuabetix))).friendslist.FirstOrDefault(n => n != Me)) != null));
		Assert.True(Until(() => Seen(Me)), "not listed on the other side");
		Assert.True(Until(() => Shows(rival)));
		Play.Click(rival);
		Play.Click("[Invite]");
		Assert.True(Until(() => Seen("You have been invited to race Tropical On-Road by " + Me + ".")));
		// The click at fixed screen coordinates on the other side is checked only by the race
		// level loading here.
		other.StandardInput.WriteLine("click 430 494");
		Assert.True(Until(() => Application.loadedLevelName == "Tropical On-Road" && Play.Find("Car") && Play.Find("CarRemote")));
		other.StandardInput.WriteLine("show Car\nshow CarRemote");
		Assert.True(Until(() => Seen("\nCar at (")) && Until(() => Seen("\nCarRemote at (")), "the other side's cars");
		Transform remote = Play.Find("CarRemote").transform;
		Assert.True(Until(() => ((Texture2D)remote.Find("Carroceria").renderer.sharedMaterial.mainTexture).GetPixel(0, 0) is Color c && c.r == 0 && c.g == 0 && c.b == 1), "remote car not blue");
		Assert.Equal(Color.green, ((Texture2D)Play.Find("Car").transform.Find("Carroceria").renderer.sharedMaterial.mainTexture).GetPixel(0, 0));
		float x = remote.position.x;
		other.StandardInput.WriteLine("axis Acceleration 1");
		// Acceleration on the other side must move its car here by more than 3 units along x.
		Assert.True(Until(() => remote.position.x > x + 3), "remote car did not follow");
		other.StandardInput.WriteLine("axis Acceleration 0");

		Play.Click("[Chat]");
		Play.Click("field");
		Host.Type("hi");
		Host.Step();
		Play.Click("[Send]");
		// The chat line is checked in the server's history, where the game writes it with sender,
		// receiver and text.
		Assert.True(Until(() => Say().Contains("Send Message from " + Me + " to " + rival + " :hi")));

		GameObject car = Play.Find("Car");
		for (int i = 0; i < 6; i++)
		{
			car.transform.position = Play.Find("CP" + i).transform.position;
			car.rigidbody.velocity = Vector3.zero;
			// Each checkpoint must count here and the other side must report the new count in its
			// position line before the car is moved on.
			Assert.True(Until(() => CheckPointsControl.currentnumber == i + 1 && Seen("/" + (i + 1) + " position")), "checkpoint " + i);
		}
		other.StandardInput.WriteLine("wait 10");
		Assert.True(Until(() => Seen("Sorry, you lost the race. / Do you want to start a new race?")), "no play-again dialog on the other side");
		other.StandardInput.WriteLine("click 452 474");
		// The old car object being destroyed while a new Car and CarRemote exist shows that a new
		// race started.
		Assert.True(Until(() => !car && Play.Find("Car") && Play.Find("CarRemote")), "no new race");
		Play.Click("[Logout]");
		// Logging out has to end the game on the other side and bring this side back to Practice.
		Assert.True(Until(() => Seen("Game terminated by " + Me)));
		Assert.Equal(0, GUISettingss.selectionMode);
	}
}
