/*
 * Turns touches on on-screen button regions into accelerate, brake and reverse inputs and camera
 * flags, and turns device tilt into a steering value while rolling the attached transform like a
 * wheel. Start lays out each button twice in a virtual GUI space whose width is
 * GUISettingss.widthLimit: a GUI rect with a top-left origin for drawing, and a touch rect with a
 * bottom-left origin that is then scaled into screen pixels for hit testing. OnGUI draws some
 * buttons with the same scale. FixedUpdate tracks which finger holds each button and publishes
 * results through static fields and CameraControl static flags.
 */
using UnityEngine;

[System.Serializable]
public class DrivingWheelControl : MonoBehaviour
{
    /// <summary>
    /// Smoothed tilt angle in degrees, kept within -80..80, that drives both the steering value and
    /// the wheel's roll.
    /// </summary>
    private float z;
    [System.NonSerialized]
    public static float mouseSteeringInput;
    [System.NonSerialized]
    public static float mouseAccelInput;
    [System.NonSerialized]
    public static float mouseBrakeInput;
    public Texture2D AccelButton;
    public Texture2D BrakeButton;
    public Texture2D LookBackButton;
    private Rect accelRect;
    private Rect accelGUIRect;
    private Rect brakeRect;
    private Rect brakeGUIRect;
    private int accelID;
    private int brakeID;
    private Rect reverseRect;
    private Rect reverseGUIRect;
    private int reverseID;
    private Rect cameraRect;
    private Rect cameraGUIRect;
    private int cameraID;
    private Rect topRect;
    private Rect topGUIRect;
    private int topID;
    private Rect backRect;
    private Rect backGUIRect;
    private int backID;
    private int buttonsize= 180;
    /// <summary>
    /// Virtual units by which the bottom-row buttons are raised, 0 or 80 depending on
    /// GUIAbout.unlocked.
    /// </summary>
    private int offset;
    public virtual void Start ()
    {
        offset = 0;
        if (!GUIAbout.unlocked)
            offset = 80;	
			
        accelID = -1;
        accelRect.x = GUISettingss.widthLimit - buttonsize;
        accelGUIRect.x = GUISettingss.widthLimit - buttonsize;
        // Touch positions have their origin at the bottom-left, so the touch rect sits offset
        // units above the bottom edge.
        accelRect.y = offset;
        // The GUI rect uses a top-left origin, so y is the virtual height minus the button and
        // offset. With widthLimit 1280 on a 1920x1080 screen the virtual height is 720 and y is
        // 540 when offset is 0.
        accelGUIRect.y = Screen.height * GUISettingss.widthLimit / Screen.width - buttonsize - offset;
        accelRect.width = buttonsize;
        accelGUIRect.width = buttonsize;
        accelRect.height = buttonsize;
        accelGUIRect.height = buttonsize;
        // brakebutton
        brakeID = -1;
        brakeRect = accelRect;
        brakeGUIRect = accelGUIRect;
        brakeRect.x -= buttonsize;
        brakeGUIRect.x -= buttonsize;

        //reversebutton
        reverseID = -1;
        reverseRect = accelRect;
        reverseGUIRect = accelGUIRect;
        // The reverse button mirrors accelerate on the left edge. The look-back button is placed
        // one button to the right of it.
        reverseRect.x = 0;
        reverseGUIRect.x = 0;

        //topbutton
        topID = -1;
        topRect.x = 0;
        topGUIRect.x = 0;
        // The top button sits in the top-left corner: at the top in bottom-up touch coordinates
        // and at y 0 in GUI coordinates.
        topRect.y = Screen.height * GUISettingss.widthLimit / Screen.width - buttonsize;
        topGUIRect.y = 0;
        topRect.width = buttonsize;
        topGUIRect.width = buttonsize;
        topRect.height = buttonsize;
        topGUIRect.height = buttonsize;
        // cameraButton
        cameraID = -1;
        cameraRect = topRect;
        cameraGUIRect = topGUIRect;
        cameraRect.x = GUISettingss.widthLimit - buttonsize;
        cameraGUIRect.x = GUISettingss.widthLimit - buttonsize;
			
			
        //backbutton
        backID = -1;
        backRect = reverseRect;
        backGUIRect = reverseGUIRect;
        backRect.x += buttonsize;
        backGUIRect.x += buttonsize;
			
        // The same scale OnGUI applies, mapping virtual units to pixels. In the 1920-wide example
        // the factor is 1.5, so the accelerate touch rect becomes x 1650, y 0, size 270.
        Matrix4x4 scaleMatrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(1.0f * Screen.width / GUISettingss.widthLimit,1.0f * Screen.width / GUISettingss.widthLimit,1));
        accelRect = TransformRect(scaleMatrix,accelRect);
        brakeRect = TransformRect(scaleMatrix,brakeRect);
        reverseRect = TransformRect(scaleMatrix,reverseRect);
        topRect = TransformRect(scaleMatrix,topRect);
        cameraRect = TransformRect(scaleMatrix,cameraRect);
        backRect = TransformRect(scaleMatrix,backRect);
    }

    /// <summary>
    /// Scales a rect by sending its corner and its size through the matrix as points. The
    /// translation part is added to both, so this equals plain scaling only for matrices without
    /// translation, like the one Start builds.
    /// </summary>
    public virtual Rect TransformRect(Matrix4x4 tMatrix, Rect tRect)
    {
        Rect temp = new Rect();
        temp.x = tMatrix.MultiplyPoint3x4(new Vector3(tRect.x,tRect.y,1)).x;
        temp.y = tMatrix.MultiplyPoint3x4(new Vector3(tRect.x,tRect.y,1)).y;

        temp.width = tMatrix.MultiplyPoint3x4(new Vector3(tRect.width,tRect.height,1)).x;
        temp.height = tMatrix.MultiplyPoint3x4(new Vector3(tRect.width,tRect.height,1)).y;
        return temp;
    }

    public virtual void OnGUI()
    {
        if(GUISettingss.showControls) {
        // With this matrix set, the GUI rects can be given in virtual units regardless of screen
        // resolution.
        GUI.matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(1.0f * Screen.width / GUISettingss.widthLimit,1.0f * Screen.width / GUISettingss.widthLimit,1));
        // Setting the skin to null makes the labels use the default skin.
        GUI.skin = null;
        GUI.Label(accelGUIRect,AccelButton);
        GUI.Label(brakeGUIRect,BrakeButton);
        GUI.Label(reverseGUIRect,BrakeButton);
        GUI.Label(backGUIRect,LookBackButton);

        }
    }

    public virtual void FixedUpdate()
    {
        // touch input
        int nbTouches = Input.touchCount;
        if(nbTouches > 0)
        {
            for(int i= 0; i < nbTouches; i++)
            {
                Touch tempTouch = Input.GetTouch(i);
					
                // One touch can hit several rects where they overlap, and each match records that
                // finger.
                if(Input.GetTouch(i).phase == TouchPhase.Began)
                {
                    if(accelRect.Contains(tempTouch.position))
                    {
                        mouseAccelInput = 1;
                        // The stored value is Touch.fingerId, not the touch index: indices shift
                        // when an earlier touch ends, a finger's id does not.
                        accelID = tempTouch.fingerId;
                    }
                    if(brakeRect.Contains(tempTouch.position))
                    {
                        mouseBrakeInput = 1;
                        brakeID = tempTouch.fingerId;
                    }
                    if(reverseRect.Contains(tempTouch.position))
                    {
                        // Reverse shares the accelerate input and sets it to -1, so releasing
                        // either accelerate or reverse sets it back to 0.
                        mouseAccelInput = -1;
                        reverseID = tempTouch.fingerId;
                    }

                    if(cameraRect.Contains(tempTouch.position))
                    {
                        CameraControl.togglecamera = true;
                        cameraID = tempTouch.fingerId;
                    }
                    if(topRect.Contains(tempTouch.position))
                    {
                        CameraControl.topviewdown = true;
                        topID = tempTouch.fingerId;
                    }
                    if(backRect.Contains(tempTouch.position))
                    {
                        CameraControl.lookbackdown = true;
                        backID = tempTouch.fingerId;
                    }
                }
                if(Input.GetTouch(i).phase == TouchPhase.Moved || Input.GetTouch(i).phase == TouchPhase.Stationary)
                    if(topRect.Contains(tempTouch.position))
                {
                    // Set on every step while a finger rests or moves inside the top button, not
                    // only when the press begins.
                    CameraControl.topviewpressed = true;
                    topID = tempTouch.fingerId;
                }
                if(Input.GetTouch(i).phase == TouchPhase.Ended || Input.GetTouch(i).phase == TouchPhase.Canceled)
                {
                    if(tempTouch.fingerId == accelID)
                    {
                        mouseAccelInput = 0;
                        accelID = -1;
                    }
                    if(tempTouch.fingerId == brakeID)
                    {
                        mouseBrakeInput = 0;
                        brakeID = -1;
                    }
                    if(tempTouch.fingerId == reverseID)
                    {
                        mouseAccelInput = 0;
                        reverseID = -1;
                    }
                    if(tempTouch.fingerId == cameraID)
                        cameraID = -1;

                    if(tempTouch.fingerId == topID)
                    {
                        CameraControl.topviewup = true;
                        CameraControl.topviewpressed = false;
                        CameraControl.topviewdown = false;
                        topID = -1;
                    }
                    if(tempTouch.fingerId == backID)
                    {
                        CameraControl.lookbackup = true;
                        backID = -1;
                    }
                    
                }
            }
        }
        else
        {
            // With no touches left, every button is released at once. This also clears ids whose
            // Ended phase was never processed.
            mouseAccelInput = 0;
            mouseBrakeInput = 0;
            accelID = -1;
            brakeID =-1;
            reverseID = -1;
            cameraID =-1;
            topID =-1;
            backID =-1;
            CameraControl.topviewpressed = false;
        }

        if(Application.platform == RuntimePlatform.Android)
        {
            // Mathf.Lerp clamps t to 0..1, so with a 0.02 s step t is 1.6 and z takes the target
            // at once. On Android an acceleration.x of 0.3 gives z = -54 and a steering value of
            // 0.675.
            z= Mathf.Lerp(z,-Input.acceleration.x * 180, Time.deltaTime * 80);
            z =Mathf.Clamp(z,-80,80);
            // Dividing the clamped angle by 80 keeps steering within -1..1.
            mouseSteeringInput = - z /80;
            transform.localRotation = Quaternion.Euler(-20,180,-z);
        }
        else
        {
            // Other platforms read the y axis with the opposite sign, so steering is z/80 and the
            // roll is +z.
            z= Mathf.Lerp(z,-Input.acceleration.y * 180, Time.deltaTime * 80);
            z =Mathf.Clamp(z,-80,80);
            mouseSteeringInput =  z /80;
            transform.localRotation = Quaternion.Euler(-20,180,z);
        }
    }
    public virtual void Main ()
    {}
}
