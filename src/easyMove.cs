/*
 * Rotates this object from a remote controller's tilt and draws its touches; Start registers this
 * component as the connection's message handler, then Update and OnGUI poll the shared controller
 * device each frame, skipping work while it is null.
 */
using System;
using UnityEngine;
using ObtaNo;
using ObtaNo.Devices;

[System.Serializable()]
public class easyMove : MonoBehaviour
{
	public easyMove()
	{
	}
	
	public virtual void Start()
	{
		BMConnection.getInstance().MessageHandler = this;
	}
	
	public virtual void Update()
	{
		if (BMConnection.ControllerDevice != null)
		{
			var accel = BMConnection.ControllerDevice.acceleration;
			// Zeroing z keeps only x and y tilt, which is converted to local space and applied as
			// degrees, times 4, each frame.
			accel.z = 0;
			transform.Rotate(transform.InverseTransformDirection(accel) * 4 );
		}
	}
	
	public virtual void OnGUI()
	{
		var device = BMConnection.ControllerDevice;
		if (device != null && !(device.touches == null))
		{
			var line = "Touches: \n";
			for(var i=0;i < device.touches.Length; i++)
			{
				// Normalised positions scale to pixels: x 0.5 on an 800-wide screen puts the box
				// at 400.
				GUI.Box(new Rect(device.touches[i].NormalisedPosition.x*Camera.main.GetScreenWidth(), device.touches[i].NormalisedPosition.y*Camera.main.GetScreenHeight(), 10, 10), device.touches[i].touchID.ToString());
				line = ""+line + device.touches[i].phase+" "+ device.touches[i].NormalisedPosition.y+" \n";
			}
			GUI.Label (new Rect (16,16,100,100), line);
		}
	}
	
	public virtual void onFire(string state)
	{
		Debug.Log("got the fire button "+ state);
	}
	
	public virtual void Main()
	{
	}
}
