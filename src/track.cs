using UnityEngine;

/// <summary>
/// The road tool's track: the road texture, road object and road opacity shared by the road tools,
/// and this track's render camera, road materials and splat maps.
/// </summary>
[System.Serializable]
public class track : MonoBehaviour {
	public static Texture2D myTexture;
	public static GameObject road;
	public static float opacityLevel = 1;
	public Camera renderCam;
	public Material roadMaterial;
	public Material roadMaterialOrth;
	public Texture2D splatmap;
	public Texture2D splatText;
}
