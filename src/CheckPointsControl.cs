/*
 * Tracks race order through numbered checkpoint triggers. Static counters shared by every
 * checkpoint record how many checkpoints the player and the opponent have passed in sequence, and
 * a checkpoint only advances a counter when it is the one that counter expects next. The
 * checkpoint the player is heading for then measures both cars against itself to set the shared
 * position string and gap, and the instance fields copy the statics for viewing in the inspector.
 */
using UnityEngine;

[System.Serializable]
public class CheckPointsControl : MonoBehaviour {
public int mynumber ;
public static int currentnumber ;
public static int opponentnumber ;
public static string myposition = "1St" ;
public GameObject myCar;
public GameObject opCar;
public static float thedistance ;
public int currentnumberdummy ;
public int opponentnumberdummy ;
public string mypositiondummy ;
public float thedistancedummy ;     //to check on progress
    public virtual void Start() {
        currentnumber = 0;
        opponentnumber = 0;
        FindCars();
    }
    public virtual void OnTriggerEnter ( Collider other){
        if ( other.transform.root.name == "Car" ) {
            if ( GUISettingss.countercourse ) {
                // Counter-course reverses the order: with lastCP 10, checkpoint 10 is expected
                // first (counter 0), then checkpoint 9 (counter 1).
                if ( currentnumber == GUITimer.lastCP - mynumber ) {
                    currentnumber ++;
                    audio.Play();
                    renderer.enabled = false;
                }
            }
            else {
                if ( currentnumber == mynumber ) {
                    currentnumber ++;
                    audio.Play();
                    renderer.enabled = false;
                }
            }
        }
        // Opponent passes advance their own counter without sound or hiding the marker.
        if ( other.transform.root.name == "CarRemote" || other.transform.root.name == "CarAI" ) {
            if ( GUISettingss.countercourse ) {
                if ( opponentnumber == GUITimer.lastCP - mynumber ) opponentnumber ++;
            }
            else if ( opponentnumber == mynumber ) opponentnumber ++;
        }      
    }
    public virtual void OnTriggerExit ( Collider other ) {
        if ( other.transform.root.name == "Car" ) Resources.UnloadUnusedAssets();
    }
    public virtual void Update() {
    //find the cars, also reset after fadeout... what would need to be mended second time? Or may be not.
        if ( myCar && opCar ) { 
            // && binds tighter than ||, so either direction qualifies, but only outside mode 0 and
            // only on the player's next checkpoint.
            if ( GUISettingss.selectionMode != 0 && GUISettingss.countercourse == false && mynumber == currentnumber || GUISettingss.selectionMode != 0 && GUISettingss.countercourse == true && currentnumber == GUITimer.lastCP - mynumber ) {
                Vector3 thecp = transform.position;
                Vector3 tmyc = myCar.transform.position;
                Vector3 topc = opCar.transform.position;
                thedistance = (topc-tmyc).magnitude;        //front/back in a points match? But, at least on this course good...
                if ( currentnumber > opponentnumber ) myposition = "1St";
                if ( currentnumber < opponentnumber ) myposition = "2nd";
                // With equal counts, whichever car is nearer this checkpoint is ahead.
                if ( currentnumber == opponentnumber ) {
                    if ( (thecp-tmyc).magnitude < (thecp-topc).magnitude ) myposition = "1St";
                    else myposition = "2nd";
                }
            }
        }
        else FindCars();        //I found I need to fix this issue being reset the second time.
        //for inspector...
        currentnumberdummy = currentnumber;
        opponentnumberdummy = opponentnumber;
        mypositiondummy = myposition;
        thedistancedummy = thedistance;
    }
    public virtual void FindCars () {
            if ( !myCar ) myCar = GameObject.Find("Car");
            // Mode 1 races the AI car, mode 2 the remote car; otherwise opCar stays unset and
            // Update keeps searching.
            if ( GUISettingss.selectionMode == 1 ) opCar = GameObject.Find("CarAI");
            if ( GUISettingss.selectionMode == 2 ) opCar = GameObject.Find("CarRemote");    
    }
    public virtual void Main() {
    }
}
