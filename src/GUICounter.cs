using UnityEngine;
using System.Collections;

/// <summary>
/// Race-start countdown. It holds the cars (accelcontrol 0) while it shows 3, 2 and 1 a second
/// apart, then lets them go (accelcontrol 1).
/// </summary>
[System.Serializable]
public class GUICounter : MonoBehaviour {
	public static float accelcontrol;
	public GUIStyle CustomText;
	private string count = string.Empty;

	public virtual IEnumerator Start() {
		accelcontrol = 0;
		for (int n = 3; n > 0; n--) {
			count = n.ToString();
			yield return new WaitForSeconds(1);
		}
		count = string.Empty;
		accelcontrol = 1;
	}

	public virtual void OnGUI() {
		// Same scaled GUI as GUITimer.
		GUI.matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(1f * Screen.width / GUISettingss.widthLimit, 1f * Screen.width / GUISettingss.widthLimit, 1));
		if (count != string.Empty) GUI.Label(new Rect(GUISettingss.widthLimit/2 - 40, 200, 80, 80), count, CustomText);
	}
}
