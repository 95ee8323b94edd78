using UnityEngine;

[System.Serializable]
/// <summary>
/// Terrain point class is a helper class in order to build the road along the terrain.
/// </summary>
public class tPoint {
    /// <summary>
    /// Integer grid coordinates on the terrain in x and z.
    /// </summary>
    public int x;
    public int z;
    public bool done;
    public float dist;
}
