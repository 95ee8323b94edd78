/*
 * Mirrors the parent Car's brake input onto four lights, switching them together each frame by
 * comparing it with the previous frame's value.
 */
using UnityEngine;

[System.Serializable]
public class BrakeLights : MonoBehaviour {
private Car  carscript ;
private float  prevbrake ;
public Light brakelight1 ;
public Light brakelight2 ;
public Light brakelight3 ;
public Light brakelight4 ;
    public virtual void Start() {
        // Requires a Car component on the parent; all lights start off.
        carscript = (Car) transform.parent.GetComponent("Car");
        brakelight1.enabled = false;
        brakelight2.enabled = false;
        brakelight3.enabled = false;
        brakelight4.enabled = false;
    }
    public virtual void Update() {
        float brake = carscript.brakeInput;    
        // Only a change counts: rising from 0 to 0.5 lights them, holding 0.5 keeps them lit,
        // easing to 0.3 turns them off.
        if ( prevbrake < brake ) {
            brakelight1.enabled = true;
            brakelight2.enabled = true;
            brakelight3.enabled = true;
            brakelight4.enabled = true;
        }
        if ( prevbrake > brake ) {
            brakelight1.enabled = false;
            brakelight2.enabled = false;
            brakelight3.enabled = false;
            brakelight4.enabled = false;        
        }
        prevbrake = brake;
    }
    public virtual void Main() {
    }
}
