/*
 * Sets Wheel's shared splat map to this texture when a collider whose grandparent is named Car
 * enters.
 */
using UnityEngine;

[System.Serializable]
public class AssignSplatMap : MonoBehaviour {
public Texture2D splatMap ;
public virtual void OnTriggerEnter(Collider  other) {
if(other.gameObject.transform.parent.parent.name == "Car") Wheel.splatMap = splatMap;
}
    public virtual void Main() {
    }
}
