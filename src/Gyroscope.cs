/*
 * Enables the gyroscope on any device that reports the capability, then nudges this object's
 * position each frame using the controller's gyro rates. The position is also scaled toward the
 * origin each frame, so the object drifts back when the device is still.
 */
using UnityEngine;
using ObtaNo;

public class Gyroscope : MonoBehaviour {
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
        if (BMConnection.getInstance().HasCapability(device, BMCapability.GYROSCOPE))
        {
            BMConnection.getInstance().EnableGyro(device, true);
        }        
    }
	
	void Update()
	{
        ObtaNo.Devices.TouchDevice device = BMConnection.ControllerDevice;
        if (device != null)
        {            
            Vector3 newPos = transform.position;
            Vector3 gyro = device.Gyro;
            // Gyro z moves along negative x and gyro x along y, at 10 units per unit rate per
            // second.
            newPos.x -= 10f * Time.deltaTime * gyro.z;
            newPos.y += 10f * Time.deltaTime * gyro.x;
            // Scaling by (1 - deltaTime) pulls toward the origin; at 0.02 seconds per frame the
            // position shrinks by 2%.
            transform.position = newPos * (1 - Time.deltaTime);
        }
	}
}
