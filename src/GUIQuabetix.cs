/*
 * Runs the online lobby of a racing game: it reads the networking endpoints, tests how this
 * machine can be reached, and joins a web chat room. It then shows who is online and trades race
 * invitations as chat messages, and finally starts a Unity networking match. Update sees
 * selectionMode switch to 2 and starts TestAndLogin. That coroutine gets the public IP, waits on
 * MyNetworkTest (and sometimes PublicIPTest) through doneTesting, and then runs Login. Login picks
 * a free name and starts Beacon, which runs Beam every two seconds to read the player list and
 * messages. Beam's message handlers move the invited and invitedby state, and OnGUI, Invite and
 * Gotoplay act on it. Gotoplay hosts or joins and gives up after 20 seconds through BackToList.
 * State is shared with other screens through the static fields and GUISettingss.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[System.Serializable]
public class GUIQuabetix : MonoBehaviour
{
	/// <summary>
	/// Scroll position of the player list, carried from one OnGUI call to the next.
	/// </summary>
	public Vector2 scrollViewVector = Vector2.zero;

	[System.NonSerialized]
	public static bool loggedin;
	[System.NonSerialized]
	public static string username = string.Empty;
	[System.NonSerialized]
	public static string password = string.Empty;
	[System.NonSerialized]
	public static string errorstring = string.Empty;
	[System.NonSerialized]
	public static string msgstring = string.Empty;
	[System.NonSerialized]
	public static string userid = string.Empty;
	/// <summary>
	/// Set from the first '^'-separated field of every poll reply and sent back as ajx_last on each
	/// later poll and send.
	/// </summary>
	[System.NonSerialized]
	public static string lastID = "0";

	[System.NonSerialized]
	public static string servername = "http://game.example/RacingRoom/";
	/// <summary>
	/// Three-character prefix of every invitation message; Beam compares it with the first three
	/// characters of an incoming message to spot builds that don't match.
	/// </summary>
	[System.NonSerialized]
	public static string protocol = "004";

	/// <summary>
	/// Sender of a pending invitation to this player; invited below is the player this one asked.
	/// OnGUI shows the player list only while both are empty.
	/// </summary>
	[System.NonSerialized]
	public static string invitedby = string.Empty;
	[System.NonSerialized]
	public static string invited = string.Empty;
	/// <summary>
	/// Prefix such as "available#" or "playing#" glued onto the username in every room request;
	/// Beam splits list entries at '#' back into status and name.
	/// </summary>
	[System.NonSerialized]
	public static string status = string.Empty;
	[System.NonSerialized]
	public static string opponent = string.Empty;


	[System.NonSerialized]
	public static string gameID = string.Empty;
	/// <summary>
	/// True while this instance is the host of a match, false when it joined as a client.
	/// </summary>
	[System.NonSerialized]
	public static bool server = true;

	/// <summary>
	/// Player names and their statuses, rebuilt together by Beam so they always have the same
	/// length; selectfriend indexes both.
	/// </summary>
	public String[] friendslist;
	public String[] statuslist;
	public int selectfriend;
	public GUIStyle listStyle;
	public GUIStyle listStyleCopy;

	/// <summary>
	/// Game name and counter-course flag taken from a received invitation, applied only when the
	/// player presses Yes.
	/// </summary>
	string tempgame = string.Empty, tempcountcourse = string.Empty;

	/// <summary>
	/// Used inside Login: stays true while the randomly generated name is already in the room's
	/// user list, which forces another attempt.
	/// </summary>
	bool connected = false;

	/// <summary>
	/// Real time of the last mouse release; two releases within 0.4 seconds count as a double click
	/// in Update.
	/// </summary>
	public float leaveTime = 0;
	/// <summary>
	/// Consecutive polls in which the invited player was missing from the list.
	/// </summary>
	int disconncounter;
	/// <summary>
	/// selectionMode as it was on the previous frame, so Update can act only on the frame it
	/// changes to 2.
	/// </summary>
	int prevmode;

	/// <summary>
	/// Host addresses and NAT flag read from an incoming invitation; Gotoplay(2) uses them to
	/// choose how to connect.
	/// </summary>
	string senderpubip = string.Empty, senderlocip = string.Empty;
	bool sendernat = false;

	/// <summary>
	/// Own public and local addresses, found in TestAndLogin and written into every invitation this
	/// player sends.
	/// </summary>
	string myPubIP, myLocIP;
	int serverPort = 25002;
	string connectionError = string.Empty;

	/// <summary>
	/// Set by MyNetworkTest or PublicIPTest when the test ends; TestAndLogin waits on it.
	/// </summary>
	[System.NonSerialized]
	public static bool doneTesting;
	bool allTests;

	[System.NonSerialized]
	public static bool hidesome = false;
	/// <summary>
	/// Set by Beam when the inviter's "Server ready" message arrives; the joining side of Gotoplay
	/// waits on it.
	/// </summary>
	bool serverready = false;
	[System.NonSerialized]
	public static bool connectedtoserver = false;
	/// <summary>
	/// Set by OnServerInitialized; the hosting side of Gotoplay waits on it.
	/// </summary>
	bool serverinitialized = false;
	public GUIStyle titleStyleRed;
	public GUIStyle titleStyleBlue;
	
	[System.NonSerialized]
	public static bool restartGame = false;

	public GUISkin quabetixSkin;
	public GUISkin skinrest;

	/// <summary>
	/// Connection mode chosen by the network test: useNAT asks for NAT punch-through, usePRX allows
	/// the relay proxy.
	/// </summary>
	bool useNAT = true, usePRX = false;
	/// <summary>
	/// First word of the host's "Server ready" message: either a network GUID or, behind the proxy,
	/// "ip:port".
	/// </summary>
	string serverGUID = string.Empty;
	/// <summary>
	/// "ip:port" under which the proxy exposes this host; sent in place of the GUID when the proxy
	/// is in use.
	/// </summary>
	string servermsg = string.Empty;

	public string usernameModel;

	/// <summary>
	/// Added to every vertical position in OnGUI to move the whole lobby layout down.
	/// </summary>
	int verticaloffset = 60;

	void Awake() {
		// Keeps this component alive across level loads, so login state and the LoadLevel RPC
		// survive the switch into the race.
		DontDestroyOnLoad(this);
	}

	void Start()
	{
		serverPort = 25002;

		useNAT = true;
		usePRX = false;

		// Runs asynchronously, so the networking endpoints keep Unity's defaults until the
		// download or its fallback finishes.
		StartCoroutine(UpdateServers());

		connectedtoserver = false;
		serverready = false;
		serverinitialized = false;

		GUISettingss.hideoptions = false;

		leaveTime = 0;

		if(!GUIAbout.unlocked) username = "Trial Account";

		// The device model with its spaces removed becomes the base of the name Login generates.
		usernameModel = SystemInfo.deviceModel.Replace(" ","");
		
		// On Android, a model containing Amazon or Kindle (either case of the first letter)
		// becomes "Kindle"; every other model becomes "Android".
		if(Application.platform == RuntimePlatform.Android) if(usernameModel.Contains("Amazon")||usernameModel.Contains("amazon")||usernameModel.Contains("Kindle")||usernameModel.Contains("kindle")) usernameModel = "Kindle"; else usernameModel = "Android";
		
		GUISettingss.disabled = false;
		
		restartGame = false;

		invited = string.Empty;
		invitedby = string.Empty;

		serverGUID = string.Empty;

	}

	/// <summary>
	/// Reads a newline-separated list of eight values: master server IP and port, then NAT
	/// facilitator, proxy and connection tester, each as IP then port. If the download fails, fixed
	/// endpoints are used instead.
	/// </summary>
	IEnumerator UpdateServers()
	{
		WWW getserver = new WWW("http://game.example/IslandRacer/servers.txt");

		yield return getserver;

		if (string.IsNullOrEmpty(getserver.error))
		{
			String[] lines = getserver.text.Split('\n');
			
			MasterServer.ipAddress = lines[0];
			MasterServer.port = int.Parse(lines[1]);
			Network.natFacilitatorIP = lines[2];
			Network.natFacilitatorPort = int.Parse(lines[3]);
			Network.proxyIP = lines[4];
			Network.proxyPort = int.Parse(lines[5]);
			Network.connectionTesterIP = lines[6];
			Network.connectionTesterPort = int.Parse(lines[7]);

		}else{

			MasterServer.ipAddress = "203.0.113.26";
			MasterServer.port = 7778;
			Network.natFacilitatorIP = "203.0.113.26";
			Network.natFacilitatorPort = 7779;
			Network.proxyIP = "203.0.113.26";
			Network.proxyPort = 7780;
			Network.connectionTesterIP = "203.0.113.26";
			Network.connectionTesterPort = 7781;

		}
		
	}

	void Update()
	{
		// While the game is quitting, this skips all input handling, login starts and restarts.
		if(!GUINavegation.quitting){
		
		// Starts the test and login only on the frame the mode becomes 2. The previous mode is
		// passed along so a failure can put it back.
		if(GUISettingss.selectionMode == 2 && !loggedin && prevmode != 2) StartCoroutine(TestAndLogin(prevmode));
	
		if(Input.GetMouseButtonUp(0)){

			float myTime = Time.realtimeSinceStartup;

			if(GUISettingss.selectionMode == 2 && loggedin){

				// A second release within 0.4 seconds over the centre rectangle counts as a double
				// click on a player and sends an invitation.
				if(myTime - leaveTime < 0.4f){

					Rect invitebutton = new Rect(Screen.width/2-75, Screen.height/2-44, 130, 125);

					if(invitebutton.Contains(new Vector2( Input.mousePosition.x, Input.mousePosition.y ))) Invite();

				}

			}

			// Updated on every release, whatever the mode, so the next click is timed from this
			// one.
			leaveTime = myTime;

		}

		prevmode = GUISettingss.selectionMode;

		// Set from outside this class; it is cleared before the RPC so the level loads once.
		// Buffered so peers that join later also run it.
		if(restartGame){

			restartGame = false;
			networkView.RPC("LoadLevel", RPCMode.AllBuffered, GUISettingss.Game[GUISettingss.selectionGame], 1);

		}

		}

	}

	/// <summary>
	/// Error messages stay visible for three seconds, then the previous mode is restored, which
	/// leaves the lobby.
	/// </summary>
	public IEnumerator TestAndLogin(int pmode){

		errorstring = "Checking network. Please wait...";
		doneTesting = false;
		allTests = false;
		
		WWW myPubIPWWW = new WWW("http://game.example/RacingRoom/MyIP.php");
		yield return myPubIPWWW;

		if (!string.IsNullOrEmpty(myPubIPWWW.error)) {

			doneTesting = false;

			string strWWWError = myPubIPWWW.error;

			// Turns the low-level unreachable-network error into a readable message.
			if(strWWWError.Contains("ENETUNREACH")) strWWWError = "The Internet connection appears to be offline.";
			
			errorstring = "Error: "+strWWWError+ " Please check your network and try again.";
			yield return new WaitForSeconds(3);
			errorstring = string.Empty;
			GUISettingss.selectionMode = pmode;

			yield break;

		}

		myPubIP = myPubIPWWW.text;
		// Spaces are removed so the value can be compared exactly with a host's address in
		// Gotoplay.
		myPubIP = myPubIP.Replace(" ", string.Empty);
		myLocIP = Network.player.ipAddress;
		
		connectionError = string.Empty;
		// The test signals completion only through doneTesting, so this loop polls it once per
		// frame.
		StartCoroutine(MyNetworkTest());
		while(!doneTesting) yield return null;
		
			// Only connectionError is fatal here; proxy advice the test wrote into errorstring
			// does not stop the login.
			if(connectionError != string.Empty){ 
				
				doneTesting = false;
				
				errorstring = "Error: " + connectionError;
				yield return new WaitForSeconds(3);
				errorstring = string.Empty;
				GUISettingss.selectionMode = pmode;

			}else{

				// Login replaces errorstring straight away, so any proxy advice from the test
				// stays on screen for about this one second.
				yield return new WaitForSeconds(1);
				StartCoroutine(Login());
					
			}
		
	}


	void OnGUI()
	{
		
		// Scales the GUI to a virtual width of widthLimit and a height that keeps the aspect
		// ratio. For example, if widthLimit were 1000 and the screen 2000×1500, the scale would be
		// 2 and the virtual height 750.
		GUI.matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(1.0f * Screen.width / GUISettingss.widthLimit,1.0f * Screen.width / GUISettingss.widthLimit,1));
		
		int newscreenWidth = GUISettingss.widthLimit;
		int newscreenHeight = GUISettingss.widthLimit * Screen.height / Screen.width;

		if(GUINavegation.quitting) GUI.enabled = false;
		
		GUI.skin = quabetixSkin;

		// Draws only on the Settings level while no load is running, and only in mode 2. It shows
		// the status text before login, the player list when no invitation is open, and otherwise
		// the invitation dialog.
		if(Application.loadedLevelName == "Settings" && !GUINavegation.loading){


			if(GUISettingss.selectionMode == 2 ){
	
				if(!loggedin){

					GUI.Label(new Rect(newscreenWidth/2-300, 		newscreenHeight/2+120+verticaloffset, 	600, 300), errorstring);

				}else if(invitedby == string.Empty && invited == string.Empty){

					GUI.enabled = false;
					
					GUI.Box(new Rect(newscreenWidth/2-160, 		newscreenHeight/2-270+verticaloffset, 	320, 264),string.Empty);
					GUI.Box(new Rect(newscreenWidth/2-160, 		newscreenHeight/2-270+verticaloffset, 	320, 264),string.Empty);
					GUI.Box(new Rect(newscreenWidth/2-160, 		newscreenHeight/2-270+verticaloffset, 	320, 264),string.Empty);
					GUI.Box(new Rect(newscreenWidth/2-160, 		newscreenHeight/2-270+verticaloffset, 	320, 264),string.Empty);
					
					GUI.enabled = true;
	                
					GUI.Label(new Rect(newscreenWidth/2-150, 		newscreenHeight/2-310+verticaloffset, 	200, 40), "Online Players", titleStyleRed);
					
					// Each row is 40 units tall. The arrays keep their last contents when a poll
					// returns no players.
					scrollViewVector = GUI.BeginScrollView(new Rect(newscreenWidth/2-150, 		newscreenHeight/2-260+verticaloffset, 	300, 250), scrollViewVector, new Rect(0, 0, 260, friendslist.Length * 40));
					
		            selectfriend = GUI.SelectionGrid(new Rect(0, 0, 				260, friendslist.Length * 40), selectfriend, friendslist, 1, listStyle);
					
					// Statuses are drawn with the same selected index over the right part of each
					// row; only the name grid's result changes the selection.
					GUI.SelectionGrid(new Rect(160, 0, 				100, friendslist.Length * 40), selectfriend, statuslist, 1, listStyleCopy);
		            
					GUI.EndScrollView();
					
					// Buttons use the second skin, and the main skin is put back afterwards for
					// the labels.
					GUI.skin = skinrest;
		            
					 if(GUI.Button(new Rect(newscreenWidth/2-160, 		newscreenHeight/2+20+verticaloffset, 	156, 60), "Invite"))	Invite();
					if(GUI.Button(new Rect(newscreenWidth/2+4, 		newscreenHeight/2+20+verticaloffset, 	156, 60), "Logout"))	StartCoroutine(Logout());
					
					GUI.skin = quabetixSkin;
					
		            GUI.Label(new Rect(newscreenWidth/2-300, 		newscreenHeight/2+120+verticaloffset, 	600, 300), errorstring);

				}else{

					GUI.enabled = false;
					
					GUI.Box(new Rect(newscreenWidth/2-200, 		newscreenHeight/2-260+verticaloffset, 	400, 240),string.Empty);
					GUI.Box(new Rect(newscreenWidth/2-200, 		newscreenHeight/2-260+verticaloffset, 	400, 240),string.Empty);
					GUI.Box(new Rect(newscreenWidth/2-200, 		newscreenHeight/2-260+verticaloffset, 	400, 240),string.Empty);
					GUI.Box(new Rect(newscreenWidth/2-200, 		newscreenHeight/2-260+verticaloffset, 	400, 240),string.Empty);
					
					GUI.enabled = true;
					
					GUI.Label(new Rect(newscreenWidth/2-180, 		newscreenHeight/2-220+verticaloffset, 	360, 400), msgstring);
					
					GUI.skin = skinrest;
		            
					// With an invitation received, Yes and No are shown; as the inviter, only
					// Cancel is shown. hidesome hides all of them once a connection is under way.
					if(invited == string.Empty && !hidesome){
	                

						if(GUI.Button(new Rect(newscreenWidth/2-160, 	    newscreenHeight/2+20+verticaloffset, 	156, 60), "Yes")){
							StartCoroutine(SendMsg(protocol + " Invitation accepted from " + username + " to " + invitedby));
							// Finds the index of the invited game; the island is i/2 and the track
							// is (i%2)*2 plus the counter-course flag. For example, game 5
							// counter-course gives island 2 and track 3.
							for (int i=0; i<GUISettingss.Game.Length; i++){ if(tempgame == GUISettingss.Game[i]){ 
				                    GUISettingss.selectionGame = i; 
				                    GUISettingss.selectIsland = Mathf.RoundToInt(i/2); 
				                    int icount = 0;
				                    if(tempcountcourse == "true" || tempcountcourse == "True"){
				                       GUISettingss.countercourse = true;icount = 1;
				                    }else{ 
				                       GUISettingss.countercourse = false;icount = 0; 
				                    }
				                    GUISettingss.selectTrack = i%2 * 2 + icount; 
				                } }
		            
							opponent = invitedby;
							msgstring = "Connecting. Please wait...";
							// Makes invited non-empty, so OnGUI keeps the dialog and Beam's
							// "invitation to" handlers no longer treat this player as free.
							invited = username;
							hidesome = true;
							
							// Turn 2 means joining the inviter's server as a client.
							StartCoroutine(Gotoplay(2));
						}
						if(GUI.Button(new Rect(newscreenWidth/2+2, 	    newscreenHeight/2+20+verticaloffset, 	156, 60), "No")){
							StartCoroutine(SendMsg(protocol + " Invitation denied from " + username + " to " + invitedby));
							msgstring = string.Empty;
							invitedby = string.Empty;
							GUISettingss.hideoptions = false;
						}
			            
					}else if(!hidesome && GUI.Button(new Rect(newscreenWidth/2-80, 	    newscreenHeight/2+20+verticaloffset, 	160, 60), "Cancel")){
						StartCoroutine(SendMsg(protocol + " Invitation cancelled from " + username + " to " + invited));
						msgstring = string.Empty;
						invited = string.Empty;
						invitedby = string.Empty;
					}

				}

			}

		}
		
	}	

	/// <summary>
	/// Shared timeout path of Gotoplay: it marks the player available again, clears every
	/// invitation field and shows a timeout message for three seconds.
	/// </summary>
	public IEnumerator BackToList(){

		GUISettingss.onlinemode = false;

		connectedtoserver = false;
		serverready = false;

		status = "available#";

		opponent = string.Empty;
		msgstring = string.Empty;
		
		hidesome = false;

		GUISettingss.hideoptions = false;
		invited = string.Empty;
		invitedby = string.Empty;
		
		errorstring = "Connection timed out. Please try again.";
		
		yield return new WaitForSeconds(3);
		 
		errorstring = string.Empty;

	}

	/// <summary>
	/// Raised on the host when the opponent joins.
	/// </summary>
	void OnPlayerConnected(NetworkPlayer player) {
		connectedtoserver = true;
	}

	/// <summary>
	/// Raised on the client once it has joined.
	/// </summary>
	void OnConnectedToServer() {
		connectedtoserver = true;
	}

	/// <summary>
	/// Waits one frame after starting the load so objects of the new level exist, then tells every
	/// GameObject that the network level has loaded.
	/// </summary>
	[RPC]
	IEnumerator LoadLevel(string level, int prefix) {
		Application.LoadLevel(level);
		yield return null;
		foreach (GameObject go in FindObjectsOfType(typeof(GameObject))) go.SendMessage("OnNetworkLoadedLevel", SendMessageOptions.DontRequireReceiver);
	}

	void OnServerInitialized(NetworkPlayer player) {

		serverinitialized = true;
			
		// Behind the proxy, the address the proxy assigned is what the opponent must use, so it is
		// kept for the "Server ready" message.
		if(Network.useProxy) servermsg = player.ipAddress + ":" + player.port;

	}


	/// <summary>
	/// Turn 1 hosts and turn 2 joins. Each wait step gives up after 20 seconds of Time.time and
	/// falls back to BackToList.
	/// </summary>
	public IEnumerator Gotoplay(int turn){
		
		float initTime = Time.time;

		GUINavegation.gamestate = "RESTARTONLINE";
		
		GUISettingss.onlinemode = true;

		status = "playing#";

		if(turn == 1){
			
			server = true;

			GUISettingss.player1 = username;
			GUISettingss.player2 = opponent;
			
			// The proxy is used only when the network test allowed it and the player turned it on.
			Network.useProxy = usePRX && GUISettingss.proxyUse;
			if(Network.useProxy) Network.InitializeServer(4, serverPort, false);
			else Network.InitializeServer(4, serverPort, useNAT);
			
			while(!serverinitialized){ 
				yield return null;
				if(Time.time - initTime > 20){
					StartCoroutine(BackToList());
					yield break;
				}
			}

			// Beam on the other side reads the first word of this message into serverGUID.
			if(Network.useProxy) StartCoroutine(SendMsg(servermsg + " Server ready from " + username + " to " + invited));
			else StartCoroutine(SendMsg(Network.player.guid + " Server ready from " + username + " to " + invited));

			// The timer restarts, so waiting for the opponent gets its own 20 seconds.
			initTime = Time.time;

			while(!connectedtoserver){ 
				yield return null;
				if(Time.time - initTime > 20){
					StartCoroutine(BackToList());
					yield break;
				}
			}
			
		}else{
			
			server = false;

			GUISettingss.player2 = username;
			GUISettingss.player1 = opponent;
			
			
			while(!serverready){ 
				yield return null;
				if(Time.time - initTime > 20){
					StartCoroutine(BackToList());
					yield break;
				}
			}
			
			string[] hostip1 = null;
			
			// The same public address means both players share a network, so the host's local
			// address is tried first, then its public one, without punch-through.
			if(senderpubip == myPubIP){

			
				useNAT = false;
				hostip1 = new string[] {senderlocip, senderpubip};

				Network.Connect(hostip1, serverPort);

			}else if(sendernat){

				// An "ip:port" value means a proxy host and is dialled directly; anything else is
				// treated as a GUID and connected through NAT punch-through.
				if(serverGUID.IndexOf(":") > 0){

					String[] lines = serverGUID.Split(':');
		
					String ipadd = lines[0];
					int ipport = int.Parse(lines[1]);

					Network.Connect(ipadd,ipport);

				}else Network.Connect(serverGUID);
				
			}else{
				
				// The host has a reachable public address, so it is dialled directly on the game
				// port.
				hostip1 = new string[] { senderpubip };

				Network.Connect(hostip1, serverPort);

			}

			initTime = Time.time;

			while(!connectedtoserver){ 
				yield return null;
				if(Time.time - initTime > 20){
					StartCoroutine(BackToList());
					yield break;
				}
			}

			
			// The joining side starts the race for all peers once connected; the RPC is buffered.
			networkView.RPC("LoadLevel", RPCMode.AllBuffered, GUISettingss.Game[GUISettingss.selectionGame], 1);
			
		}
		
	}
	
	
	
	/// <summary>
	/// Picks a random name made of the device model, "Lite" when locked, and 100–999. It repeats
	/// while the room already lists that name, then registers it and starts polling. Every failure
	/// clears loggedin and re-enables the settings.
	/// </summary>
	public IEnumerator Login(){
		
		
		servermsg = string.Empty;
		
		serverGUID = string.Empty;
		
		connectedtoserver = false;
		serverready = false;
		serverinitialized = false;

		if(Application.internetReachability == NetworkReachability.NotReachable){ 

			errorstring = "There is no Internet connectivity.\n\nPlease check and try again.";

			GUISettingss.disabled = false;
			loggedin = false;
			
            StartCoroutine(FadeMessage());

		}else{

			errorstring = "Connecting. Please wait...";
				
			status = "available#";
			GUISettingss.disabled = true;

			connected = true;

			while(connected){

				if(GUIAbout.unlocked) username = usernameModel + UnityEngine.Random.Range(100, 1000);
				else username = usernameModel + "Lite" + UnityEngine.Random.Range(100, 1000);

				WWWForm form1 = new WWWForm();
				form1.AddField("ajx_user", 1);
				form1.AddField("ajx_name", "checking#quabeTix");
				form1.AddField("ajx_last", 0);
				form1.AddField("ajx_zone", 0);	
				form1.AddField("rnd", 36843315);

				WWW hs1 = new WWW(servername+"aroom.php", form1);
				yield return hs1;
				
				// Cleared before the reply is checked, so a request error or a free name ends the
				// loop.
				connected = false;

				if (!string.IsNullOrEmpty(hs1.error)) {
				    errorstring = "Error: "+hs1.error;
					GUISettingss.disabled = false;
					loggedin = false;
				    StartCoroutine(FadeMessage());
					yield break;
				}
	
				string info1 = hs1.text;
				
				// The reply has the form last^messages^users; the first two fields are dropped. A
				// '|' is added so the last entry ends like the others.
				info1 = info1.Substring(info1.IndexOf("^")+1); info1 = info1.Substring(info1.IndexOf("^")+1)+"|";
				
				List<string> users1 = new List<string>();
				
				// Keeps each entry up to its '*'. For example, "available#Android123*x|" yields
				// "available#Android123", which contains the name Android123 and so counts as
				// taken.
				while(info1.Length > 1){ users1.Add(info1.Substring(0,info1.IndexOf("*"))); info1 = info1.Substring(info1.IndexOf("|")+1);} 
				
				if(users1.Count > 0){
					for(int i=0; i<users1.Count; i++) if(users1[i].IndexOf(username) > -1) connected = true;
				}

				WWW hs_out = new WWW(servername+"logout.php?name=00001");
        		yield return hs_out;

			}

			if(!connected){

				// Registers status plus name. The user id is read from the eighth line of the
				// reply, which has the form ajx_user=parseInt('...'); with the wrapper removed.
				WWW hs_in1 = new WWW(servername+"blab.php?blab_name="+status+username);
		        yield return hs_in1;
				
		        if (!string.IsNullOrEmpty(hs_in1.error)) {
		            errorstring = "Error: "+hs_in1.error;
					GUISettingss.disabled = false;
					loggedin = false;
		            StartCoroutine(FadeMessage());
		        }else{

					String[] splitwww = (hs_in1.text).Split('\n');
					// A reply of eight or fewer lines is treated as the name already being in use.
					if(splitwww.Length > 8){
						userid = splitwww[7]; userid = userid.Replace("ajx_user=parseInt('",string.Empty); userid = userid.Replace("');",string.Empty);
				    	loggedin = true;
						
						errorstring = string.Empty;

						StartCoroutine(Beacon());
					}else{

						errorstring = "User already connected. Please wait and try again.";
						if(Application.platform == RuntimePlatform.OSXDashboardPlayer) errorstring = "Please download the stand alone version to play online.";

						GUISettingss.disabled = false;
						loggedin = false;
						
						StartCoroutine(FadeMessage());
					}
		        }

				allTests = true;

			}else{
				errorstring = "User already connected. Please wait and try again.";
				if(Application.platform == RuntimePlatform.OSXDashboardPlayer) errorstring = "Please download the stand alone version to play online.";
				GUISettingss.disabled = false;
				loggedin = false;
				
				StartCoroutine(FadeMessage());
			}

		}

	}


	/// <summary>
	/// Starts a poll every two seconds without waiting for the previous one to finish, so slow
	/// replies can overlap. It stops when logged out or when the Settings level is left.
	/// </summary>
	public IEnumerator Beacon(){

		while(loggedin && Application.loadedLevelName == "Settings"){

			StartCoroutine(Beam());
			yield return new WaitForSeconds(2);

		}
		
	}
	
	/// <summary>
	/// Sends a poll with the same fields Login uses. It rebuilds the player list from the reply,
	/// then runs every new message through the invitation handlers below.
	/// </summary>
	public IEnumerator Beam(){
		
		WWWForm form = new WWWForm();
		
		form.AddField("ajx_user", userid);
		form.AddField("ajx_name", status+username);
		form.AddField("ajx_last", lastID);
		form.AddField("ajx_zone", 0);	
		form.AddField("rnd", 36843314);
		
		WWW hs_in = new WWW(servername+"aroom.php", form);
		yield return hs_in;
		
		if (!string.IsNullOrEmpty(hs_in.error)) {
			errorstring = "Error: "+hs_in.error;
			GUISettingss.disabled = false;
			loggedin = false;
			StartCoroutine(FadeMessage());
		}else{
		
			string info = hs_in.text;
			
			lastID = info.Substring(0,info.IndexOf("^"));
			
			info = info.Substring(info.IndexOf("^")+1);
			
			String messages = info.Substring(0,info.IndexOf("^")) + "|";
			
			info = info.Substring(info.IndexOf("^")+1) + "|";
			
			List<string> users = new List<string>();

			// Entries whose name part contains "quabetix" in any letter case are left out of the
			// visible list.
			while(info.Length > 1){ if(info.Substring(0,info.IndexOf("*")).ToLower().IndexOf("quabetix") < 0) users.Add(info.Substring(0,info.IndexOf("*"))); info = info.Substring(info.IndexOf("|")+1);}  

			bool foundinvited = false;
			
			if(users.Count > 0){

				friendslist =  new String[users.Count];
				statuslist =  new String[users.Count];
				// Keeps the selection inside the new list when it has shrunk.
				if(selectfriend >= users.Count) selectfriend = users.Count - 1;

				for(int i=0; i<users.Count; i++){
			
					String userviewed = users[i];

					// Splits "status#name"; this player's own row shows "me", and Invite refuses
					// rows marked "playing".
					statuslist[i] = userviewed.Substring(0,userviewed.IndexOf("#"));
					
					friendslist[i] = userviewed.Substring(userviewed.IndexOf("#")+1);

					if(friendslist[i] == username) statuslist[i] = "me";

					if(invited != string.Empty && (invited) == friendslist[i]) foundinvited = true;

				}

			}

			

			// The invitation is dropped only when the invited player has been missing for more
			// than three polls in a row, about eight seconds at one poll every two seconds.
			if(invited != string.Empty && !foundinvited){

				disconncounter++;

				if(disconncounter > 3){
			
					errorstring = invited + " is not online.";
					invited = string.Empty;

					StartCoroutine(FadeMessage());

				}

			}else{

				disconncounter = 0;

			}
			
			// Each message has the form id*status#sender*text|. For example,
			// "17*available#Bob*hello|" gives id "17", sender "Bob" and text "hello".
			while(messages.Length > 1){
				
				string messageid = messages.Substring(0,messages.IndexOf("*"));
				messages = messages.Substring(messages.IndexOf("*")+1);
				
				string sender = messages.Substring(messages.IndexOf("#")+1,messages.IndexOf("*")-messages.IndexOf("#")-1);
				messages = messages.Substring(messages.IndexOf("*")+1);
				
				string message = messages.Substring(0,messages.IndexOf("|")); messages = messages.Substring(messages.IndexOf("|")+1);

				String[] messagewords = message.Split(' ');

				string msgprotocol = message.Length >= 3 ? message.Substring(0,3) : message;

				// Every handler checks that the sender is the relevant party, so matching text
				// from anyone else is ignored.
				if(invited == sender && message.IndexOf(protocol + " Invitation denied from " + invited + " to " + username) > -1){
					errorstring = invited + " did not accept your invitation.";
					invited = string.Empty;
					StartCoroutine(FadeMessage());
					GUISettingss.hideoptions = false;
				}


				if(invitedby == sender && message.IndexOf(protocol + " Invitation cancelled from " + invitedby + " to " + username) > -1){
					errorstring = "Invitation cancelled from " + invitedby;
					invitedby = string.Empty;
					StartCoroutine(FadeMessage());
					GUISettingss.hideoptions = false;
				}

				if(invited == sender && message.IndexOf(protocol + " Invitation accepted from " + invited + " to " + username) > -1){
					opponent = invited;
					msgstring = "Connecting. Please wait...";
					hidesome = true;
					StartCoroutine(Gotoplay(1));
				}

				// Sender and this player invited each other to the same game; the received
				// invitation is dropped and a message tells the player to retry.
				if(invited == sender && msgprotocol == protocol && messagewords.Length > 1 && messagewords[1] == GUISettingss.selectionGame.ToString() && (message.IndexOf("invitation to " + username) > -1)){
					errorstring = "Simultaneous invitations. Please try again.";
					invitedby = string.Empty;
					StartCoroutine(FadeMessage());
					GUISettingss.hideoptions = false;
				}
				
				// Parses the format Invite builds: "<protocol> <game> <counter> invitation to
				// <name> withpublicip <pub> andlocalip <loc> natstatus <N|D>". " withpublicip " is
				// 14 characters, and " andlocalip " and the tail " natstatus X" are 12 each. A
				// missing marker makes index 13 and fails the check.
				if(invited == string.Empty && invitedby == string.Empty && msgprotocol == protocol && (message.IndexOf("invitation to " + username) > -1)){

					int index = message.IndexOf(" withpublicip ",8) + 14;
					int index2 = message.IndexOf(" andlocalip ",8);
					int index3 = message.Length-12;
					int gameindex;

					if(messagewords.Length > 2 && int.TryParse(messagewords[1], out gameindex) && gameindex >= 0 && gameindex < GUISettingss.Game.Length
					   && index > 13 && index2 >= index && index3 >= index2+12){

						invitedby = sender;

						senderpubip = message.Substring(index, index2-index);
						senderlocip = message.Substring(index2+12, index3-(index2+12));

						String natstring = message.Substring(message.Length-1,1);

						// N means the host asked for punch-through, so the joining side connects
						// by GUID.
						if(natstring == "N") sendernat = true; else sendernat = false;

						tempgame = GUISettingss.Game[gameindex];
						tempcountcourse = messagewords[2];


						msgstring = "You have been invited to race " + tempgame + " by " + sender + ".\n\nDo you want to accept this invitation?";

						GUISettingss.hideoptions = true;

					}

				}
				
				// Sender invited this player to another game while this player was waiting on the
				// sender, so the sender's invitation is refused.
				if(invited == sender && msgprotocol == protocol && messagewords.Length > 1 && messagewords[1] != GUISettingss.selectionGame.ToString() && (message.IndexOf("invitation to " + username) > -1)){ 

					errorstring = invited +" sent you an invitation to play a different game. Please try again." ;

					StartCoroutine(SendMsg(protocol + " Invitation denied from " + username + " to " + sender));

					invited = string.Empty;

					StartCoroutine(FadeMessage());
					GUISettingss.hideoptions = false;

				}
				
				// && binds tighter than ||: while an exchange with another player is open, any
				// invitation from a third player is refused automatically.
				if(invited != sender && invited != string.Empty || invitedby != sender && invitedby != string.Empty)
				if(msgprotocol == protocol && (message.IndexOf("invitation to " + username) > -1))
				 StartCoroutine(SendMsg(protocol + " Invitation denied from " + username + " to " + sender));
				
				// The reply starts with the sender's own prefix; the sender's check below looks
				// only for the "Different protocols from" text.
				if(msgprotocol != protocol && (message.IndexOf("invitation to " + username) > -1)){ 
					StartCoroutine(SendMsg(msgprotocol +" Different protocols from " + username + " to " + sender));
					if(invited == string.Empty && invitedby == string.Empty){
						errorstring = sender + " sent you an invitation from a different game version. Please make sure you have the latest version installed."; 
						StartCoroutine(FadeMessage());
						GUISettingss.hideoptions = false;
					}
				}
				
				if(invited == sender && (message.IndexOf("Different protocols from " + invited + " to " + username) > -1)){
					errorstring = "Game versions are incompatible. Please make sure you have the latest game version installed.";
					invited = string.Empty;
					StartCoroutine(FadeMessage());
					GUISettingss.hideoptions = false;
				}

				// A logout order from the controller sender ends the session.
				if(sender == "quabeTix controller" &&(message.IndexOf("Unallowed game version " + username) > -1)){ 
					
					errorstring = "You are now disconnected from the game server - Error 401";
					invited = string.Empty;
					invitedby = string.Empty;
					
					StartCoroutine(FadeMessage());
					GUISettingss.hideoptions = false;
					
					StartCoroutine(Logout());
					
				}
				
				// Its first word is the host's GUID or proxy address, which Gotoplay(2) dials once
				// serverready is set.
				if(invitedby == sender && message.IndexOf("Server ready from " + invitedby + " to " + username) > -1){ 
					serverGUID = messagewords[0];
					serverready = true;
				}
				
				
			}
		}
	}
	
	
	
	
	/// <summary>
	/// Expects a non-empty player list with selectfriend inside it. The invitation carries the
	/// game, the counter-course flag, both addresses and the NAT flag, and OnGUI then shows a
	/// waiting dialog.
	/// </summary>
	public void Invite() {

		errorstring = string.Empty;
	
		if(friendslist[selectfriend] == username || statuslist[selectfriend] == "playing"){

			if(friendslist[selectfriend] == username) errorstring = "Please invite another player";
			if(statuslist[selectfriend] == "playing") errorstring = "Please invite another player";

			StartCoroutine(FadeMessage());
		
		}else{
			
			string natstring = "D";
			if(useNAT) natstring = "N";

			StartCoroutine(SendMsg(protocol + " " + GUISettingss.selectionGame + " " + GUISettingss.countercourse + " invitation to " + friendslist[selectfriend] + " withpublicip " + myPubIP + " andlocalip " + myLocIP + " natstatus " + natstring));
			invited = friendslist[selectfriend];
			
			msgstring = "Waiting for a response from " + invited + ".";
			
			GUISettingss.hideoptions = true;
		}
	}
	

	/// <summary>
	/// Posts a chat line with the same identity fields as a poll. Replies from others arrive only
	/// through later Beam polls, and a failure only shows an error without logging out.
	/// </summary>
	public IEnumerator SendMsg(string msg){
		
		WWWForm form = new WWWForm();
        
		form.AddField("ajx_user", userid);
		form.AddField("ajx_name", status+username);
		form.AddField("ajx_last", lastID);
		form.AddField("ajx_zone", 0);	
		form.AddField("rnd", 36843314); 
		form.AddField("ajx_line", msg);
		form.AddField("ajx_lbiu", "000");
		form.AddField("ajx_lclr", 0);
		
		WWW hs_send = new WWW(servername+"aroom.php", form);
        yield return hs_send;
		
        if (!string.IsNullOrEmpty(hs_send.error)) {
            errorstring = "Error: "+hs_send.error;
            StartCoroutine(FadeMessage());
        }
	}
	
	
	
	/// <summary>
	/// Tells the server only when logged in. It always resets mode 0, closing the lobby, and
	/// clearing loggedin stops Beacon.
	/// </summary>
	public IEnumerator Logout() {
		
		if(loggedin){
			WWW hs_out = new WWW(servername+"logout.php?name="+userid);
	        yield return hs_out;
		}

		GUISettingss.disabled = false;
		loggedin = false;
		GUISettingss.hideoptions = false;
		GUISettingss.selectionMode = 0;
		
	}
	
	/// <summary>
	/// Clears whatever errorstring holds three seconds later, including a message set after this
	/// started.
	/// </summary>
	public IEnumerator FadeMessage(){
		yield return new WaitForSeconds(3);
		errorstring = string.Empty;
	}

	/// <summary>
	/// Starts with a guess from HavePublicAddress, then forces a fresh connection test and polls it
	/// once per frame until it is decided. A blocked public port hands over to PublicIPTest.
	/// </summary>
	IEnumerator MyNetworkTest() {

		usePRX = false;

		if (Network.HavePublicAddress()) useNAT = false; else useNAT = true;

		ConnectionTesterStatus natCapable = Network.TestConnection(true);

		while(natCapable == ConnectionTesterStatus.Undetermined){ 
			natCapable = Network.TestConnection();
			yield return null;
		}
		
		bool hastoreturn = false;
		
		switch (natCapable) {
		case ConnectionTesterStatus.Error:
			connectionError = "Problem determining NAT capabilities. Please try again.";
			break;
		case ConnectionTesterStatus.LimitedNATPunchthroughPortRestricted:
			errorstring = "If your invitations are timed out, please activate the Proxy option. \nIf you experience difficulties when playing, please enable port forwarding (port "+serverPort+") to your computer.";
			usePRX = true;
			GUISettingss.activateProxyUse = true;
			useNAT = true;
			break;
		case ConnectionTesterStatus.LimitedNATPunchthroughSymmetric:
			errorstring = "If your invitations are timed out, please activate the Proxy option. \nIf you experience difficulties when playing, please enable port forwarding (port "+serverPort+") to your computer.";
			usePRX = true;
			GUISettingss.activateProxyUse = true;
			useNAT = true;
			break;
		case ConnectionTesterStatus.NATpunchthroughFullCone:
			useNAT = true;
			break;
		case ConnectionTesterStatus.NATpunchthroughAddressRestrictedCone:
			useNAT = true;
			break;
		case ConnectionTesterStatus.PublicIPIsConnectable:
			useNAT = false;
			break;
		case ConnectionTesterStatus.PublicIPPortBlocked:
			useNAT = false;
			StartCoroutine(PublicIPTest());
			hastoreturn = true;
			break;
		case ConnectionTesterStatus.PublicIPNoServerStarted:
			connectionError = "Local server not initialized. Servers may be down, please try again later.";
			useNAT = false;
			break;
		}
		
		// PublicIPTest sets doneTesting itself, so this returns before setting it.
		if(hastoreturn) yield break;

		doneTesting = true;

	}

	/// <summary>
	/// Second pass after a blocked public port, testing NAT. A blocked port found here is fatal,
	/// unlike in the first pass.
	/// </summary>
	IEnumerator PublicIPTest() {

		ConnectionTesterStatus natCapableB = Network.TestConnectionNAT();

		while(natCapableB == ConnectionTesterStatus.Undetermined){ 
			natCapableB = Network.TestConnection();
			yield return null;
		}
		
		switch (natCapableB)
		{
		case ConnectionTesterStatus.Error:
			connectionError = "Problem determining NAT capabilities. Please try again.";
			break;
		case ConnectionTesterStatus.LimitedNATPunchthroughPortRestricted:
			errorstring = "If your invitations are timed out, please activate the Proxy option. \nIf you experience difficulties when playing, please enable port forwarding (port "+serverPort+") to your computer.";
			useNAT = true;
			usePRX = true;
			GUISettingss.activateProxyUse = true;
			break;
		case ConnectionTesterStatus.LimitedNATPunchthroughSymmetric:
			errorstring = "If your invitations are timed out, please activate the Proxy option. \nIf you experience difficulties when playing, please enable port forwarding (port "+serverPort+") to your computer.";
			useNAT = true;
			usePRX = true;
			GUISettingss.activateProxyUse = true;
			break;
		case ConnectionTesterStatus.NATpunchthroughFullCone:
			useNAT = true;
			break;
		case ConnectionTesterStatus.NATpunchthroughAddressRestrictedCone:
			useNAT = true;
			break;
		case ConnectionTesterStatus.PublicIPIsConnectable:
			useNAT = false;
			break;
		case ConnectionTesterStatus.PublicIPPortBlocked:
			connectionError = "Non-connectable public IP address. Please unblock port "+serverPort+" on your router/firewall.";
			useNAT = false;
			break;
		case ConnectionTesterStatus.PublicIPNoServerStarted:
			connectionError = "Local server not initialized. Servers may be down, please try again later.";
			useNAT = false;
			break;
		}

		doneTesting = true;

	}

	/// <summary>
	/// Failures are only logged; the 20-second waits in Gotoplay handle recovery.
	/// </summary>
	void OnFailedToConnectToMasterServer(NetworkConnectionError info) {
		print(info);
	}
	
	void OnFailedToConnect(NetworkConnectionError info) {
		print(info);
	}

}
