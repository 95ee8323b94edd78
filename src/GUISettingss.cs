/*
 * Holds the game settings as statics shared by the other scripts, including the `widthLimit`
 * virtual canvas width, and draws the Settings screen. The island and track columns are each built
 * from several SelectionGrids with offset indices, so that one static index spans a column. The
 * two indices combine into `selectionGame`, the index into `Game` that LoadGame uses as the level
 * name. The option toggles are enabled or disabled according to the mode, the chosen island and
 * the `hideoptions` and `quitting` flags.
 */
using UnityEngine;

[System.Serializable]
public class GUISettingss : MonoBehaviour {

	public static float volumeFX = 1;
	public static int selectionGame;
	public static float shootline = 0.5f;
	public static int myturn = 1;
	public static string player1 = "Player 1";
	public static string player2 = "Player 2";
	public static int selectionMode;
	public static int selectIsland;
	public static int selectTrack;
	public static int selectCar;
	private int prevGame;
	private int prevMode;
	public static string[] Game = new string[] {"Randomized On-Road", "Randomized Off-Road", "Tropical On-Road", "Tropical Off-Road", "Mediterranean On-Road", "Mediterranean Off-Road"};
	public static string[] Island = new string[] {"Randomized", "Tropical", "Mediterranean"};
	public static string[] Track = new string[] {"On-Road A", "On-Road B", "Off-Road A", "Off-Road B"};
	/// <summary>
	/// The index into this array is `selectionMode`: 0 Practice, 1 Match, 2 Online.
	/// </summary>
	public static string[] GameMode = new string[] {"Practice", "Match", "Online"};
	public static string[] Car = new string[] {"Muscle", "Touring", "Rally", "Exotic", "All Terrain", "Fantasy", "Nissan"};
	public static bool disabled = false;
	public static bool onlinemode = false;
	public static int selectedColor = 8;
	public GUIStyle colorStyle;
	public Texture2D[] colorsList;
	
	public static bool showsettings = false;
	public static bool sameCar = true;
	public static bool music = false;
	public GUIStyle titleStyle;
	public static bool newisland = true;
	public static bool sameIsland = false;
	
	public GUISkin quabetixSkin;
	public GUISkin skintop;
	public GUISkin skinmiddle;
	public GUISkin skinbottom;
	public GUISkin skinrest;
	public static bool countercourse = false;
	public static bool showControls = true;
	/// <summary>
	/// The virtual canvas width used by all the GUI scripts; GUINavegation widens it once on wide
	/// screens.
	/// </summary>
	public static int widthLimit = 1024;
	public static bool proracer = false;
	public static bool showWheel = true;
	public static bool hideoptions = false;
	public static bool noTerrainDetails = false;
	public static bool activateProxyUse = false;
	public static bool proxyUse = false;
	public static bool netbook = false;
	
