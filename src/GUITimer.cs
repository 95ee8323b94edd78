/*
 * Follows race progress through the checkpoint counters in CheckPointsControl, shows a lap timer
 * in selectionMode 0, and sets the finish text and play-again message. Start resets the counters
 * and reads the last checkpoint number from the finish checkpoint's name. Update holds the clock
 * at the start until the counter leaves 0 and writes the result once the counter passes lastCP. In
 * selectionMode 2 it also records when the first racer finishes, and ten seconds later it sets
 * GUINavegation.finished.
 */
using System;
using UnityEngine;
using UnityScript.Lang;

[Serializable]
public class GUITimer : MonoBehaviour
{
	public GameObject startCheckPoint;

	public GameObject finishCheckPoint;

	private float startTime;

	private float raceTime;

	[NonSerialized]
	public static int lastCP;

	public GUIText finishtext;

	public float uppertime;

	public float lowertime;

	private bool pppcheck;

	private bool showresult;

	private float finishTime;

	private bool onefinished;

	public int waypoints;

	private bool showTime;

	private string theTime;

	[NonSerialized]
	public static string playAgainMessage = string.Empty;

	public GUIStyle CustomText;

	public GUITimer()
	{
		this.showresult = true;
		this.theTime = string.Empty;
	}

	public virtual void Start()
	{
		this.onefinished = false;
		this.finishTime = 0f;
		this.showresult = true;
		CheckPointsControl.currentnumber = 0;
		CheckPointsControl.opponentnumber = 0;
		this.finishtext.text = string.Empty;
		if (this.finishCheckPoint)
		{
			// The number is parsed from the name after its first two characters, so a name such as
			// "CP12" gives lastCP 12.
			GUITimer.lastCP = UnityBuiltins.parseInt(this.finishCheckPoint.name.Substring(2, this.finishCheckPoint.name.Length - 2));
		}
		this.pppcheck = false;
		Car.waypoints = this.waypoints;
		if (GUISettingss.countercourse)
		{
			// On a reversed course the waypoint counter starts at the waypoint count instead of 0.
			Car.WPnumber = this.waypoints;
		}
		else
		{
			Car.WPnumber = 0;
		}
	}

	public virtual void Update()
	{
		if (GUISettingss.selectionGame < 2 && this.finishCheckPoint)
		{
			GUITimer.lastCP = UnityBuiltins.parseInt(this.finishCheckPoint.name.Substring(2, this.finishCheckPoint.name.Length - 2));
		}
		if (CheckPointsControl.currentnumber == 0)
		{
			// startTime follows the current time until the first checkpoint is passed, so timing
			// starts there.
			this.startTime = Time.time;
		}
		if (CheckPointsControl.currentnumber > GUITimer.lastCP)
		{
			// showresult lets this block run once, because it is cleared at the end of the block.
			if (this.showresult)
			{
				GUICounter.accelcontrol = 0;
				if (GUISettingss.selectionMode == 0)
				{
					// raceTime stops updating once the counter passes lastCP, so it holds the
					// finish time here. That time rates as Amateur at uppertime or more,
					// Intermediate from lowertime up to uppertime, and Professional below
					// lowertime.
					if (this.raceTime >= this.uppertime)
					{
						this.finishtext.text = "Amateur\nRacer";
					}
					if (this.raceTime >= this.lowertime && this.raceTime < this.uppertime)
					{
						this.finishtext.text = "Intermediate\nRacer";
					}
					if (this.raceTime < this.lowertime)
					{
						this.finishtext.text = "Professional\nRacer";
					}
				}
				if (GUISettingss.selectionMode == 1)
				{
					if (CheckPointsControl.myposition == "1St")
					{
						this.finishtext.text = "Congratulations\nYou won the race";
					}
					else
					{
						this.finishtext.text = "Sorry\nYou lost the race";
					}
				}
				else if (GUISettingss.selectionMode == 2)
				{
					if (CheckPointsControl.myposition == "1St")
					{
						this.finishtext.text = "Congratulations\nYou won the race";
						GUITimer.playAgainMessage = string.Empty;
					}
					else
					{
						this.finishtext.text = "Sorry\nYou lost the race";
						GUITimer.playAgainMessage = "Sorry, you lost the race.\n";
					}
					// When the opponent has not finished, the player finishes first and the
					// ten-second countdown starts now.
					if (CheckPointsControl.opponentnumber <= GUITimer.lastCP && !this.onefinished)
					{
						this.finishTime = Time.time;
						this.onefinished = true;
					}
				}
				this.showresult = false;
			}
		}
		else if (GUISettingss.selectionMode == 0)
		{
			this.showTime = true;
			this.raceTime = Time.time - this.startTime;
			int minutes = (int)(this.raceTime / 60f);
			int seconds = (int)(this.raceTime % 60f);
			// For example raceTime 75.37 gives 1 minute, 15 seconds and tenth 3, which displays as
			// 01:15:03.
			int tenths = (int)(this.raceTime * 10f % 10f);
			this.theTime = string.Format("{0:00}:{1:00}:{2:00}", minutes, seconds, tenths);
			this.theTime = "Lap Time\n" + this.theTime;
		}
		// The opponent has finished while the player is still racing, so the same countdown starts
		// from this frame.
		if (CheckPointsControl.opponentnumber > GUITimer.lastCP && GUISettingss.selectionMode == 2 && !this.onefinished && CheckPointsControl.currentnumber <= GUITimer.lastCP)
		{
			if (CheckPointsControl.myposition == "1St")
			{
				GUITimer.playAgainMessage = string.Empty;
			}
			else
			{
				GUITimer.playAgainMessage = "Sorry, you lost the race.\n";
			}
			this.finishTime = Time.time;
			this.onefinished = true;
		}
		// Unless GUIAbout.unlocked is set, FinishGame starts after 90 seconds or past checkpoint 4
		// when selectionGame is below 2, and after 120 seconds otherwise.
		if (((GUISettingss.selectionGame < 2 && (Time.timeSinceLevelLoad > 90f || (float)CheckPointsControl.currentnumber > 4f)) || (GUISettingss.selectionGame >= 2 && !(Time.timeSinceLevelLoad <= 120f))) && !GUIAbout.unlocked)
		{
			this.StartCoroutine_Auto(this.FinishGame());
		}
		if (this.onefinished && Time.time - this.finishTime > 10f)
		{
			GUINavegation.finished = true;
		}
	}

	public virtual System.Collections.IEnumerator FinishGame()
	{
		if (GUISettingss.selectionMode == 2)
		{
			GUINavegation.StopGame();
			yield return new WaitForSeconds(2f);
		}
		Application.LoadLevel("About");
	}

	public virtual void OnGUI()
	{
		// Scales the GUI on both axes by Screen.width / widthLimit, so the label keeps its place
		// relative to the screen width.
		GUI.matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(1f * Screen.width / GUISettingss.widthLimit, 1f * Screen.width / GUISettingss.widthLimit, 1f));
		if (this.showTime)
		{
			GUI.Label(new Rect(20f, 10f, 160f, 40f), this.theTime, this.CustomText);
		}
	}

	public virtual void Main()
	{
	}
}
