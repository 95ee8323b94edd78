using UnityEngine;

[System.Serializable]
public class CarSelector : MonoBehaviour {
public int addition ;
public Texture2D normalText ;
public Texture2D overText ;
public Texture2D clickText ;
private bool isnormal ;
    /// <summary>
    /// Starts in the normal state. Clicks are accepted only in that state.
    /// </summary>
    public CarSelector() {      //reset state of the gui example - first we get in the navegator -back to the first state
        isnormal = true;
    }
    public virtual void OnMouseOver() {
    }
    public virtual void OnMouseUp() {
        // Release restores the normal texture and re-arms the button.
        if ( isnormal == false ) {
            renderer.material.SetTexture("_MainTex", normalText);
            isnormal = true;}
    }
    public virtual void OnMouseEnter() {
    }
    public virtual void OnMouseExit() {
    }
    /// <summary>
    /// Steps selectCar by addition. Any overshoot jumps to the other end, not by the remainder. For
    /// example, 0 minus 1 gives the last car.
    /// </summary>
    public virtual void OnMouseDown() {
        if ( isnormal && GUINavegation.quitting == false ) {
            GUISettingss.selectCar += addition;
            if ( GUISettingss.selectCar < 0 ) GUISettingss.selectCar = GUISettingss.Car.Length - 1;         
                //neat! ^^^^ if they ever add more cars...
            if ( GUISettingss.selectCar > GUISettingss.Car.Length - 1 ) GUISettingss.selectCar = 0;
            renderer.material.SetTexture("_MainTex", clickText);
            isnormal = false;
        }
    }
    public virtual void Main() {
    }
}
