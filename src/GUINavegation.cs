/*
 * Draws the top navigation bar, the online chat window, the end-of-race prompt and the exit
 * dialog, and holds static game state that the other GUI scripts read and write. Every OnGUI pass
 * lays controls out in a virtual canvas `GUISettingss.widthLimit` units wide, scaled uniformly to
 * the screen. Update handles a pending license check, picks the game-button label for the current
 * scene, and sends chat on Enter. Chat goes through SendChatMsg, which starts the SendMsg form
 * post and appends to the shared log. The game button starts LoadGame, which waits a frame, loads
 * the chosen level and saves settings to PlayerPrefs; OnApplicationQuit saves the same keys.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
public class GUINavegation : MonoBehaviour {
	public static bool messagenabler;
	public static bool finished = false;
	/// <summary>
	/// Start sets this to an empty string.
	/// </summary>
	public static object winner;
	/// <summary>
	/// Held as object, so Update type-tests it before reading it as a bool; setting it to true
	/// requests one license check.
	/// </summary>
	public static object checklicense;
	public static string gamebutton;
	public static int currentplayer = 1;
	/// <summary>
	/// Values assigned in the shown code are "RESTART", "RESTARTONLINE" and "FINISHED"; OnGUI also
	/// tests for "STARTEDONLINE".
	/// </summary>
	public static string gamestate = "RESTART";
	public static Vector3[] initposition = new Vector3[22];
	private int scstate;
	
	public static bool showchat = false;
	public Rect chatwindowRect;
	private string myText = string.Empty;
	public GUIStyle chatStyle;
	public static string chatLog = string.Empty;
	
	public static bool loading = false;
	public GameObject loadingImage;
	public GUIText finishtext; // To Delete Results
	
	// Skins
	public GUISkin quabetixSkin;
	public GUISkin skinleft;
	public GUISkin skincenter;
	public GUISkin skinright;
	public GUISkin skinalone;
	public GUISkin skinquit;

	public static bool sameisland;
	public static bool ranOnce;
	public static bool quitting = false;

	public void Awake(){
		// Widens the virtual canvas on screens wider than 3:2, e.g. a 16:9 aspect of 1.778 turns
		// 1024 into (int)(1024 * 1.185) = 1213. The static `ranOnce` keeps scene reloads from
		// compounding the scaling.
		if (!GUINavegation.ranOnce && Camera.main.aspect > 1.5f) {
			GUISettingss.widthLimit = (int) (GUISettingss.widthLimit * (Camera.main.aspect / 1.5f));
			GUINavegation.ranOnce = true;
		}
	}

	public void Start() {
		GUINavegation.chatLog = string.Empty;
		this.chatwindowRect = new Rect(1, 1, 200, 300);
		GUINavegation.messagenabler = true;
		GUINavegation.finished = false;
		// Start resets the end-of-race state on every scene load, and `checklicense` becomes a
		// false bool so Update skips its check until something sets it true.
		GUINavegation.winner = string.Empty;
		GUINavegation.checklicense = false;
		// `sameisland` is cleared only when the Settings scene starts.
		if (Application.loadedLevelName == "Settings") GUINavegation.sameisland = false;
	}
	
	public void Update() {
		// If the unlock flag is off, a logged-in online game is stopped and the About scene loads.
		// The flag is cleared either way, so each request runs once.
		if (GUINavegation.checklicense is bool && (bool) GUINavegation.checklicense) {
			if (!GUIAbout.unlocked) {
				if (GUISettingss.selectionMode == 2 && GUIQuabetix.loggedin) GUINavegation.StopGame();
				Application.LoadLevel("About");
			}
			GUINavegation.checklicense = false;
		}
		// Any scene other than these three menu scenes counts as a game scene. Enter sends chat
		// only there, only while the chat window is open, and only when text was typed.
		if (Application.loadedLevelName != "About" && Application.loadedLevelName != "Settings" && Application.loadedLevelName != "Instructions") {
			GUINavegation.gamebutton = "New Game";
			if (GUINavegation.showchat && (Input.GetKeyDown("return") || Input.GetKeyDown("enter")) && this.myText != string.Empty) SendChatMsg();
		}
		else {
			GUINavegation.gamebutton = "Game";
		}
	}
	
	public void OnGUI() {
		int widthLimit = GUISettingss.widthLimit;
		// The virtual height keeps the screen aspect, e.g. 1024 * 720 / 1280 = 576. Multiplying
		// before dividing keeps the integer result from truncating to zero.
		int heightLimit = GUISettingss.widthLimit * Screen.height / Screen.width;
		// The X and Y scale are both Screen.width / widthLimit, e.g. 1280 / 1024 = 1.25, so rects
		// below are in virtual units.
		GUI.matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(1f * Screen.width / widthLimit, 1f * Screen.width / widthLimit, 1));
		GUI.depth = 0;
		// While the exit dialog is up, all controls drawn before it are inactive; the dialog turns
		// GUI back on for its own buttons.
		if (GUINavegation.quitting) GUI.enabled = false;
		if (GUINavegation.loading) {
			this.loadingImage.active = true;
		}
		else {
			// In a started online game the bar shrinks to a Chat toggle and a Logout button, each
			// 160 units wide, placed either side of the centre.
			if (GUISettingss.disabled && GUINavegation.gamestate == "STARTEDONLINE") {
				GUI.skin = this.skinleft;
				if(GUI.Button(new Rect(widthLimit/2-160,0,160,60), "Chat")){
					if (GUINavegation.showchat) GUINavegation.showchat = false;
					else GUINavegation.showchat = true;
				}
				if (GUINavegation.showchat) {
					GUI.skin = this.quabetixSkin;
					this.chatwindowRect = GUI.Window(0, this.chatwindowRect, ChatWindow, "Chat");
				}
				GUI.skin = this.skinright;
				if(GUI.Button(new Rect(widthLimit/2,0,160,60), "Logout")){
					GUINavegation.StopGame();
				}
			}
			else {
				// In online mode (2) the menu buttons are drawn but disabled. GUI is turned back
				// on at the end of this block so later controls are unaffected.
				if (GUISettingss.selectionMode == 2) GUI.enabled = false;
				GUI.skin = this.skinleft;
				// Five buttons at x = centre-320, -175, -30, +115 and +260 span 640 units centred
				// on the canvas.
				if(GUI.Button(new Rect(widthLimit/2-320,0,145,60), GUINavegation.gamebutton)){
					if (finishtext) finishtext.text = string.Empty;
					GUINavegation.gamestate = "RESTART";
					// `loading` is set before the coroutine starts, so the next OnGUI pass shows
					// only the loading image.
					GUINavegation.loading = true;
					this.loadingImage.active = true;
					StartCoroutine(LoadGame());
				}
				GUI.skin = this.skincenter;
				// The current scene's tab is a one-cell SelectionGrid at index 0, so it looks
				// selected, and its return value is ignored, so clicking it does nothing.
				if (Application.loadedLevelName == "Settings") GUI.SelectionGrid(new Rect(widthLimit/2-175,0,145,60), 0, new string[]{"Settings"}, 1);
				else if(GUI.Button(new Rect(widthLimit/2-175,0,145,60), "Settings")){
					if (finishtext) finishtext.text = string.Empty;
					Destroy(GameObject.Find("ConnectionGUI"));
					Application.LoadLevel("Settings");
				}
				if (Application.loadedLevelName == "Instructions") GUI.SelectionGrid(new Rect(widthLimit/2-30,0,145,60), 0, new string[]{"Instructions"}, 1);
				else if(GUI.Button(new Rect(widthLimit/2-30,0,145,60), "Instructions")){
					if (finishtext) finishtext.text = string.Empty;
					Application.LoadLevel("Instructions");
				}
				if (Application.loadedLevelName == "About") GUI.SelectionGrid(new Rect(widthLimit/2+115,0,145,60), 0, new string[]{"About"}, 1);
				else if(GUI.Button(new Rect(widthLimit/2+115,0,145,60), "About")){
					if (finishtext) finishtext.text = string.Empty;
					Application.LoadLevel("About");
				}
				GUI.skin = this.skinright;
				if (GUI.Button(new Rect(widthLimit/2+260,0,60,60), "X")) {
					GUINavegation.quitting = true;
				}
				if (GUISettingss.selectionMode == 2) GUI.enabled = true;
			}
			GUI.skin = this.quabetixSkin;
			// Clients get Yes/No choices. The server gets a waiting message and a Cancel button,
			// and marks a same-island online restart on every frame it draws.
			if (GUINavegation.finished && GUINavegation.messagenabler) {
				GUI.Label(new Rect(widthLimit/2-250,heightLimit/2-150,500,300), string.Empty, "box");
				if (!GUIQuabetix.server) {
					GUI.Label(new Rect(widthLimit/2-180,heightLimit/2-100,400,200), GUITimer.playAgainMessage + "Do you want to start a new race?");
					if (GUI.Button(new Rect(widthLimit/2-100,heightLimit/2+60,80,60), "Yes")) {
						GUINavegation.finished = false;
						GUIQuabetix.restartGame = true;
						GUINavegation.sameisland = true;
						GUINavegation.gamestate = "RESTARTONLINE";
					}
					if (GUI.Button(new Rect(widthLimit/2+20,heightLimit/2+60,80,60), "No")) {
						// `finished` stays true, but clearing `messagenabler` hides the prompt
						// until Start resets it on the next scene load.
						GUINavegation.finished = true;
						GUINavegation.messagenabler = false;
						if (GUISettingss.selectionMode == 2 && GUIQuabetix.loggedin) GUINavegation.StopGame();
					}
				}
				else {
					GUI.Label(new Rect(widthLimit/2-200,heightLimit/2-100,400,200), GUITimer.playAgainMessage + "Please wait until the other player accepts to start over.");
					GUINavegation.sameisland = true;
					GUINavegation.gamestate = "RESTARTONLINE";
					if (GUI.Button(new Rect(widthLimit/2-80,heightLimit/2+60,160,60), "Cancel")) {
						GUINavegation.finished = true;
						GUINavegation.messagenabler = false;
						if (GUISettingss.selectionMode == 2 && GUIQuabetix.loggedin) GUINavegation.StopGame();
					}
				}
			}
		}
		// Drawn after every other control, with GUI re-enabled, so Exit and Cancel respond while
		// the rest stays inactive.
		if (GUINavegation.quitting) {
			GUI.enabled = true;
			GUI.skin = this.skinquit;
			GUI.Box(new Rect(widthLimit/2-200,heightLimit/2-160,400,240), string.Empty);
			GUI.Box(new Rect(widthLimit/2-200,heightLimit/2-160,400,240), string.Empty);
			GUI.Box(new Rect(widthLimit/2-200,heightLimit/2-160,400,240), string.Empty);
			GUI.Label(new Rect(widthLimit/2-180,heightLimit/2-100,360,400), "Are you sure you want to exit Island Racer?");
			if (GUI.Button(new Rect(widthLimit/2-160,heightLimit/2-40,156,60), "Exit")) {
				Application.Quit();
			}
			if (GUI.Button(new Rect(widthLimit/2+4,heightLimit/2-40,156,60), "Cancel")) {
				GUI.enabled = true;
				GUINavegation.quitting = false;
			}
		}
	}
	
	public void ChatWindow(int windowID) {
		GUI.skin = this.quabetixSkin;
		// The layout follows the window size. With the default 200x300, the log gets 180x200, the
		// text field is 100 wide at y 250, and Send sits at x 110.
		GUI.Label(new Rect(10, 40, this.chatwindowRect.width - 20, this.chatwindowRect.height - 100), GUINavegation.chatLog, this.chatStyle);
		this.myText = GUI.TextField(new Rect(10, this.chatwindowRect.height - 50, this.chatwindowRect.width - 100, 40), this.myText);
		if (GUI.Button(new Rect(this.chatwindowRect.width - 90, this.chatwindowRect.height - 50, 84, 40), "Send") && this.myText != string.Empty) SendChatMsg();
		// Called without a rect, so the whole window acts as the drag handle.
		GUI.DragWindow();
	}
	
	public void SendChatMsg() {
		// The request runs asynchronously, and the local log line is added straight away whatever
		// the request's outcome.
		StartCoroutine(SendMsg("Send Message from " + GUIQuabetix.username + " to " + GUIQuabetix.opponent + " :" + this.myText));
		// The name is padded with eight spaces and cut to eight characters, so "Bob" becomes "Bob
		// " and longer names are truncated, keeping the columns aligned.
		GUINavegation.chatLog += "\n" + (GUIQuabetix.username + "        ").Substring(0,8) + ": " + this.myText;
		this.myText = string.Empty;
	}
	
	public IEnumerator SendMsg(string msg) {
		WWWForm form = new WWWForm();
		form.AddField("ajx_user", GUIQuabetix.userid);
		form.AddField("ajx_name", GUIQuabetix.status + GUIQuabetix.username);
		form.AddField("ajx_last", GUIQuabetix.lastID);
		form.AddField("ajx_zone", 0);
		form.AddField("rnd", 36843314);
		form.AddField("ajx_line", msg);
		form.AddField("ajx_lbiu", "000");
		form.AddField("ajx_lclr", 0);
	
		// The form is posted to `aroom.php` on the configured server; a failure is only printed
		// and the message is not retried.
		WWW hs_send = new WWW(GUIQuabetix.servername + "aroom.php", form);
		yield return hs_send;
		if(!string.IsNullOrEmpty(hs_send.error)) print("Error: " + hs_send.error);
	}

	/// <summary>
	/// Does nothing unless `doneTesting` is set. Otherwise it resets online and chat state, sets
	/// the mode back to 0, destroys the remote car, marks the game "FINISHED" and disconnects the
	/// network session.
	/// </summary>
	public static void StopGame() {
		if (GUIQuabetix.doneTesting) {
			GUINavegation.messagenabler = false;
			GUINavegation.showchat = false;
			GUISettingss.selectionMode = 0;
			GUIQuabetix.msgstring = string.Empty;
			GUIQuabetix.hidesome = false;
			GUIQuabetix.invited = string.Empty;
			GUIQuabetix.invitedby = string.Empty;
			Destroy(GameObject.Find("CarRemote"));
			GUISettingss.disabled = false;
			GUIQuabetix.loggedin = false;
			GUISettingss.hideoptions = false;
			GUINavegation.gamestate = "FINISHED";
			Network.Disconnect();
		}
	}
	
	/// <summary>
	/// Clears the login flags before the request is sent, so local state is logged out even if the
	/// GET to `logout.php` fails.
	/// </summary>
	public static IEnumerator Logout() {
		GUISettingss.disabled = false;
		GUIQuabetix.loggedin = false;
		GUISettingss.hideoptions = false;
		WWW hs_out = new WWW(GUIQuabetix.servername + "logout.php?name=" + GUIQuabetix.userid);
		yield return hs_out;
		if(!string.IsNullOrEmpty(hs_out.error)) print("Error: " + hs_out.error);
	}

	public IEnumerator LoadGame() {
		GUINavegation.loading = true;
		// Yielding one frame lets the loading image be drawn before the level load begins.
		yield return null;
		// The level name comes from `Game` at `selectionGame`, which the Settings screen computes
		// from the island and track choices.
		Application.LoadLevel(GUISettingss.Game[GUISettingss.selectionGame]);
		PlayerPrefs.SetFloat("VolumeFX", GUISettingss.volumeFX);
		PlayerPrefs.SetInt("Game",GUISettingss.selectionGame);
		PlayerPrefs.SetInt("Mode",GUISettingss.selectionMode);
		PlayerPrefs.SetInt("Car",GUISettingss.selectCar);
		PlayerPrefs.SetFloat("ShootLine",GUISettingss.shootline);
		PlayerPrefs.SetString("Username",GUIQuabetix.username);
		PlayerPrefs.SetString("Password",GUIQuabetix.password);
		// PlayerPrefs has no bool type, so flags are stored as 1 or 0.
		PlayerPrefs.SetInt("ShowSettings", GUISettingss.showsettings ? 1 : 0);
		PlayerPrefs.SetInt("Music",GUISettingss.music ? 1 : 0);
		PlayerPrefs.SetInt("Randomizer",GUISettingss.newisland ? 1 : 0);
		PlayerPrefs.SetInt("CounterCourse", GUISettingss.countercourse ? 1 : 0);
		PlayerPrefs.SetInt("ProRacer",GUISettingss.proracer ? 1 : 0);
		PlayerPrefs.SetInt("FasterRender", GUISettingss.noTerrainDetails ? 1 : 0);
		PlayerPrefs.SetInt("ShowControls",GUISettingss.showControls ? 1 : 0);
		PlayerPrefs.SetInt("ShowWheel",GUISettingss.showWheel ? 1 : 0);
		PlayerPrefs.SetInt("SameCar",GUISettingss.sameCar ? 1 : 0);
	}

	/// <summary>
	/// Writes the same keys as LoadGame, so settings also persist when the app closes from a game;
	/// the two lists need to be kept in step.
	/// </summary>
	public void OnApplicationQuit() {
		PlayerPrefs.SetFloat("VolumeFX", GUISettingss.volumeFX);
		PlayerPrefs.SetInt("Game",GUISettingss.selectionGame);
		PlayerPrefs.SetInt("Mode",GUISettingss.selectionMode);
		PlayerPrefs.SetInt("Car",GUISettingss.selectCar);
		PlayerPrefs.SetFloat("ShootLine",GUISettingss.shootline);
		PlayerPrefs.SetString("Username",GUIQuabetix.username);
		PlayerPrefs.SetString("Password",GUIQuabetix.password);
		PlayerPrefs.SetInt("ShowSettings", GUISettingss.showsettings ? 1 : 0);
		PlayerPrefs.SetInt("Music",GUISettingss.music ? 1 : 0);
		PlayerPrefs.SetInt("Randomizer",GUISettingss.newisland ? 1 : 0);
		PlayerPrefs.SetInt("CounterCourse", GUISettingss.countercourse ? 1 : 0);
		PlayerPrefs.SetInt("ProRacer",GUISettingss.proracer ? 1 : 0);
		PlayerPrefs.SetInt("FasterRender", GUISettingss.noTerrainDetails ? 1 : 0);
		PlayerPrefs.SetInt("ShowControls",GUISettingss.showControls ? 1 : 0);
		PlayerPrefs.SetInt("ShowWheel",GUISettingss.showWheel ? 1 : 0);
		PlayerPrefs.SetInt("SameCar",GUISettingss.sameCar ? 1 : 0);
	}
}
