using UnityEngine;
using System.Collections;

/// <summary>
/// On the Randomized levels' terrain object, with track, roadMap and blur. It lays the road into the
/// track's splat map; the cars spawn once islandcreated is set.
/// </summary>
[System.Serializable]
public class ModifyTerrain : MonoBehaviour {
	public static bool islandcreated;
	public static bool splatready;
	public static Texture2D widesplatmap;
	public int expandWidth = 4;
	public int smoothingLevel = 4;

	public virtual IEnumerator Start() {
		islandcreated = false;
		splatready = false;
		roadMap roadmap = (roadMap)GetComponent("roadMap");
		StartCoroutine(roadmap.HandleSplatMap(expandWidth, smoothingLevel, true));
		while (!splatready) yield return null;
		roadmap.MergeSplatMaps();
		islandcreated = true;
	}
}
