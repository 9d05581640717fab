/*
 * Builds a five-item menu of buttons, a text field and a slider, and drives it from device
 * navigation strings. selectedIndex marks the focused element: right or down move forward, left or
 * up move back, both wrapping, and activate runs the current element. During OnGUI each element
 * draws itself, the selected one takes the control name focus, and FocusControl then highlights
 * it. Elements write status text into output, which is shown at the right. Connected devices are
 * switched to navigation mode.
 */
using UnityEngine;
using ObtaNo.IO;
using ObtaNo;
using System.Collections.Generic;
using ObtaNo.Devices;

public class DemoMenu : MonoBehaviour {
    public string output = string.Empty;
    public List<SelectableElement> elements;
    public int selectedIndex = 0;
    public GUISkin skin;
	
	void Awake()
	{
        SettingsManager.SetRequiredVersion(new System.Version(1, 0, 0));
	}
	
	// Use this for initialization
	void Start () {
        // Every element gets this form as a back-reference and reads elements and selectedIndex
        // from it while drawing.
        elements = new List<SelectableElement>();
		
		elements.Add(new BMButton(this, "About ObtaNo", new Rect(10, 10, 200, 20), ButtonPressOne));
        elements.Add(new BMButton(this, "About this App", new Rect(10, 40, 200, 20), ButtonPressTwo));
        elements.Add(new BMButton(this, "Get ObtaNo", new Rect(10, 70, 200, 20), ButtonPressThree));
        elements.Add(new BMTextField(this, "Player Name", new Rect(10, 100, 200, 20)));
        elements.Add(new BMSlider(this, "Sensitivity", new Rect(10, 130, 200, 40)));
		
        // Makes the form the default message target; the slider and text field take over and hand
        // it back while in use.
        BMConnection.getInstance().MessageHandler = this;              
        BMConnection.getInstance().DeviceStateChange += new DeviceConnectionStateEvent(OnDeviceStateChange);  
	}
	
	void OnDestroy () {
        BMConnection.getInstance().DeviceStateChange -= OnDeviceStateChange;
	}

    private void ButtonPressOne()
    {
        output = "ObtaNo is great!";
    }

    private void ButtonPressTwo()
    {
        output = "This app shows how to make your own menu!";
    }

    private void ButtonPressThree()
    {
        output = "http://www.playobtano.com";
    }
    
    public void OnDeviceStateChange(INetConnection connection, BMDevice device, ConnectionState fromState, ConnectionState toState)
    {
        switch (toState)
        {
            case ConnectionState.CONNECTED:
                BMConnection.getInstance().SetControlMode(device, ControlMode.NAVIGATION, string.Empty);
                break;
        }
    }

    public void SelectNext()
    {
        // Focus is moved off the old element before the index changes, so exactly one element
        // reports as selected; with five elements, index 4 wraps to 0.
        elements[selectedIndex].LoseFocus();
        selectedIndex++;
        if (selectedIndex >= elements.Count)
        {
            selectedIndex = 0;
        }
        elements[selectedIndex].Focus();        
    }

    public void SelectPrevious()
    {
        // Going back from index 0 wraps to the last element, index 4 with five elements.
        elements[selectedIndex].LoseFocus();
        selectedIndex--;
        if (selectedIndex < 0)
        {
            selectedIndex = elements.Count - 1;
        }
        elements[selectedIndex].Focus();
    }

    public void onNavigationString(string navstring)
    {
        // Unknown strings are ignored.
        switch (navstring)
        {
            case "activate":
                elements[selectedIndex].Activate();
                break;
            case "right":
            case "down":
                SelectNext();
                break;
            case "left":
            case "up":
                SelectPrevious();
                break;
        }
    }

    public void SelectItem(SelectableElement element)
    {
        // An element not in the list sets the index to -1.
        selectedIndex = elements.IndexOf(element);                
    }

    private void OnGUI()
    {
        GUI.skin = this.skin;
        GUILayout.Space(20);

		GUILayout.BeginHorizontal();
        GUILayout.Space(10);
		// ControllerDevice is null until a device connects, which the label shows.
		if (BMConnection.ControllerDevice == null)
		{
        	GUILayout.Label("Waiting for device to connect");	
		}
		else
		{
        	GUILayout.Label(BMConnection.ControllerDevice.GetDeviceName());			
		}
		GUILayout.EndHorizontal();
        GUILayout.BeginArea(new Rect(0, 40, 300, 400));                        

        foreach(SelectableElement element in elements)
        {
            element.Draw();
        }
        
        // This runs after all elements have drawn, because the focus name is only set while the
        // selected element draws.
        GUI.FocusControl("focus");
        
        GUILayout.EndArea();

        GUI.Label(new Rect(300, 20, 500, 30), output);
    }
}
