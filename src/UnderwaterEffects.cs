using UnityEngine;

/// <summary>
/// On the water object. It gives the water level (its own height); other scripts raise passing
/// (the player took first place) and carflying (no wheel on the ground).
/// </summary>
[System.Serializable]
public class UnderwaterEffects : MonoBehaviour {
	public static float waterLevel;
	public static bool passing;
	public static bool carflying;

	public virtual void Start() {
		waterLevel = transform.position.y;
	}
}
