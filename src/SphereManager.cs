/*
 * Links up to two connected devices with the two spheres in the scene. The object named Player 1
 * is left and any other is right, and each connecting device takes the first free slot.
 * Property-change events route a device's messages to its own sphere, so its onJump and onAccel
 * reach the right player. Pause and resume events stop and restart game time. Keys L, T and V
 * toggle the log, send a remote call to the left device, and hide the host while held.
 */
using UnityEngine;
using ObtaNo.Devices;
using ObtaNo.IO;
using ObtaNo;

public class SphereManager : MonoBehaviour
{
    /// <summary>
    /// Static, so every instance of this manager shares the same two slots.
    /// </summary>
    protected static SphereControl left;
    protected static SphereControl right;
    
    protected bool isPaused = false;
    
    private void Start()
    {
        SphereControl[] sphereList = FindObjectsOfType(typeof(SphereControl)) as SphereControl[];
        
        foreach(SphereControl control in sphereList)
        {
            // Any SphereControl not named Player 1 becomes right; if there are several, the last
            // one found wins.
            if (control.gameObject.name == "Player 1")
                left = control;
            else
                right = control;
        }
             
        BMConnection.getInstance().BMStatusChange += OnStatusChange;
        BMConnection.getInstance().DeviceStateChange += new DeviceConnectionStateEvent(OnDeviceStateChange);  
    }
    
    private void OnDestroy()
    {
        BMConnection.getInstance().BMStatusChange -= OnStatusChange;
        BMConnection.getInstance().DeviceStateChange -= OnDeviceStateChange;
    }
    
    
    public void OnStatusChange(BMStatusEvent status, TouchDevice device)
    {
        switch(status)
        {
            case BMStatusEvent.PROPERTY_CHANGED:
                // A device that is in neither slot keeps its current message target.
                if (left.device == device)
                    device.MessageHandler.Client = left;
                else if (right.device == device)
                    device.MessageHandler.Client = right;
                break;
            case BMStatusEvent.PAUSE_GAME:
                isPaused = true;
                // A time scale of zero stops physics steps and all deltaTime-based motion until
                // resume.
                Time.timeScale = 0;   
                break;
            case BMStatusEvent.RESUME_GAME:
                isPaused = false;
                Time.timeScale = 1; 
                break;        
        }
    }
	
	public void Update()
	{
        if (Input.GetKeyUp(KeyCode.L))
        {
            BMConnection.getInstance().showLog =!BMConnection.getInstance().showLog;
        }
        // Only works once the left slot has a device.
        if (Input.GetKeyUp(KeyCode.T) && left.device != null)
        {
            left.device.MessageHandler.Call(left.device, "setReliabilityForTouch", new object[]{1,1} );
        }
        
        // The host is hidden on key-down and shown again on key-up, so it stays hidden only while
        // V is held.
        if(Input.GetKeyDown(KeyCode.V))
        {
        	BMConnection.getInstance().SetHostVisible(false);
        }
        else if(Input.GetKeyUp(KeyCode.V))
        {
            BMConnection.getInstance().SetHostVisible(true);
        }
	}
    
    public void OnGUI()
    {

    }
    
    public void OnDeviceStateChange(INetConnection connection, BMDevice device, ConnectionState fromState, ConnectionState toState)
    {
        switch(toState)
        {
            case ConnectionState.CONNECTING:
                break;
            case ConnectionState.CONNECTED:                
                Debug.Log("GOT THE DEVICE STATE AS CONNECTED" + device);
                // Left is filled first; a third device while both slots are taken gets no sphere.
                // A device that is not a TouchDevice casts to null and leaves the slot empty.
                if (left.device == null)
                {
                    left.device = device as TouchDevice;
                    Debug.Log("SET LEFT AS DEVICE: "  + left.device);
                }
                else if (right.device == null)
                {
                    right.device = device as TouchDevice;                    
                }
                break;
            case ConnectionState.DISCONNECTED:
                // Clearing the slot frees it for the next device that connects.
                if (left.device == device)                
                    left.device = null;
                else if (right.device == device)
                    right.device = null;
                break;
            default:
                break;
        }   
    }    
}
