/*
 * Enables orientation reporting on devices that support it, then copies the controller's
 * orientation onto this object every frame once a device is connected.
 */
using UnityEngine;
using ObtaNo;

public class Orientation : MonoBehaviour {	
	void Start()
	{       
        BMConnection.getInstance().CapabilitiesReceived += OnCaps;
	}      
    
	void OnDestroy()
	{
        BMConnection.getInstance().CapabilitiesReceived -= OnCaps;
	}
    
    void OnCaps(BMDevice device)
    {
        if (BMConnection.getInstance().HasCapability(device, BMCapability.ORIENTATION))
        {
            BMConnection.getInstance().EnableOrientation(device, true);
        }        
    }

	// Update is called once per frame
	void Update () {
        ObtaNo.Devices.TouchDevice device = BMConnection.ControllerDevice;
        if (device != null)
        {
            Quaternion newRot = device.Orientation;
            // Negating x and z keeps the angle but flips the rotation axis's x and z parts,
            // reversing turns about those two axes while leaving turns about y as they are.
            newRot.x *= -1;
            newRot.z *= -1;
            transform.rotation = newRot;
        }
	}
}
