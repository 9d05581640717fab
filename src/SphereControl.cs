/*
 * Rolling sphere driven by a device. While accelerate is held and the sphere is grounded, it is
 * pushed along the camera-to-sphere direction turned by the device's tilt. Otherwise, when
 * grounded, its horizontal speed is damped. Being grounded comes from touching the object named
 * Terrain, and hard impacts make the device vibrate. OnGUI shows device status in the sphere's own
 * camera view and a name tag above the sphere in every other camera.
 */
using UnityEngine;
using ObtaNo.Devices;
using ObtaNo;

public class SphereControl : MonoBehaviour {
	public float SphereSpeed = 20;
	public float DecelDamp = 0.9f;
	
	public Camera chaseCam;
	protected bool isAccel = false;
	
	/// <summary>
	/// True while touching Terrain; cleared on leaving it or on jumping.
	/// </summary>
	public bool isGrounded = false;
	
	/// <summary>
	/// Set and cleared by SphereManager as devices connect and disconnect.
	/// </summary>
	public TouchDevice device = null;
	
	protected GUIStyle textStyle;
	
	protected PalmDevice pd;
		
	
	protected void Start()
	{
		textStyle = new GUIStyle();
		textStyle.alignment = TextAnchor.MiddleCenter;
		textStyle.normal.textColor = Color.white;
		textStyle.wordWrap = true;
	}
	
	protected void OnGUI()
	{		
		GUI.depth = 100;
		if (device == null)
		{
			GUI.Box(chaseCam.pixelRect,string.Empty);
			GUI.Box(chaseCam.pixelRect, name + " Waiting for device ", textStyle);
		}
		else
		{
			GUI.Box(chaseCam.pixelRect, device.acceleration.x + " "+ device.acceleration.y + " " + device.acceleration.z, "label");                
		}
		
		foreach(Camera c in Camera.allCameras)
		{
			if (c == chaseCam) continue;
			
			Vector3 labelPos = c.WorldToScreenPoint(transform.position + new Vector3(0, 1.5f, 0)); 
			// Positive z means the sphere is in front of that camera.
			if (labelPos.z > 0)
			{
				GUI.BeginGroup(c.pixelRect);
				Rect smallRect = c.pixelRect;
				smallRect.x -= 40;
				// The test area is widened by 40 pixels on each side, so a tag is still drawn when
				// the sphere is near a side edge.
				smallRect.width += 80;
				
				if (smallRect.Contains(labelPos))
				{     
					// The offset shrinks with distance, from 50 at z of 0 to 20 from z of 600 on.
					float offset = 20 + Mathf.Clamp01((600 - labelPos.z) / 600) * 30;
					string deviceText = device == null ? "Waiting for Device" : device.GetDeviceName();
					// Coordinates are made relative to the camera's group, and y is flipped
					// because screen y grows upward while GUI y grows downward.
					GUI.Label(new Rect(labelPos.x - 40 - c.pixelRect.x, c.pixelRect.height - labelPos.y - 30 - offset, 80, 60), deviceText, textStyle);
				}
                GUI.EndGroup();	
			}		
		}
	}
	
	protected void FixedUpdate()
	{
		if ((device != null) && isAccel && isGrounded)
		{
			Vector3 dir = transform.position - chaseCam.transform.position;
			// The push stays horizontal, so accelerating never lifts the sphere.
			dir.y = 0;
			
			// Tilt steers the push: an acceleration y of 0.5 turns it by -70 degrees about the up
			// axis.
			float angle = -device.acceleration.y * 140;
			
			Quaternion q = Quaternion.AngleAxis(angle, Vector3.up);
			
			dir = (q * dir).normalized * SphereSpeed;
			
	        rigidbody.AddForce(dir, ForceMode.Acceleration);	
		}
		else 
			if (isGrounded)
		{
            Vector3 v = rigidbody.velocity;
            // The opposing force is 0.9 of the horizontal velocity per physics step; zeroing y
            // leaves falling to gravity.
            v = v * DecelDamp;
            v.y = 0;
		    rigidbody.AddForce(-v, ForceMode.Acceleration);
		}
	}
	
	
	protected void OnCollisionEnter(Collision collisionInfo) {
		int threshold = 9;
		
		if (collisionInfo.gameObject.name == "Terrain")
		{
			// The threshold is chosen before isGrounded is set: 14 when landing, 20 when already
			// on the ground, and 9 for anything other than Terrain.
			threshold = isGrounded ? 20 : 14;	
			isGrounded = true; 
		}
   
        if ((collisionInfo.impactForceSum.magnitude > threshold) && (device != null)) {
            BMConnection.getInstance().Vibrate(device);
        }
    }
	
	protected void OnCollisionExit(Collision collisionInfo) {
		if (collisionInfo.gameObject.name == "Terrain")
			isGrounded = false;
	}
	
	
	public void onJump(string buttonState)
	{
		if ((buttonState == BMButtonStates.DOWN_STATE) && isGrounded)
		{
			// Clearing isGrounded at once stops repeated presses from stacking the 8-unit upward
			// boost before the sphere leaves the ground.
			isGrounded = false;
			rigidbody.velocity = rigidbody.velocity + (new Vector3(0, 8, 0));
		}
	}	
	
	public void onAccel(string buttonState) {
		if (buttonState == BMButtonStates.DOWN_STATE)
			isAccel = true;
		else if (buttonState == BMButtonStates.UP_STATE)
			isAccel = false;
						
	}
}
