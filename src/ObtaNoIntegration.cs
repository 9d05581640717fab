using System.Collections.Generic;
using ObtaNo;
using ObtaNo.Devices;
using ObtaNo.IO;
using UnityEngine;

/// <summary>
/// Handlers are added in Start and removed in OnDestroy, so the BMConnection singleton never calls
/// into a destroyed component.
/// </summary>
public class ObtaNoIntegration : MonoBehaviour
{
    

    
    public List<GameObject> maPlayers;

    // Use this for initialization

    void Start()
    {
        maPlayers = new List<GameObject>();
        

        //listen for BMStatus events
        BMConnection.getInstance().BMStatusChange += OnStatusChange;

        //listen for device update events        
        BMConnection.getInstance().DeviceStateChange += OnDeviceStateChange;
    }

    void OnDestroy()
    {
        BMConnection.getInstance().BMStatusChange -= OnStatusChange;
        BMConnection.getInstance().DeviceStateChange -= OnDeviceStateChange;
    }

    private int mnConnect;

    // Update is called once per frame

    void Update()
    {

    }
    //player connected or player disconnected if you need to update things after either of those events happens in the client do that here
    public void OnStatusChange(BMStatusEvent status, TouchDevice device) {
        switch (status) {
            //called when a new device was connected
            case BMStatusEvent.BMStatusConnectSuccess:
                //iterate our players and see if any player has this device as its touchDevice
                for (int i = 0; i < maPlayers.Count; i++) {
                    // Only matches players already added by the CONNECTED case in
                    // OnDeviceStateChange, which sets mBMTouchDevice.
                    TouchDevice lBMDev = maPlayers[i].GetComponent<PlayerScript>().mBMTouchDevice;
                    //if it was found attach the device to the client that created it so when the client recieve messages on it they know how to route the messages
                    if (lBMDev == device) device.MessageHandler.Client = maPlayers[i].GetComponent<PlayerScript>();
                }
                mnConnect++;
                break;
            //called when a new device is waiting to get into a game
            case BMStatusEvent.BMStatusNewWaitingDevice:
                //not much to do here since nothing has been connected yet  
                break;

            //called when a device is forcefully disconnected probably because of an error, but could be used other times by the framework
            case BMStatusEvent.BMStatusDeviceForceDisconnected:
                //probably wont need to do anything here since you already know a device has been disconnected form device updates
                break;
        }
    }

    public void OnDeviceStateChange( INetConnection connection, BMDevice device, ConnectionState fromState, ConnectionState toState ) {
        switch( toState ) {
            case ConnectionState.CONNECTED:
                //set the device to be a gamepad   
                
                BMConnection.getInstance().SetControlMode( device, ControlMode.GAMEPAD, "" );

                GameObject lSpawnedPlayer;
                

                // Needs "_GameManager" with a GameManagerScript in the scene.
                GameObject lGM = GameObject.Find("_GameManager");
                GameManagerScript lGMScript = lGM.GetComponent<GameManagerScript>();
                // If the attract mode is enabled, cancel it now.
                if (maPlayers.Count == 0)
                {
                    Debug.Log("CANCEL ATTRACT MODE NOW!");
                }
                // Every connection gets the same "ForeArm" object, so the latest device overwrites
                // mBMTouchDevice and the object can appear in the list more than once.
                lSpawnedPlayer = lGMScript.SpawnPlayer();

                // An explicit cast, which throws if the device is not a TouchDevice.
                lSpawnedPlayer.GetComponent<PlayerScript>().mBMTouchDevice = (TouchDevice)device;
                lSpawnedPlayer.GetComponent<PlayerScript>().SetHumanAndName();
                maPlayers.Add(lSpawnedPlayer);
                
                break;
            
            //called when a device is disconnecting from the game but before its actually disconnected            
            case ConnectionState.DISCONNECTING:
                Debug.Log("Player ABOUT to disconnect");
                break;

            //called when a device is completely disconnected and you need to make sure all references to it are cleaned up
            case ConnectionState.DISCONNECTED:
                for (int i = 0; i < maPlayers.Count; i++) {
                    if (maPlayers[i].GetComponent<PlayerScript>().mBMTouchDevice == device) {
                        // Cleanup is called while the object still exists. Unity destroys it at
                        // the end of the frame.
                        maPlayers[i].GetComponent<PlayerScript>().Cleanup();
                        UnityEngine.Object.Destroy(maPlayers[i]);
                        maPlayers.RemoveAt(i);
                    }
                }
                
                // An empty player list only logs here.
                if (maPlayers.Count == 0)
                {
                    Debug.Log("Robin TODO - ENTER ATTRACT MODE");
                }
                break;
        }
    }

    public void onNavigationString(string navstring) {
        // These strings are recognised but do nothing, and unknown strings are ignored.
        switch (navstring) {
            case "activate":
                break;
            case "right":
            case "down":    
               break;
            case "left":
            case "up":
               break;
        }
    }

    public void onJump(string ButtonState) {
        // Only logs, and ignores the button state.
        Debug.Log("THIS IS SETUP INCORRECTLY!");
    }
    
    

}
