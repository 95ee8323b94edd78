/*
 * Serializable data record for one key node. It holds a position, per-side indent, tilting and
 * surrounding values, selection and soft-selection settings, and an optional transform.
 * UnityScript arrays hold per-side road, surface, surrounding, points and vertex-direction data,
 * and boolean flags mark parameter, render, terrain and height states. Its only behaviour is
 * ResetTiltingChange.
 */
using UnityEngine;

[System.Serializable]
public class KeyNode
{
	public int num;
	public bool selected;
	public string name;
	public Vector3 position;
	public float leftIndent;
	public float rightIndent;
	public float leftTilting;
	/// <summary>
	/// The change fields are overwritten with the current tilting values whenever
	/// ResetTiltingChange runs.
	/// </summary>
	public float leftTiltingChange;
	public float rightTilting;
	public float rightTiltingChange;
	public float leftSurrounding;
	public float defaultLeftSurrounding;
	public float rightSurrounding;
	public float defaultRightSurrounding;
	/// <summary>
	/// Defaults to "position" for each new node.
	/// </summary>
	public string selectionTarget = "position";
	public bool softSelection;
	public float softSelDistance;
	public float softSelectionPerc;
	/// <summary>
	/// UnityScript.Lang.Array holds untyped objects, so elements read from these arrays need
	/// casting to their actual type.
	/// </summary>
	public UnityScript.Lang.Array softArray = new UnityScript.Lang.Array();
	public Transform @object;
	public UnityScript.Lang.Array leftIntervalArray = new UnityScript.Lang.Array();
	public UnityScript.Lang.Array rightIntervalArray = new UnityScript.Lang.Array();
	public UnityScript.Lang.Array leftRoadArray = new UnityScript.Lang.Array();
	public UnityScript.Lang.Array leftRoadTempArray = new UnityScript.Lang.Array();
	public UnityScript.Lang.Array leftRoadIndentArray = new UnityScript.Lang.Array();
	public UnityScript.Lang.Array rightRoadArray = new UnityScript.Lang.Array();
	public UnityScript.Lang.Array rightRoadTempArray = new UnityScript.Lang.Array();
	public UnityScript.Lang.Array rightRoadIndentArray = new UnityScript.Lang.Array();
	public UnityScript.Lang.Array leftSurfaceRoadArray = new UnityScript.Lang.Array();
	public UnityScript.Lang.Array rightSurfaceRoadArray = new UnityScript.Lang.Array();
	public UnityScript.Lang.Array leftSurroundingArray = new UnityScript.Lang.Array();
	public UnityScript.Lang.Array rightSurroundingArray = new UnityScript.Lang.Array();
	public UnityScript.Lang.Array rightSurroundingNodeArray = new UnityScript.Lang.Array();
	public UnityScript.Lang.Array leftSurroundingNodeArray = new UnityScript.Lang.Array();
	public UnityScript.Lang.Array pointsArray = new UnityScript.Lang.Array();
	public UnityScript.Lang.Array verticeDirArray = new UnityScript.Lang.Array();
	public bool deformTerrain;
	public bool paramChanged;
	public bool paramAction;
	public bool renderFlag = true;
	public bool distHeightsFlag;
 		
	/// <summary>
	/// Makes both change fields equal to the current tilting, so any difference between them is
	/// discarded.
	/// </summary>
	public virtual void ResetTiltingChange()
	{
		rightTiltingChange = rightTilting;
		leftTiltingChange = leftTilting;
	}		
}
