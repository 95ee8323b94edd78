using UnityEngine;
using System.Collections;

[System.Serializable]
public class Car : MonoBehaviour {
public Transform wheelFL ;      //will be assigned for the 4 wheels...
public Transform wheelFR ;      //front left/front right/back left/back right
public Transform wheelBL ;      //they will have a script attached
public Transform wheelBR ;      //all the meshes must have an empty parent so they can be rotated correctly

public bool frontWheelSteering = false;
public bool rearWheelSteering = false;
public bool frontWheelDrive = false;    // can have front only / back only / 4WD / ...
public bool rearWheelDrive = false;

public float minSteeringAngleRoad;
public float minSteeringAngleOffRoad;      //dirt/sand... usually more steering friction
private float minSteeringAngle ;
public bool offRoad ;                   //if off road -> more friction -> more steering angle
							
public			float maxSteeringAngle;		// maximum wheel steering angle at low speeds				
public			float highSpeed;    // kilometers/hour
public          float motorMass			 = 1.0f;    // not a real mass, more like inertia
public			float motorDrag;    // air resistance basically
public			float maxAcceleration;    // rev up rate
public			float maxMotorSpeed;    	
public	        float minTorque;    //torque/ power given to wheels - friction... higher friction - higher min torque
public	        float maxTorque;
public          Vector3 centerOfMass;   


private Wheel scriptWheelFL ;
private Wheel scriptWheelFR ;
private Wheel scriptWheelBL ;
private Wheel scriptWheelBR ;
private float steeringInput = 0.0f;     //from -1 to 1, will be "lerped" depending on my speed - lower speed - higher steering angle
public  float motorInput = 0.0f;        //from -1 to 1, "pedal" position (brake and accelerator)
public  float brakeInput = 0.0f;        //additional pedal position - brake (lights)
private float brakeValue = 0.0f;        //depends on the brake type: one or two wheels, 2WD/4WD...
private float motorTorque ;             // will affect angular speed (rpm when shifed down) - determines steering angle and acceleration rate
private float motorAccel ;              // will affect immediate - vroom/ffff/zzz/vroom/ffff/zzz
private float motorSpeed ;              // this will off course depend on power (motor torque) and acceleration
////////////////////////////////////////*** vehicle physics parameters ***/////////    
    private float steeringAngle;
    public  float sidewaysFrictionRoad = 80;    //"startup" values, faster to adjust than the ones in the editor.
    public  float sidewaysFrictionDirt = 40;
    public  float sidewaysDamp = 2;
    public  float sidewaysSlipVelocity = 10;
    public  float sidewaysSlipForce = 30;
    public  float sidewaysSlipFrictionRoad = 20;
    public  float sidewaysSlipFrictionDirt = 10;
    public  float sidewaysStiffnessFactor = 0.3f;
    public  float forwardFrictionRoad = 80;    
    public  float forwardFrictionDirt = 40;
    public  float forwardSlipVelocity = 10;
    public  float forwardSlipForce = 50;
    public  float forwardSlipFriction = 20;
    public  float forwardStiffnessFactor = 0.5f;
    public  float frictionSmoothing = 1;
public bool AIDriven ;
/// <summary>
/// Static, so every Car instance shares one waypoint counter.
/// </summary>
public static int WPnumber ;                  //working with waypoints - static to be updated when the waypoints are crossed
private Transform activeWayPoint ;            //active waypoint - the one i am approaching
private Transform nextWayPoint ;              //the waypoint that comes afterwards - the one I am on my way to
/// <summary>
/// Start overwrites this with 1 or -1 for AI cars.
/// </summary>
private int wpincrement = 10 ;                //increment between the current and the next waypoint

////////////////////////////////////////*** gear ratios and mass ***/////////23
public int gear = 0 ;                         //sets the steering angle, acceleration, drag, motorspeed... gear changes - feels like a different car
/// <summary>
/// Automatic shifting keeps gear within 0..4, matching the five ratios.
/// </summary>
public float[] gearRatios = new float[] {3.6f,2.8f,2.3f,2.1f,2f};   //torque/gear -  first gear - more torque - more acceleration, but at the club a top speed
public float[] massRatios = new float[] {0.5f,0.75f,0.9f,1f,1f};          
private UnityEngine.RaycastHit hit ;
private float maxMotorSpeedInverse ;
private float highSpeedInverse ;

////////////////////////////////////////*** miscelanious ***/////////66
public  bool change = false ;                       //clutch delay? For a bit more realistic gear change...
public static int waypoints ;                       //number of last waypoint on the track - set and used by other scripts
private Vector3 prevposition ;                      //records previous position - speed, direction...
private int stopedcounter = 0 ;                     //car stopped counter - on waypoints - need to get it get going, or even reverse...off road - dejamvu problem
private Vector3 myposition ;                        //own position - used to calculate direction and speed, etc...
public float myspeed ;                              //speed of the car - meant to be displayed/ broadcasted
private bool frontdriving = true;
private float curvecut ;                            //trying to unswirl the AI driven cars on the easier tracks (1/2) with the arrows on forward
private bool queryUserInput = true ;                //may need to be disabled
public AudioSource enginesoundbass ;                //extra audio "layer"


private float anglelimit ;                          //maximum angle off the target to keep the max accel
public float freqdiv=80 ;                           //divider to normalize my simple growling sfx. Different engines rev to different rpm.

