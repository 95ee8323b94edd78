/*
 * Clicking this object stores its mynumber as the shared selected color index.
 */
using UnityEngine;

[System.Serializable]
public class ColorSelector : MonoBehaviour {
public int mynumber ;
    public virtual void OnMouseDown() {
        GUISettingss.selectedColor = mynumber;  //color selection
    }
    public virtual void Main() {
    }
}
