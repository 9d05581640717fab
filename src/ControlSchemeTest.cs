/*
 * Test harness for device control layouts: onJump swaps the bg image and the text element between
 * two states on every button message, and onAccel toggles the Jump element's visibility on
 * release. Each change is pushed back to the device with UpdateControlScheme.
 */
using UnityEngine;
using ObtaNo;
using ObtaNo.IO;

public class ControlSchemeTest : MonoBehaviour
{
	public Texture2D tex1;
	public Texture2D tex2;
	
	void Start()
	{
		BMControlScheme.Instance.OnDeviceLayoutCreated += HandleBMControlSchemeInstanceOnDeviceLayoutCreated;
		BMConnection.getInstance().MessageHandler = this;
	}
	
	void OnDestroy()
	{
		BMControlScheme.Instance.OnDeviceLayoutCreated -= HandleBMControlSchemeInstanceOnDeviceLayoutCreated;
	}
	
	void HandleBMControlSchemeInstanceOnDeviceLayoutCreated(BMDevice device, BMControlLayout layout)
	{
		Debug.Log("Layout created for device");
	}
	
	/// <summary>
	/// Any state other than up, including down, shows tex2 with the text down!, so the display
	/// follows the button state directly.
	/// </summary>
	public void onJump(string state)
	{
		BMDevice d = MessageChannel.CurrentDevice;
	    BMControlLayout l = BMControlScheme.Instance.GetLayoutForDevice(d);
	
		BMDisplayObject o = l.GetDisplayObject("bg");
		BMDisplayObject t = l.GetDisplayObject("text");			
		Debug.Log("got the fire button " + state);
	
		if(state == "up")
		{			
			o.UpImage = tex1;
			t.text = "up!";
		}
		else
		{
			o.UpImage = tex2;
			t.text = "down!";
		}
		
		// Without this push the device would keep showing the old image and text.
		BMConnection.getInstance().UpdateControlScheme(d);
	}
	
	public void onAccel(string state)
	{
		BMDevice d = MessageChannel.CurrentDevice;
	    BMControlLayout l = BMControlScheme.Instance.GetLayoutForDevice(d);
		
		BMDisplayObject o = l.GetDisplayObject("Jump");
		
		Debug.Log("got the accel button " + state);
		
		// Only releases toggle visibility, so each full press and release flips it once.
		if(state == "up")
		{
			o.hidden = !o.hidden;
			BMConnection.getInstance().UpdateControlScheme(d);
		}
	}
}
