/*
 * Runs an endless loop that, every two seconds, swaps which of two objects is active, using
 * objstate to remember which one was shown last.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
public class AlternateObjects : MonoBehaviour {
public GameObject objectDefault ;
public GameObject alternateObject ;
public bool objstate = true;
    public virtual IEnumerator Main() {
        for(;;) {
            yield return  new WaitForSeconds(2);;
            // True means the default object is showing, so it gets hidden.
            if(objstate) {
                objectDefault.SetActiveRecursively(false);
                alternateObject.SetActiveRecursively(true);
                objstate = false;
            }
            else {
                objectDefault.SetActiveRecursively(true);
                alternateObject.SetActiveRecursively(false);
                objstate = true;
            }
        }
    }
}
