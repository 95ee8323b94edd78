using UnityEngine;

[System.Serializable]
/// <summary>
/// Point defines the properties of nodes (points) in the editor mode.
/// </summary>
public class Point{
    /// <summary>
    /// Creation time of the node in the editor.
    /// </summary>
    public float timeCreated;
    public Vector3 position;
	public bool lineBreak;
	public int curveFlag;
	public float Time;
}
