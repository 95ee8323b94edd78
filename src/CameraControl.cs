using UnityEngine;
[System.Serializable]

public class CameraControl : MonoBehaviour {
        //this script is giving the camera a lot of liberty,
        //but should follow the car at all the changes, well...almost!
	public Transform target ;
	public float targetHeight = 1.5f;   //height of the camera vertially... 1.x/first person...10-15/map
	public float distance = 5.0f;       //distance - behind the car (it is called second person camera...third person camera is to the side)
	public float height = 3.0f;			
	public float heightDamping = 2.0f;
	public float rotationDamping = 3.0f;
	public float turnFromInput = 0.0f;
	private RaycastHit hit ;
	private float  prevHeight ;
	public int cameranumber = 1 ;       //cycles camera setups
	public Transform camera2 ;          //parents from my mesh
	public Transform camera3 ;
	public Transform cameraback ;
    public static bool togglecamera ;   // toggle camera - to be called by "control panel" script
    public static bool topviewdown ;    
    public static bool topviewpressed ;
    public static bool topviewup ;
    public static bool lookbackdown ;
    public static bool lookbackup ;
    public bool temcamera ;             //"look back" - do not follow the car for a little while
    private float tempheight ;
    private GameObject drivingwheel ;
    private bool mousedriving ;         // wheel active or not
    private int  prevcamera ;
    /// <summary>
    /// Start sets tempheight again, so this value only covers use before Start.
    /// </summary>
    public CameraControl() {
        tempheight = height;
    }
    public virtual void Start() {
        togglecamera = false;
        lookbackdown = false;
        lookbackup = false;
        topviewdown = false;
        topviewpressed = false;
        topviewup = false;
        // The wheel object must exist under Camera. It stays active, and only its renderer is
        // hidden or shown.
        drivingwheel = GameObject.Find("Camera/DrivingWheel");
        drivingwheel.SetActiveRecursively(true); 
        if(!GUISettingss.showWheel) ((MeshRenderer)drivingwheel.GetComponent(typeof(MeshRenderer))).enabled = false;
        mousedriving = true;
        tempheight = height;
    }
    public virtual void Update() {         //this was placed here for readability and order (except where I needed to follow!)
	////////////////////////////////////////*** default camera cycling ***/////////    
        if ( Input.GetButtonDown("Camera") && !GUINavegation.showchat || togglecamera ) {
            cameranumber ++;
            // Cycles 1, 2, 3, then back to 1.
            if ( cameranumber > 3 ) cameranumber = 1;
            togglecamera = false;
        }
	////////////////////////////////////////*** temporary look back (reverse) ***/////////    
        if ( Input.GetButtonDown("LookBack") && !GUINavegation.showchat || lookbackdown ) {
            temcamera = true;
            if ( mousedriving ) ((MeshRenderer)drivingwheel.GetComponent(typeof(MeshRenderer))).enabled = false;
            lookbackdown = false;
        }
        if ( Input.GetButtonUp("LookBack") && !GUINavegation.showchat || lookbackup ) {
            temcamera = false;
            // LateUpdate runs after this in the same frame and overrides this pose unless
            // cameranumber is 3.
            transform.position = camera3.position;
            transform.rotation = camera3.rotation;
            if ( mousedriving ) ((MeshRenderer)drivingwheel.GetComponent(typeof(MeshRenderer))).enabled = true;
            lookbackup = false;
        }
	////////////////////////////////////////*** temporary map view ***/////////    
        if ( Input.GetButtonDown("TopView") && !GUINavegation.showchat || topviewdown ) { //map view - whe TAB pressed down.
            // The small bump makes height differ from tempheight, which starts the lerp below.
            height += 0.1f;
            // prevcamera is restored on release, or once height passes 240.
            prevcamera = cameranumber;
            cameranumber = 1;
            topviewdown = false;
        }
        if ((Input.GetAxis ( "TopView" ) > (0.5f)) || topviewpressed ) {     //easy. this is just a trick for mouse view.. mouse in 800,600... 300*(1/60)=300fps.
                                                    //takes two or three frames to arrive -> I am cheating!
            if ( height != tempheight ) {
                // With t = deltaTime at 60 fps, each frame moves about 1/60 of the remaining way
                // to 250. For example 3.1 becomes about 7.2.
                height = Mathf.Lerp(height,250,1*Time.deltaTime);              //returns in 10x steps. 300-10-20-40-80-160-240...
                // Near the top the view snaps back to normal height and the previous camera, even
                // with the key still held.
                if ( height > 240 ) {
                    height = tempheight;
                    if ( mousedriving ) ((MeshRenderer)drivingwheel.GetComponent(typeof(MeshRenderer))).enabled = true;
                    cameranumber = prevcamera;
                }
            }
        }
        if ( Input.GetButtonUp("TopView") && !GUINavegation.showchat || topviewup ) { //when released
            height = tempheight;
            cameranumber = prevcamera;
            topviewup = false;
        }
	////////////////////////////////////////*** toggle mouse driving ***/////////    
        if ( Input.GetButtonDown("MouseDriving") && !GUINavegation.showchat ) {
            if ( mousedriving ) {
                ((MeshRenderer)drivingwheel.GetComponent(typeof(MeshRenderer))).enabled = false;
                mousedriving = false;
                // Car uses mouse steering only when it is nonzero, so zeroing it hands steering
                // back to the Steering axis.
                DrivingWheelControl.mouseSteeringInput = 0;
            }
            else {
                ((MeshRenderer)drivingwheel.GetComponent(typeof(MeshRenderer))).enabled = true;
                mousedriving = true;
            }
        }
    }
    public virtual void LateUpdate() {
	////////////////////////////////////////*** default view ***/////////    
        if ( target && cameranumber == 1 ) {
            //dynamic distance relative to car's location/speed/jumping/driving... 
            float tdist = target.eulerAngles.x - 360;
            if ( tdist < -15 && tdist > -180 ) {
                distance = Mathf.Lerp(distance, -tdist * 0.333333f, rotationDamping * Time.deltaTime);
                distance = Mathf.Clamp(distance,5,20);
            }
            else distance = Mathf.Lerp(distance,5, rotationDamping * Time.deltaTime);
            // Heading follows the travel direction, not the car's facing, so reversing swings the
            // camera in front of the car. A car at rest has no travel direction: its facing is used.
            float wantedRotationAngle = target.rigidbody.velocity == Vector3.zero ? target.eulerAngles.y : Quaternion.LookRotation(target.rigidbody.velocity).eulerAngles.y;
            wantedRotationAngle += Input.GetAxis("Steering") * turnFromInput;
            float wantedHeight = target.position.y + height;
            float currentRotationAngle = transform.eulerAngles.y;

            float currentHeight = transform.position.y;
            //dynamic turning, velocity, height...
            currentRotationAngle = Mathf.LerpAngle (currentRotationAngle, wantedRotationAngle, rotationDamping * Time.deltaTime);
            // Damping scales with speed. At rest damp is zero and the camera height does not move.
            float damp = target.rigidbody.velocity.magnitude * heightDamping;
            currentHeight = Mathf.Lerp (currentHeight, wantedHeight, damp * Time.deltaTime);
            prevHeight = target.position.y;
            
            Quaternion currentRotation = Quaternion.Euler (0, currentRotationAngle, 0);

            Vector3 vTemp = target.position;
            vTemp.y = vTemp.y + targetHeight;
	        transform.position = vTemp;
	        // Start at the raised target point, then back off by distance along the smoothed
	        // heading.
	        transform.position = transform.position - currentRotation * Vector3.forward * distance;
            //camera must not hide inside object!
            Vector3 tempvector = transform.position;
            tempvector.y = currentHeight;
            transform.position = tempvector;
            // Only layer 8 is tested. On a hit within 1 below or 20 above, the camera is set 1
            // unit above the hit point.
            int layerMask = 1 << 8;
            if ( Physics.Raycast (transform.position,Vector3.down , out hit, 1, layerMask) || Physics.Raycast (transform.position,Vector3.up , out hit, 20, layerMask)) {
                Vector3 tempvector2 = transform.position;
                tempvector2.y = hit.point.y + 1;
                transform.position = tempvector2;
            }

	        // Aims at the raised point, not the car's origin.
	        transform.LookAt (vTemp);
        }
	////////////////////////////////////////*** camera 2 ***/////////    
	    if ( cameranumber == 2 ) {      //simple, inside car!
	        transform.position = camera2.position;
	        transform.rotation = camera2.rotation;
	    }
	////////////////////////////////////////*** camera 3 ***/////////    
        if ( cameranumber == 3 ) {
	        transform.position = camera3.position;
	        transform.rotation = camera3.rotation;
	    }
	////////////////////////////////////////*** temporary camera back ***/////////    
	    if ( temcamera ) {
	        transform.position = cameraback.position;
	        transform.rotation = cameraback.rotation;
	    }
    }
	////////////////////////////////////////*** selecting car ***/////////    
	public virtual void SetTarget ( Transform t ) {        //called from control panel - set target
		target = t;                                         //focusses on camera position inside my car object...
		camera2 = target.transform.Find("Camera2");
		camera3 = target.transform.Find("Camera3");
        cameraback = target.transform.Find("Cameraback");		
	}
    public virtual void Main() {
    }
}
