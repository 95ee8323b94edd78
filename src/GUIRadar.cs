/*
 * Draws a radar in the top-left corner that shows the other car's position relative to the
 * player's car, outside Practice mode and only when both transforms are set. Update computes the
 * offset in the player's local space; OnGUI clamps it onto the radar disc and spins a sweep
 * texture over it.
 */
using UnityEngine;

[System.Serializable]
public class GUIRadar : MonoBehaviour {
	
	private int xradar = 100;
	private int yradar = 100;
	public Texture2D radartext;
	public Texture2D radarpoint;
	public Texture2D radarTriangle;
	public static Transform mycar;
	public static Transform othercar;
	internal Vector3 relative;

	public void Update() {
		if (mycar && othercar) {
			// Local space puts the player's forward (+z) at the top of the radar whatever the
			// car's heading. Dividing by 10 maps 10 world units to 1 radar unit.
			relative = mycar.InverseTransformPoint(othercar.position);
			relative.x = relative.x/10;
			relative.z = relative.z/10;
		}
	}
	
	public void OnGUI() {
		if (GUISettingss.selectionMode > 0 && mycar && othercar) {
			GUI.matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(1f * Screen.width / GUISettingss.widthLimit, 1f * Screen.width / GUISettingss.widthLimit, 1));
			// The distance is clamped to the 100-unit radar radius, so
			// anything beyond 1000 world units sits on the rim.
			float distance = Mathf.Clamp(new Vector2(relative.x, relative.z).magnitude, 0, 100);
			// Keeps the direction and uses the clamped length, e.g. an offset of (30, 40) gives
			// distance 50 and a dot 30 right and 40 up.
			float myAngleRad = Mathf.Atan2(relative.x, relative.z);
			float relativex = distance * Mathf.Sin(myAngleRad);
			float relativey = distance * Mathf.Cos(myAngleRad);
			GUI.DrawTexture(new Rect(xradar - 100, (yradar - 100), 200, 200), this.radartext);
			// Y is subtracted because GUI y grows downward; the -14 centres the 28-unit dot on its
			// position.
			GUI.DrawTexture(new Rect((xradar + relativex - 14), (yradar - relativey - 14), 28, 28), this.radarpoint);
			Matrix4x4 savedmatrix = GUI.matrix;
			// Spins at 100 degrees per second. The pivot is passed through the current GUI matrix
			// to match the scaled drawing, and the saved matrix is restored so later GUI is not
			// rotated.
			float rotate = Time.time * 100;
			GUIUtility.RotateAroundPivot(rotate, TransformPoint(GUI.matrix, new Vector2((xradar), (yradar))));
			GUI.DrawTexture(new Rect(xradar - 100, (yradar - 100), 200, 200), this.radarTriangle);
			GUI.matrix = savedmatrix;
		}
	}
	
	/// <summary>
	/// Applies the matrix to a 2D point at z = 1 and drops the z result.
	/// </summary>
	public Vector2 TransformPoint(Matrix4x4 tMatrix, Vector2 tVec)  {
		Vector2 transformedVec;
		Vector3 tempVec = (tMatrix.MultiplyPoint3x4( new Vector3(tVec.x,tVec.y,1)));
		transformedVec.x = tempVec.x;
		transformedVec.y = tempVec.y;
		
		return(transformedVec);        
	}
}