    /// <summary>
    /// An argument that is not a bool throws on the cast.
    /// </summary>
    public virtual void SetEnableUserInput ( object enableInput ) {
        queryUserInput = (bool) enableInput;
    }

    public virtual void Start() {          
        // A zero maxMotorSpeed or highSpeed gives infinity here, and the lerps using it then sit
        // at their end values.
        maxMotorSpeedInverse = 1/maxMotorSpeed;
        highSpeedInverse = 1/highSpeed;
        if ( AIDriven ) {                       //if AI driven, set waypoints, should reverse on course 2... supposed to work all directions
            // On the counter course waypoints are taken in descending order.
            if ( GUISettingss.countercourse ) wpincrement = -1;
            else wpincrement = 1;
            // Waypoints must be named WP plus the index. A missing one throws here.
            activeWayPoint = GameObject.Find("WP"+WPnumber).transform;
            nextWayPoint = GameObject.Find("WP"+(WPnumber+wpincrement)).transform;
        }
        prevposition = transform.position;

        // Later lines override earlier ones: modes 0-3 get 0.5, modes 4-5 get 0, and 6 and above
        // keep 0.
        if ( GUISettingss.selectionGame < 6 ) curvecut = 0;
        if ( GUISettingss.selectionGame < 4 ) curvecut = 0.5f;
        if ( GUISettingss.selectionGame < 2 ) curvecut = 0.5f;      //cut the distance between current waypoint and next at the turns (on easy courses)

        // Same override order: modes 0-1 get 15, modes 2-5 get 30, and 6 and above keep 0.
        if ( GUISettingss.selectionGame < 6 ) anglelimit = 30;
        if ( GUISettingss.selectionGame < 4 ) anglelimit = 30;
        if ( GUISettingss.selectionGame < 2 ) anglelimit = 15;      //speed up only in consequtive turns!

    }
    public virtual void FixedUpdate() {    //apparently, more consistent for rigidbodies (physics)
	    if ( offRoad ) minSteeringAngle = minSteeringAngleOffRoad;
	    else minSteeringAngle = minSteeringAngleRoad;
	    myspeed = rigidbody.velocity.magnitude;
	    myposition = transform.position;

	    if ( !AIDriven && queryUserInput ) {       //get user input
	        // While chat is open, input is read only when none of the driving keys is held, so
	        // typing those letters does not drive the car.
	        if ( !GUINavegation.showchat || ( !Input.GetKey("space") && !Input.GetKey("w") && !Input.GetKey("s") && !Input.GetKey("a") && !Input.GetKey("d") )) {
                if ( DrivingWheelControl.mouseSteeringInput != 0 ) steeringInput = DrivingWheelControl.mouseSteeringInput;
                else steeringInput = Mathf.Lerp(steeringInput, Input.GetAxis("Steering"), Time.deltaTime * 10);
	            motorInput = (Input.GetAxis("Acceleration") + DrivingWheelControl.mouseAccelInput ) * GUICounter.accelcontrol;
	            // During a gear change, throttle is held at 0.3.
	            if ( change ) motorInput = 0.3f;
	            brakeInput = Input.GetAxis("Brake") + DrivingWheelControl.mouseBrakeInput;
	        }
	    }
	    // Reverse throttle is capped at half.
	    if ( motorInput < -0.5f ) motorInput = -0.5f;
	    // The angle divided by 90 becomes the x part of a look direction. It uses steeringAngle
	    // from the previous step. For example, input 0.5 and angle 30 give (0.167, 0, 0.833),
	    // about 11 degrees.
	    if ( frontWheelSteering )
			wheelFL.localRotation = wheelFR.localRotation = Quaternion.LookRotation( new Vector3( steeringInput * (steeringAngle * (1/90f)),0,1-Mathf.Abs(steeringInput * (steeringAngle * (1/90f)))));
        // Rear wheels turn opposite to the front wheels.
        if ( rearWheelSteering )
			wheelBL.localRotation = wheelBR.localRotation = Quaternion.LookRotation( new Vector3( -steeringInput * (steeringAngle * (1/90f)),0,1-Mathf.Abs(steeringInput * (steeringAngle * (1/90f)))));

		// apply engine forces
		if ( frontWheelDrive || rearWheelDrive ) {
			// steering angle/acceleration/topspeed etc depends on gear and speed(revs) (high gears and rev - less steering angle, different torque / acceleration /max speed)
			steeringAngle = Mathf.Lerp( maxSteeringAngle, minSteeringAngle, myspeed * highSpeedInverse );		
			
			// motor torque is lerped for more realism, zero at max speed
			motorTorque = Mathf.Lerp( gearRatios[gear] * maxTorque * 0.03333f , minTorque * 0.03333f , motorSpeed * maxMotorSpeedInverse ) * Mathf.Abs(motorInput); 
			// Torque is floored at 1 because the drag below and AddForceOnMotor divide by it. Zero
			// throttle would give 0 here. At full throttle in gear 0 from rest, maxTorque 300
			// gives 3.6*300/30 = 36.
			if ( motorTorque < 1 ) motorTorque = 1;
			
			// motor acceleration is lerped for more realism, zero at max speed		
			motorAccel = Mathf.Lerp( maxAcceleration, 0 , Mathf.Abs(motorSpeed) * maxMotorSpeedInverse );
			
			// calculate motor speed from input, acceleration and time.
			motorSpeed += motorInput * motorAccel * Time.deltaTime;
			
			// input from brakes
			brakeValue = brakeInput;

			// calculate the wheel speed from motor speed and braking
			if ( frontWheelDrive )
				scriptWheelFL.speed = scriptWheelFR.speed = motorSpeed * (1-brakeValue) / gearRatios[gear];
			// Driven wheels turn at motor speed over the gear ratio, and brake 1 stops them. For
			// example, motor 100 in gear 2 (ratio 2.3) gives about 43.
			if ( rearWheelDrive )
				scriptWheelBL.speed = scriptWheelBR.speed = motorSpeed * (1-brakeValue) / gearRatios[gear];

			// air resistance and drag
			motorSpeed += -motorSpeed * motorDrag / motorTorque * Time.fixedDeltaTime;
		}
    }
    /// <summary>
    /// The push is divided by torque, so it moves the motor more at low torque.
    /// </summary>
    public virtual void AddForceOnMotor( float force ) {
            motorSpeed += force / motorTorque;
    }
    public virtual void Update() { //was placed here for readability and order - is it better than mixing it in Fixed Update?
	////////////////////////////////////////*** AI driving ***/////////    
	    if ( AIDriven && frontdriving == true ) {   //if AI driven
	    //powers everything below or has to be a old fool and reverse all over again just at the end of the course...
	        float accelh = 1;                     
	        // When the player is second, AI eases off once the gap exceeds 50 (pro racer) or 10.
	        // Below a gap of 50 the factor clamps to 1. At a gap of 60 it is 50/60, about 0.83,
	        // and never below 0.7.
	        if ( CheckPointsControl.myposition == "2nd" ) {
                int gaplimit;
                if ( GUISettingss.proracer ) gaplimit = 50;
                else gaplimit = 10;
                if ( CheckPointsControl.thedistance > gaplimit ) accelh = Mathf.Clamp(50 / CheckPointsControl.thedistance, 0.7f, 1);
            }  
            motorInput = accelh * (GUICounter.accelcontrol);       //don flood out - used to be 1.1 - but that assumed the 1.0
            // Flat distance, ignoring height.
            float distance = Vector2.Distance( new Vector2(myposition.x,myposition.z),new Vector2(activeWayPoint.position.x,activeWayPoint.position.z));
                //small distance crossing waypoints increases sensitivity to eccentric line driving from AI cars
            if ( (GUISettingss.selectionGame < 2 && distance < 15 ) || (GUISettingss.selectionGame > 1 && distance < 30 )) { //distance of the switch = distance to the edge of the circle - raycast?
	            WPnumber += wpincrement;
	            // Indices outside 0..waypoints keep the previous waypoint. Only the skip-ahead
	            // branch below wraps the index.
	            if ( WPnumber >=0 && WPnumber <= waypoints ) activeWayPoint = GameObject.Find("WP"+WPnumber).transform;
                int nextstep;
                // At the last waypoint in the driving direction, next and active are the same.
                if ( (GUISettingss.countercourse == false && WPnumber == waypoints) || (GUISettingss.countercourse == true && WPnumber == 0 ))
                    nextstep = 0;
                else nextstep = wpincrement;
                int nextnumber = WPnumber+nextstep;
                if ( nextnumber >=0 && nextnumber <= waypoints )nextWayPoint = GameObject.Find("WP"+nextnumber).transform;
            }
        // 1. calculate instantaneous car direction vector:
			    Vector3 deltaPosition = -transform.InverseTransformPoint( prevposition );
            // 2. calculate angle between Car direction vector and Target direction vector in both forward and right
            // steering - will be used in a bit...
                Vector3 relativePoint = transform.InverseTransformPoint(new Vector3(activeWayPoint.position.x,transform.position.y,activeWayPoint.position.z));
                float angle = Mathf.Atan2(relativePoint.x, relativePoint.z) * Mathf.Rad2Deg;
                float rawangle = Mathf.Atan2( deltaPosition.x, deltaPosition.z ) * Mathf.Rad2Deg;
                // curvecut removes part of the current travel angle from the target angle.
                angle -= rawangle * curvecut;
            // 4. transform Vector2( angle,speed ) to steering and acceleration, normalized at steering limit angle and top speed:
                steeringInput = Mathf.Sign(angle) * Mathf.Lerp( 0, 1, Mathf.Abs(angle) / steeringAngle ); //"steering" must be like left/right joystick-0--1 to conform to Input.Axis("Joystick")!!!
            Vector3 relativePoint2 = transform.InverseTransformPoint(nextWayPoint.position);
            float angle2 = Mathf.Atan2(relativePoint2.x, relativePoint2.z) * Mathf.Rad2Deg;
            //acceleration very limited on difficult courses (starts accel at n degrees of steering, linear accel.
            float realangle ;
            // Modes below 4 also look at the waypoint after next.
            if ( GUISettingss.selectionGame < 4 ) realangle = Mathf.Max(Mathf.Abs(angle),Mathf.Abs(angle2));
            else realangle = Mathf.Abs(angle);
            // Above anglelimit, throttle becomes angle/60 × 0.4 × accelcontrol. For example, 45
            // degrees gives 0.3 × accelcontrol.
            if ( realangle > anglelimit ) {
                motorInput = Mathf.Lerp(0,1,realangle*0.0166666f) * (GUICounter.accelcontrol)*0.4f;        //how much we care about car direction - rapid turns are given priority
                // When the next waypoint is at least as far off-heading and the active one is
                // within 50, skip ahead one waypoint, wrapping at either end.
                if ( Mathf.Abs(angle) <= Mathf.Abs(angle2) && distance < 50 && GUISettingss.selectionGame < 4 ) { //experimental - trying to cath up to the acceleration towards the final waypoint
                    WPnumber +=wpincrement;
                    if ( GUISettingss.countercourse == false && WPnumber > waypoints ) WPnumber = 0;
                    if ( GUISettingss.countercourse == true && WPnumber < 0 ) WPnumber = waypoints;
                    activeWayPoint = GameObject.Find("WP"+WPnumber).transform;
                    int nextstep ;
                    if ( (GUISettingss.countercourse == false && WPnumber == waypoints) || (GUISettingss.countercourse == true && WPnumber == 0 ))
                        nextstep = 0;
                    else nextstep = wpincrement;
                    nextWayPoint = GameObject.Find("WP"+(WPnumber+nextstep)).transform;
                }
            }
            //experimental - sometimes they hit the corners and get really stuck
            if ( motorInput <= 0.2f && myspeed < 1 ) {
               stopedcounter ++;
               if ( stopedcounter > 10 ) {
                    // While frontdriving is false the AI block is skipped, so this throttle and
                    // steering hold until TimedReverse ends.
                    frontdriving = false;
                    StartCoroutine(TimedReverse());
	                motorInput = -1 * ( GUICounter.accelcontrol);
	                if ( Mathf.Abs(steeringInput) < 0.9f ) steeringInput = Mathf.Sign(steeringInput) * (-1);
	                else steeringInput = 0;
                    stopedcounter = 0;
                }
            }
            else {
               stopedcounter = 0;  //the tired car didn't UN-manage to stop at the final waypoint! yey!!!
            }
        }
		// myposition comes from the last FixedUpdate, so the travel vector can be zero when no
		// physics step ran between frames.
		prevposition = myposition;
        //automatic shifting up and down at increasing and decreasing speed - false 1 - realistic, true 0.2s delay eases motor damage
        if ( queryUserInput ) {
            // Shift up above 100 and down below 50. The gap between them keeps gears from
            // flapping. change blocks another shift until ClutchDelay clears it.
            if ( motorSpeed > 100  && change == false && gear < 4 ) {
                gear ++;
                change = true;
            }
            if ( motorSpeed < 50 && change == false && gear > 0 ) {
                gear --;
                change = true;}
            if ( change == true ) StartCoroutine(ClutchDelay());
            if ( gear < 2 ) {
                forwardFrictionRoad = 100;
                forwardFrictionDirt = 90;} //first gear friction increased - starts better!!!
            else {
                forwardFrictionRoad = 80;
                forwardFrictionDirt = 40;}
        }
        //engine sound - audio filters would do the job better, but that would not work on mac...
        float enginepitch = 0.2f + Mathf.Abs(motorSpeed/freqdiv); //lower bass!
        audio.volume = 0.8f*(1-enginepitch*0.05f);      //pitch gives diminishing rev effect with normalized volume - need another "layer" for bass...
        audio.pitch = enginepitch;
        enginesoundbass.volume = 0.4f + enginepitch*0.05f;
        enginesoundbass.pitch = 1 + Mathf.Abs(motorSpeed/100);
        
        //Am I flying / crashed in a tree?
        if ( AIDriven == false && scriptWheelFL.collision ==false && scriptWheelFR.collision ==false && scriptWheelBL.collision ==false &&scriptWheelBR.collision ==false ) {
              UnderwaterEffects.carflying = true;
        }
        else {
            UnderwaterEffects.carflying = false;
        }
    }
    public virtual IEnumerator TimedReverse() {        // I can cheat one state more!
        yield return new WaitForSeconds(2);             //but this used to be as I hit the ground (after a hit, or a slide)
        frontdriving = true;
    }
    public virtual IEnumerator ClutchDelay() {         //can cheat here
        yield return new WaitForSeconds(0.05f);         //set it to 0, and it will shift crazy at the slightest problem
        change = false;
    }
    /// <summary>
    /// Each of the four wheel transforms must carry a Wheel component. Each Wheel gets this car and
    /// its driven flag.
    /// </summary>
    public virtual void Main() {
        rigidbody.centerOfMass = centerOfMass;
        scriptWheelFL = (Wheel)wheelFL.GetComponent("Wheel");
		scriptWheelFR = (Wheel)wheelFR.GetComponent("Wheel");
		scriptWheelBL = (Wheel)wheelBL.GetComponent("Wheel");
		scriptWheelBR = (Wheel)wheelBR.GetComponent("Wheel");
		scriptWheelFL.car = this;
		scriptWheelFR.car = this;
		scriptWheelBL.car = this;
		scriptWheelBR.car = this;
		if ( frontWheelDrive )
			scriptWheelFL.driven = scriptWheelFR.driven = true;
		if ( rearWheelDrive )
			scriptWheelBL.driven = scriptWheelBR.driven = true;
    }
}
