using UnityEngine;

/// <summary>
/// The licence state of the About screen. Nothing sets unlocked, so the trial limits stay in force.
/// </summary>
[System.Serializable]
public class GUIAbout : MonoBehaviour {
	public static bool unlocked;
}
