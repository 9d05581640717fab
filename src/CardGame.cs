/*
 * Gives each device layout five randomly textured cards, named Card1 to Card5, when the layout is
 * created. onShuffle re-deals on a button-up and pushes the layout to the device whose message is
 * being handled. onAccel toggles the Jump element's visibility on button-up.
 */
using UnityEngine;
using ObtaNo;
using ObtaNo.IO;
using System;

public class CardGame : MonoBehaviour {
    public Texture2D tex1;
    public Texture2D tex2;
    public Texture2D[] textures;
	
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
		ShuffleLayout(layout);
	}
	
	/// <summary>
	/// Each of the five cards picks a texture independently, so duplicates are possible; an empty
	/// textures array makes the indexing throw.
	/// </summary>
	void ShuffleLayout(BMControlLayout layout)
	{
		System.Random r = new System.Random();
		for (int i = 1; i <= 5; i++)
		{
			layout.GetDisplayObject("Card" + i).UpImage = textures[r.Next(textures.Length)];
		}
	}
	
	public void onShuffle(string state)
	{
		BMDevice d = MessageChannel.CurrentDevice;
	    BMControlLayout l = BMControlScheme.Instance.GetLayoutForDevice(d);
	
		Debug.Log("got the fire button " + state);
	
		// Only the up state re-deals, but the layout is pushed to the device for every state.
		if(state == "up")
		{			
			this.ShuffleLayout(l);
		}
		
		BMConnection.getInstance().UpdateControlScheme(d);
	}
	
	public void onAccel(string state)
	{
		BMDevice d = MessageChannel.CurrentDevice;
		BMControlLayout l = BMControlScheme.Instance.GetLayoutForDevice(d);		
		BMDisplayObject o = l.GetDisplayObject("Jump");
		
		Debug.Log("got the accel button " + state);
		
		if(state == "up")
		{
			// Visibility flips once per release and is pushed to the device only then.
			o.hidden = !o.hidden;
			BMConnection.getInstance().UpdateControlScheme(d);
		}
	}
}
