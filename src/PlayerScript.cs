/*
 * Holds one player's controller state from an ObtaNo touch device. The on* handlers turn button
 * state strings into boolean flags, a thumb toggle and a finger-pose number. It also derives a
 * display name from the device name, draws it as a GUI label over mOwner, and shows or hides the
 * device's welcome screen. Start subscribes to the control scheme's layout event and OnDestroy
 * unsubscribes.
 */
using UnityEngine;
using ObtaNo;
using ObtaNo.Devices;

public class PlayerScript : MonoBehaviour {
	
	public GameObject mOwner =null;
	public Texture2D mWelcomeScreen;
	public TouchDevice mBMTouchDevice = null;
	
	[HideInInspector]
	public bool isGrenade;
	[HideInInspector]
	public bool isLeft;
	[HideInInspector]
	public bool isDown;
	[HideInInspector]
	public bool isUp;
	[HideInInspector]
	public bool isRight;
	[HideInInspector]
	public bool isRaise;
	[HideInInspector]
	public bool isLower;
	[HideInInspector]
	public bool isWristLeft;
	[HideInInspector]
	public bool isWristRight;
	
	/// <summary>
	/// Finger pose set by the finger handlers: 0 open, 1 half, 2 closed.
	/// </summary>
	[HideInInspector]
	public int mnFingerState = 0;
	/// <summary>
	/// Flips on each thumb press rather than following whether the button is held.
	/// </summary>
	[HideInInspector]
	public bool isThumb = false;
	
	/// <summary>
	/// Display name drawn by RenderNameTag; it stays unset until SetHumanAndName succeeds.
	/// </summary>
	string mName;
	
	void Awake()
	{
	}
	
	// Use this for initialization
	void Start () {
		// Without a control scheme instance there is nothing to subscribe to, so no layout
		// callback will arrive.
		if (BMControlScheme.Instance == null)return;
		BMControlScheme.Instance.OnDeviceLayoutCreated +=  HandleBMControlSchemeInstanceOnDeviceLayoutCreated;
	}
	
