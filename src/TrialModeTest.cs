/*
 * Logs each device's trial-mode change and draws a debug panel that sums up trial status across
 * all connected controller devices. The handler is added in Start and removed in OnDestroy so the
 * connection singleton stops calling this component once it is destroyed.
 */
using System.Linq;
using ObtaNo;
using ObtaNo.Devices;
using UnityEngine;

public class TrialModeTest : MonoBehaviour {
    // Use this for initialization
    void Start () {
        BMConnection.getInstance().TrialModeChange += OnTrialModeChange;
    }

    void OnDestroy() {
        BMConnection.getInstance().TrialModeChange -= OnTrialModeChange;
    }

    private void OnTrialModeChange(TouchDevice device) {
        Debug.Log(device.GetDeviceName() + " is now " + device.TrialMode);
    }
    
    private void OnGUI() {
        var devices = BMConnection.ControllerDevices;
        // With no devices connected, the two Any checks show False and the All check shows True.
        GUILayout.Label("At least one connected device is in Trial Mode: " + devices.Any(d => d.TrialMode == TrialMode.InTrial));
        GUILayout.Label("At least one connected device is connected normally: " + devices.Any(d => d.TrialMode == TrialMode.Normal));
        GUILayout.Label("All connected devices are not in Trial Mode: " + devices.All(d => d.TrialMode != TrialMode.InTrial));
        GUILayout.Space(20);
        GUILayout.Label("Per-Device Status:");
        foreach (var device in devices) {
            GUILayout.Label(device.GetDeviceName() + " is " + device.TrialMode);
        }
    }
	
}
