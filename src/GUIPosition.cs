/*
 * Draws the race HUD in the top-right corner: only the checkpoint count in Practice mode, and the
 * place plus checkpoints in other modes, setting `UnderwaterEffects.passing` when the player moves
 * into first.
 */
using UnityEngine;

[System.Serializable]
public class GUIPosition : MonoBehaviour {

	internal string prevposition = "1St";
	public string textPlace = string.Empty;
	public string textCheckPoints = string.Empty;
	public GUIStyle CustomText;
	
	public void OnGUI() {
		int widthLimit = GUISettingss.widthLimit;
		int heightLimit = GUISettingss.widthLimit * Screen.height / Screen.width;
		GUI.matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(1f * Screen.width / widthLimit, 1f * Screen.width / widthLimit, 1));
		this.textPlace = CheckPointsControl.myposition + " Place";
		// The total shown is lastCP + 1, e.g. lastCP 9 displays "3 / 10".
		this.textCheckPoints = "Checkpoints\n" + CheckPointsControl.currentnumber + " / " + (GUITimer.lastCP+1);
		if (GUISettingss.selectionMode == 0) GUI.Label (new Rect (widthLimit-180, 10, 160, 40), this.textCheckPoints, this.CustomText);
		else {
			GUI.Label (new Rect (widthLimit-180, 10, 160, 40), this.textPlace, this.CustomText);
			GUI.Label (new Rect (widthLimit-180, 50, 160, 40), this.textCheckPoints, this.CustomText);
			// Fires only on a change into "1St" after at least one checkpoint; because
			// `prevposition` starts as "1St", the start of a race does not trigger it.
			if (CheckPointsControl.myposition != this.prevposition && CheckPointsControl.myposition == "1St" && CheckPointsControl.currentnumber > 0) UnderwaterEffects.passing = true;
			this.prevposition = CheckPointsControl.myposition;
		}
	}
}