	public void OnGUI() {
		GUI.matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(1f * Screen.width / GUISettingss.widthLimit, 1f * Screen.width / GUISettingss.widthLimit, 1));
		int widthLimit = GUISettingss.widthLimit;
		int heightLimit = GUISettingss.widthLimit * Screen.height / Screen.width;
		if (GUINavegation.quitting) GUI.enabled = false;
		if (!GUINavegation.loading) {
			// `hideoptions` greys out the whole screen; GUI is turned back on at the end of the
			// options.
			if (GUISettingss.hideoptions) GUI.enabled = false;
			this.prevGame = GUISettingss.selectionGame;

			GUI.Label(new Rect(widthLimit/2-470,heightLimit/2-250,160,40), "Island", this.titleStyle);
			GUI.skin = this.skintop;
			// Each grid is given the shared index minus its offset. A grid whose value is not
			// among its cells shows no selection and returns that value unchanged, so the sum
			// restores the index. A click returns the clicked cell, e.g. clicking Tropical returns
			// 0 and gives 1 + 0 = 1.
			GUISettingss.selectIsland = GUI.SelectionGrid(new Rect(widthLimit/2-470,heightLimit/2-210,160,60), GUISettingss.selectIsland, new string[]{GUISettingss.Island[0]}, 1);
			GUI.skin = this.skinmiddle;
			GUISettingss.selectIsland = 1+GUI.SelectionGrid(new Rect(widthLimit/2-470,heightLimit/2-150,160,60), GUISettingss.selectIsland-1, new string[]{GUISettingss.Island[1]}, 1);
			GUI.skin = this.skinbottom;
			GUISettingss.selectIsland = 2+GUI.SelectionGrid(new Rect(widthLimit/2-470,heightLimit/2-90,160,60), GUISettingss.selectIsland-2, new string[]{GUISettingss.Island[2]}, 1);
			GUI.Label(new Rect(widthLimit/2-470,heightLimit/2-10,160,40), "Track", this.titleStyle);
			GUI.skin = this.skintop;
			GUISettingss.selectTrack = GUI.SelectionGrid(new Rect(widthLimit/2-470,heightLimit/2+30,160,60), GUISettingss.selectTrack, new string[]{GUISettingss.Track[0]}, 1);
			GUI.skin = this.skinmiddle;
			// This grid holds two cells, covering track values 1 and 2.
			GUISettingss.selectTrack = 1+GUI.SelectionGrid(new Rect(widthLimit/2-470,heightLimit/2+90,160,120), GUISettingss.selectTrack-1, new string[]{GUISettingss.Track[1], GUISettingss.Track[2]}, 1);
			GUI.skin = this.skinbottom;
			GUISettingss.selectTrack = 3+GUI.SelectionGrid(new Rect(widthLimit/2-470,heightLimit/2+210,160,60), GUISettingss.selectTrack-3, new string[]{GUISettingss.Track[3]}, 1);
			// Integer division sends tracks 0 and 1 to On-Road and 2 and 3 to Off-Road, e.g.
			// Tropical (1) with Off-Road B (3) gives 2 + 1 = 3, "Tropical Off-Road".
			GUISettingss.selectionGame = GUISettingss.selectIsland*2 + GUISettingss.selectTrack/2;
			// The B tracks (1 and 3) select the counter course.
			if (GUISettingss.selectTrack == 1 || GUISettingss.selectTrack == 3) GUISettingss.countercourse = true;
			else GUISettingss.countercourse = false;
			GUI.skin = this.skinrest;
			GUI.Label(new Rect(widthLimit/2+300,heightLimit/2-250,160,60), "Options", this.titleStyle);
			GUISettingss.showWheel = GUI.Toggle(new Rect(widthLimit/2+300,heightLimit/2-210,160,60), GUISettingss.showWheel, "Show Wheel");
			GUISettingss.showControls = GUI.Toggle(new Rect(widthLimit/2+300,heightLimit/2-140,160,60), GUISettingss.showControls, "Show Controls");
			GUISettingss.music = GUI.Toggle(new Rect(widthLimit/2+300,heightLimit/2-0,160,60), GUISettingss.music, "Play Music");
			GUISettingss.noTerrainDetails = GUI.Toggle(new Rect(widthLimit/2+300,heightLimit/2-70,160,60), GUISettingss.noTerrainDetails, "Faster Render");
			// Same Car and Pro Racer can be changed only in Match mode (1).
			if (GUISettingss.selectionMode != 1) GUI.enabled = false;
			GUISettingss.sameCar = GUI.Toggle(new Rect(widthLimit/2+300,heightLimit/2+70,160,60), GUISettingss.sameCar, "Same Car");
			GUISettingss.proracer = GUI.Toggle(new Rect(widthLimit/2+300,heightLimit/2+140,160,60), GUISettingss.proracer, "Pro Racer");
			if (GUISettingss.selectionMode != 1 && !GUINavegation.quitting) GUI.enabled = true;
			// New Island can be changed only when the Randomized island (0) is selected.
			if (GUISettingss.selectIsland != 0) GUI.enabled = false;
			GUISettingss.newisland = GUI.Toggle(new Rect(widthLimit/2+300,heightLimit/2+210,160,60), GUISettingss.newisland, "New Island");
			if (GUISettingss.selectionMode != 0 && !GUINavegation.quitting) GUI.enabled = true;
			// The Proxy toggle appears only in Online mode and only when `activateProxyUse` is
			// set.
			if (GUISettingss.selectionMode == 2 && GUISettingss.activateProxyUse) GUISettingss.proxyUse = GUI.Toggle(new Rect(widthLimit/2+300,heightLimit/2+270,160,60), GUISettingss.proxyUse, "Proxy");
			if (GUISettingss.hideoptions && !GUINavegation.quitting) GUI.enabled = true;
			
			if (GUISettingss.selectionMode != 2) {
				// Switching into Practice or Match from another mode resets the game state to
				// "RESTART"; switching into Online does not.
				if (GUISettingss.selectionMode != this.prevMode) {
					GUINavegation.gamestate = "RESTART";
				}
			}
			this.prevMode = GUISettingss.selectionMode;
		}
	}
}