	void OnDestroy () {
		if (BMControlScheme.Instance == null)return;
		// Removes the handler so the scheme stops calling into this destroyed component.
		BMControlScheme.Instance.OnDeviceLayoutCreated -=  HandleBMControlSchemeInstanceOnDeviceLayoutCreated;
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	void OnGUI () {
		RenderNameTag();
	}
	
	public void Respawn()
	{
	}
	
	void SetLayer(int layer) {
    }
	
	public void SetHumanAndName()
	{
 		// Needs mBMTouchDevice to be assigned first; otherwise it logs an error and leaves mName
 		// unchanged.
 		if (mBMTouchDevice == null)
		{
			Debug.LogError( "Error, no touch device to get name from!");
			return;
		}	
		
		
		mName = mBMTouchDevice.GetDeviceName();
        // Strips known suffixes, so "Player's iPhone" becomes "Player".
        mName = mName.Replace("'s iPhone", string.Empty);
        mName = mName.Replace("@gmail.com", string.Empty);
        mName = mName.Replace("@googlemail.com", string.Empty);
        mName = mName.Replace("@googlemail.co.uk", string.Empty);

        char[] lArray = mName.ToCharArray();
        int lAtIndex = -1;
        for (int lIndex = 0; lIndex < mName.Length; lIndex++)
        {
            if (lArray[lIndex] == '@')
            {
                lAtIndex = lIndex;
                break;
            }
        }
        if (lAtIndex != -1) mName = mName.Remove(lAtIndex);
	}
	
	public void Cleanup()
	{
	}
	
	private void HandleBMControlSchemeInstanceOnDeviceLayoutCreated(BMDevice device, BMControlLayout layout) 
	{
		// Layouts for other devices are ignored. After the first match the handler unsubscribes
		// itself, so later layouts for the same device no longer reach it.
		if (device != mBMTouchDevice) return;
		Debug.Log ( "About to upload control schema to ObtaNo device - this is your ONLY chance (0.9.1) to alter the control layout! " );
	
		//once we found the device, let's not bother checking for it from BM again
		if (device == mBMTouchDevice)
			BMControlScheme.Instance.OnDeviceLayoutCreated -= HandleBMControlSchemeInstanceOnDeviceLayoutCreated;
	}
	
	void AddWelcomeScreen(BMDevice device, BMControlLayout layout)
    {
	}
	
	public void ToggleWelcomeScreen(bool visible)
	{
		// Each missing piece (device, layout, or a display object named "welcomescreen") ends the
		// call after logging, before anything is sent to the device.
		if (mBMTouchDevice== null)return;
		Debug.Log ( "Welcome toggling");
		BMControlLayout lBMLayout = BMControlScheme.Instance.GetLayoutForDevice(mBMTouchDevice);
		if (lBMLayout == null)
		{
			Debug.Log ( "Can't toggle,  no layout!");		
			return;
		}
		BMDisplayObject lBMWelcomeScreen = lBMLayout.GetDisplayObject("welcomescreen");
		if (lBMWelcomeScreen == null)
		{
			Debug.Log ( "Can't toggle null welcome screen!");	
			return;
		}
		
		
		// The hidden flag is the inverse of visible.
		lBMWelcomeScreen.hidden= visible==false;
		Debug.Log ( "Set Welcome Screen to  :"+visible );
		
        // Sends this device's control scheme again after the change.
        BMConnection.getInstance().UpdateControlScheme(mBMTouchDevice);
	}
	
	/// <summary>
	/// Each of these directional handlers sets its flag true on the down state and clears it for
	/// any other state string, so the flag mirrors whether the button is held.
	/// </summary>
	public void onWristLeft(string buttonState) {
        if (buttonState == BMButtonStates.DOWN_STATE) {
           isWristLeft = true;
        } else {
            isWristLeft = false;
        }
    }
	public void onWristRight(string buttonState) {
        if (buttonState == BMButtonStates.DOWN_STATE) {
           isWristRight = true;
        } else {
            isWristRight = false;
        }
    }
	
	
	
	public void onLower(string buttonState) {
        if (buttonState == BMButtonStates.DOWN_STATE) {
           isLower = true;
        } else {
            isLower = false;
        }
    }
	public void onRaise(string buttonState) {
        if (buttonState == BMButtonStates.DOWN_STATE) {
           isRaise = true;
        } else {
            isRaise = false;
        }
    }
	

    public void onLeft(string buttonState) {
        if (buttonState == BMButtonStates.DOWN_STATE) {
           isLeft = true;
        } else {
            isLeft = false;
        }
    }
	
	public void onDown(string buttonState) {
        if (buttonState == BMButtonStates.DOWN_STATE) {
            isDown = true;
        } else {
            isDown = false;
        }
    }
	
	public void onUp(string buttonState) {
        if (buttonState == BMButtonStates.DOWN_STATE) {
            isUp = true;
        } else {
            isUp = false;
        }
    }
	
	public void onRight(string buttonState) {
        if (buttonState == BMButtonStates.DOWN_STATE) {
            isRight = true;
        } else {
            isRight = false;
        }
    }
	
	/// <summary>
	/// Only the down state matters: each press flips isThumb, and releases are ignored.
	/// </summary>
	public void onThumb(string buttonState) {
        if (buttonState == BMButtonStates.DOWN_STATE) {
            isThumb = !isThumb;
        } else {
        }
    }
	/// <summary>
	/// The finger handlers also act only on press, so the last pressed pose stays set after
	/// release.
	/// </summary>
	public void onFingersOpen(string buttonState) {
        if (buttonState == BMButtonStates.DOWN_STATE) {
            mnFingerState=0;
        } else {
        }
    }
	public void onFingersHalf(string buttonState) {
        if (buttonState == BMButtonStates.DOWN_STATE) {
            mnFingerState=1;
        } else {
        }
    }
	public void onFingersClosed(string buttonState) {
        if (buttonState == BMButtonStates.DOWN_STATE) {
            mnFingerState=2;
        } else {
        }
    }
	
	public void RenderNameTag()
	{
	// Draws nothing without a device or while no camera is current.
	if (mBMTouchDevice == null)return;
	if (Camera.current == null) return;
        Vector3 pos = mOwner.transform.position;
        Vector3 lScreenPos = Camera.current.WorldToScreenPoint(pos);
        // World-to-screen points count y from the bottom and GUI rectangles from the top, so y is
        // flipped against the screen height.
        lScreenPos.y = Camera.current.GetScreenHeight() - lScreenPos.y;
		
		float lrAlpha=1;

        if (lrAlpha > 0)
        {
            GUI.color = new Color(1, 1, 1, lrAlpha);
			// The box is 72 by 24 pixels, with its corner 32 pixels left of and above the owner's
			// screen point.
			GUI.Box( new Rect(lScreenPos.x-32, lScreenPos.y-32, 72, 24), mName);
        }
	}
}
