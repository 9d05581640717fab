using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

#region ObtaNo Core Classes

using ObtaNo;
using ObtaNo.Discovery;
using ObtaNo.IO;
using ObtaNo.Devices;
using ObtaNo.Util;
using ObtaNo.Util.Logging;

#endregion

/// <summary>
/// Core ObtaNo manager.
/// 
/// This is the core class that manages connections, authentication, and device communication.
/// </summary>

[RequireComponent (typeof(ObtaNoAuthenticationModule))]
public class BMConnection : MonoBehaviour 
{
	public delegate void	CapabilitiesReceivedHandler 		( BMDevice device );
	
	/// <summary>
	///  Public textures for the prefab Unity editor settings
	/// </summary>
	public Texture2D 	bmLogo;
	public Texture2D 	bmLogoWithDevice;
	public Texture2D 	bmLogoError;
	public Texture2D 	bmLogoWithConnection;
	public Texture2D	bmLogoColor;
	public Texture2D	infoIcon;
	public Texture2D	errorIcon;
	public Texture2D	connectIcon;
	public Texture2D	disconnectIcon;
	
	// Instance member variables
	private SocketDiscoveryService 	registryServer;
	private SmartConnection 		connection;
	private static BMConnection 	instance;
	private static UnityDevice 		unityDevice;
	protected static TouchDevice 	dToConnect;
	private static DeviceManager 	DM;
	private ByteChannel 			byteChannel;
	private Dictionary<BMDevice, int> capabilities = new Dictionary<BMDevice, int>();
	private object 					messageClient;
	
	
	private static ILogger logger = new UnityLogger();
	
	/// <summary>
	/// Variables available on the inspector
	/// </summary>
	public String ApplicationName = "ObtaNo App";
	public int DevicesAllowed = 1;
	public String RegistryHost = "registry.example";
	public LogLevel LoggingLevel = LogLevel.DEBUG;
	protected bool AutoDisplayOnAvailable = true;
	
	protected string deviceId = "";			//Will be set when building the HTML
	protected string portalId = "";			// Optional Portal ID
	
	private static bool brassInitialized = false;

	protected bool keyboardControl = true;
  
  	protected Rect buttonRect;		//Rectangle for the logo icon
	
	protected bool   iconIsNotifying = false;
	protected	Vector2	iconOffset = Vector2.zero;
	
	public event DeviceConnectionStateEvent DeviceStateChange;
	
	public event BMStatusEventDelegate BMStatusChange;
	
	public event ServerErrorEvent ServerError;
	
	public event Action<TouchDevice> TrialModeChange;
	
	public event CapabilitiesReceivedHandler CapabilitiesReceived;
	
  	public static List<TouchDevice> ControllerDevices = new List<TouchDevice>();
  	
  	private Vector2 logScrollPosition = Vector2.zero;
  	public bool showLog = false;
  	private string logOutput = "";

	/// <summary>
	/// Internal Error Display Variables
	/// </summary>
	public bool hasFatalError = false;
	public static string fatalErrorMsg = "";
	public Vector2 LogoPosition = new Vector2( 10, 10 );

	protected bool buttonVisible = true;
	
	/// <summary>
	/// Wobbles the logo three times, with a pause of a quarter second of real time after each
	/// wobble. iconIsNotifying stays true the whole time, so ShowNotification never starts a second
	/// copy.
	/// </summary>
	private IEnumerator UpdateNotification() {
		iconIsNotifying = true;
		for( int j = 0; j < 3; ++j )
		{
			float f = 0f;
			while( f++ < 30)
			{
				// Ten half-sine cycles over 30 frames, peaking at 6 pixels. OnGUI subtracts
				// iconOffset.y from the logo's y, so positive values lift the logo.
				iconOffset.y = Mathf.Sin( f/30f * Mathf.PI * 10 ) * 6;
				yield return new WaitForEndOfFrame();
			}
			
			// realtimeSinceStartup is used so the pause still ends when Time.timeScale is zero.
			float t = Time.realtimeSinceStartup;
			while( Time.realtimeSinceStartup - 0.25f < t )
			{
				yield return new WaitForEndOfFrame();
			}
		}
		iconOffset.y = 0;
		iconIsNotifying = false;
		yield return null;
	}
	
	internal void ShowNotification()
	{
		// A notification that arrives mid-wobble is dropped, not queued.
		if( iconIsNotifying )
			return;
		StartCoroutine( UpdateNotification() );
	}
	
	/// <summary>
	/// Shortcut to get our current device.  Null in the case there are no devices.
	/// </summary>
	public static TouchDevice ControllerDevice
	{
		get {
			// The first connected device counts as the controller. ReleaseControllingDevices and
			// OnDeviceDisconnected rely on index 0 being that device.
			if( ControllerDevices.Count > 0 )
				return ControllerDevices[0];
			return null;
		}
	}
	
	/// <summary>
	/// The listener that receives device messages once the control scheme has been sent.
	/// </summary>
	public object MessageHandler
	{
		get {
			return messageClient;
		}
		set {
			messageClient = value;
		}
	}
	
	public bool DebugMode 
	{
		get {
			return debugMode;
		}
		set {
			this.debugMode = value;
		}
	}
	
	/// <summary>
	/// The screen rectangle of the logo button.
	/// </summary>
	public Rect ButtonRect
	{
		get { return buttonRect; }
	}
	
	/// <summary>
	/// Static getter for accessing the public instance of our BMConnection object (this class)
	/// using BMConnection.getInstance()
	/// </summary>
	public static BMConnection getInstance() 
	{
		if ( instance == null ) {
            // Falls back to a scene search the first time. This returns null, and logs every call,
            // until some BMConnection exists.
            instance =  FindObjectOfType( typeof( BMConnection ) ) as BMConnection;
			if( !instance ) 
			{
				logger.Error(
     		     	    "There needs to be one active ObtaNoDetection script on a GameObject in your scene."
  		   		 );
			}
		}
		return instance;
	}
	
	/// <summary>
	/// Setup our singleton instance
	/// </summary>
	protected void Awake()
	{
		// A second BMConnection, such as one in a later scene loaded while the first survives
		// through DontDestroyOnLoad, destroys itself before it touches any shared static state.
		// getInstance, called by another script's earlier Awake, may already have found this one.
		if( instance != null && instance != this )
		{
			DestroyImmediate( gameObject ); // kill this other one!
			return;
		}
		
		// The log level is applied here, before Start replaces the logger, so early messages
		// already respect the inspector setting.
		LoggerFactory.LogLevel = LoggingLevel;

		instance = this;
		
		DontDestroyOnLoad( this.gameObject );	// keep me around!
		
		// position button for logo for use in OnGUI
		buttonRect = new Rect( LogoPosition.x, Screen.height - LogoPosition.y - 47, 117, 47 );
	}

	protected void ThrowError( string msg, bool isFatal )
	{
		this.hasFatalError = isFatal;
		fatalErrorMsg = msg;
	}

	// Now setting up connection here. This is very weird, but we have to wait until
	// the DDP is established because Flash is handling not setup variables passed in from
	// the HTML.
	public void Setup()
	{
		logger.Info( "Setting up ObtaNo: {0}", Application.platform );
		
		if( connection == null )
		{
            connection = new SmartConnection( 9049, 9013 );
		}
		
		// Handlers are cleared before they are re-added, so repeated Setup calls don't fire each
		// handler several times.
		connection.ClearEvents();
		
		connection.DeviceStateChange 	+= OnDeviceStateChange;
		connection.ServerError		 	+= OnServerError;
		connection.DeviceConnectFailed	+= OnDeviceConnectFailed;
		
		if( !connection.EstablishConnection() ) return;  // had issues establishing connection

		// The local device, channel, registry lookup and device manager are created only once per
		// process, because the flag is static. A later Setup, for example after Reconnect, only
		// rebuilds the connection and hands it the local device.
		if( !brassInitialized )
		{
			brassInitialized = true;
	
			logger.Debug( "Device Id: " + deviceId );
			// deviceId must be set by this point, either by Start or through SetHostId from the
			// browser before Setup runs.
			unityDevice = new UnityDevice( ApplicationName, deviceId );	
            
            
			connection.SetLocalDevice( unityDevice );
			byteChannel = new ByteChannel();
			unityDevice.AddChannel(byteChannel);
			// Tell unity it can share mainthread calls
			unityDevice.MessageHandler.Client = this;

            // Uses the first address the DNS lookup returns. The registry listens on port 8088.
            System.Net.IPHostEntry hostEntry = System.Net.Dns.GetHostEntry( RegistryHost );
            System.Net.IPAddress[] addresses = hostEntry.AddressList;

            SocketDiscoveryService.RegistryServiceAddress = new BMAddress( addresses[0].ToString(), 8088, 8088 );
			
            // In the web player the socket policy must be fetched from port 843 before any socket
            // to the registry is allowed. Other platforms skip that check.
            if( !Application.webSecurityEnabled || Security.PrefetchSocketPolicy( SocketDiscoveryService.RegistryServiceAddress.address.ToString(), 843 ) )
            {

                registryServer = new SocketDiscoveryService(unityDevice);

                
                DM = DeviceManager.GetInstance().Initialize(registryServer);

                DM.DeviceAdded += DM_DeviceAdded;
                DM.DeviceKilled += DM_DeviceKilled;
                DM.Start();
            }
            else
            {
                logger.Error( "Failed to get policy file " + SocketDiscoveryService.RegistryServiceAddress.address );
                BMNotification.Show( "Failed to get policy from Registry", BMNotificationType.ERROR );
            }
		}
		else
		{
			connection.SetLocalDevice( unityDevice );
		}

	}

	public void SetHostId( string id )
	{
		deviceId = id;
		logger.Debug( "Set the host ID: " + id );
	}

	public void SetPortalId( string id )
	{
		portalId = id;
		logger.Debug( "Set the portal ID: " + id );
	}
	public string GetPortalId()
	{
		return portalId;
	}
	private bool debugMode = true;
	/// <summary>
	/// Start with method.
	/// 
	/// For Unity
	/// </summary>
	protected IEnumerator Start()
	{
		ObtaNoAuthenticationModule authentication = GetComponent<ObtaNoAuthenticationModule>();
		// Without an app ID, Setup never runs, so no connection or discovery starts.
		if( authentication.appID == "" )
		{
			logger.Error( "No authentication data found for ObtaNo.  Please complete the registration form on the ObtaNo prefab." );
			yield break;
		}

    	BMPopupNotification.startPositionX = LogoPosition.x;
    	// Popups start 120 pixels above the bottom edge, offset by LogoPosition.y, which puts them
    	// above the logo.
    	BMPopupNotification.startPositionY = Screen.height - LogoPosition.y - 120;
		BMPopupNotification.infoIcon = infoIcon;
		BMPopupNotification.errorIcon = errorIcon;
		BMPopupNotification.disconnectIcon = disconnectIcon;
		BMPopupNotification.connectIcon = connectIcon;
    	
		SettingsManager.UID = authentication.appID;
		SettingsManager.isSeriouslyFunControlled = true;
		SettingsManager.WRITE_BUFFER_SIZE = 1024;
		
		// Set the Unity Logger
		LoggerFactory.SetLogger( logger );
		
		// A random host ID from 0 to 19,999,999. If the browser supplies IDs through SetHostId,
		// they replace it before Setup.
		deviceId = "UnityPlayer" + UnityEngine.Random.Range( 0, 20000000 );
		
		// When the page asks for IDs, Setup is deferred. The page is expected to call back into
		// this object by its GameObject name, then trigger Setup.
		if( Application.srcValue.Length > 0 && Application.srcValue.Contains("requestIds") )
		{
				Application.ExternalCall( "bmRequestIds", this.gameObject.name );
		}
		else	// Not Initiating From Browser
		{
			Setup ();
		}
	}
   
  	/// 
	/// Call this somewhere in the script if you want to send a kill to
	/// the device with the given identifier.
	///
	public void onKillEvent( string deviceId )
	{
		KillDevice( deviceId ); 
	}
	
	/// <summary>
	/// Kill a specific device with a specific identifier.  This is intended for when people
	/// are no longer playing and are still connected up to the host.
	/// </summary>
	/// <param name="deviceId">
	/// A <see cref="System.String"/>
	/// </param>
	public void KillDevice( string deviceId )
	{
		BMDevice bmd = DeviceStore.GetInstance().GetDevice( deviceId );
		if( bmd != null )
		{
			connection.KillDevice( bmd );
		}
	}
	
	private void DM_DeviceKilled (BMDevice device)
	{
	}
	
	private void DM_DeviceAdded( BMDevice device )
	{
		// Devices beyond DevicesAllowed are killed as soon as they are discovered. A value of 0
		// rejects every device.
		if( ControllerDevices.Count >= DevicesAllowed )
		{
			KillDevice( device.GetDeviceId() ); // Dont want it anymore...
			return;
		}
		ConnectDevice( device );
	}
	
	internal void iPhonesAvailable_SFCStatusChange( BMStatusEvent status, TouchDevice device )
	{
		if( BMStatusChange != null )
		{
			BMStatusChange( status, device );
		}
	}
	
	internal void OnServerError( ObtaNoException exception )
	{
		if( ServerError != null )
		{
			ServerError( exception );
		}
		
		logger.Error( "FATAL ERROR: {0} -- {1}", exception.type, exception.message );
		
		// Socket errors are ignored while a controller is still connected. Only address already in
		// use (10048 on Windows) is treated as fatal.
		if( exception.type == ObtaNoException.SOCKET_ERROR )
		{
			ObtaNoSocketException be = exception as ObtaNoSocketException;
			System.Net.Sockets.SocketException se = be.exception;
			if( ControllerDevice != null && ControllerDevice.GetConnectionState() == ConnectionState.CONNECTED )
			{
				// ignore, this is probably a keepalive error or something
				return;
			}
			// Only the first fatal message is kept, so the root cause isn't overwritten by
			// follow-up errors.
			if( se.SocketErrorCode == System.Net.Sockets.SocketError.AddressAlreadyInUse )
			{
				ReleaseControllingDevices();
				if( !hasFatalError )
				{
					hasFatalError = true;
					fatalErrorMsg = "This connection is already bound.\n  Make sure only one instance of the game\n is running or try and\n restart your browser.";
				}
			}
		}
		else if( exception.type == ObtaNoException.FATAL_ERROR )
		{
			ReleaseControllingDevices();
			if( !hasFatalError )
			{
				hasFatalError = true;
				fatalErrorMsg = exception.message;
			}
		}
	}
	
	/// <summary>
	/// This method provides overall logging of device state changes and will delegate
	/// out to our handlers that listen for specific devices being turned on or off.
	/// </summary>
	/// <param name="connection">
	/// A <see cref="ObtaNo.IO.INetConnection"/>
	/// </param>
	/// <param name="device">
	/// A <see cref="ObtaNo.BMDevice"/>
	/// </param>
	/// <param name="fromState">
	/// A <see cref="ObtaNo.IO.ConnectionState"/>
	/// </param>
	/// <param name="toState">
	/// A <see cref="ObtaNo.IO.ConnectionState"/>
	/// </param>
	internal void OnDeviceStateChange( INetConnection connection, BMDevice device, ConnectionState fromState, ConnectionState toState )
	{
		// Internal handlers run before listeners of DeviceStateChange, so ControllerDevices is
		// already up to date when they see the event.
		switch( toState )
		{
		case ConnectionState.AVAILABLE:
			OnDeviceAvailable( device as TouchDevice );
			break;
		case ConnectionState.CONNECTED:
			OnDeviceConnected( device as TouchDevice );
			break;
		case ConnectionState.DISCONNECTED:
			OnDeviceDisconnected( device as TouchDevice );
			break;
		}
		
		if( DeviceStateChange != null )
		{
			DeviceStateChange( connection, device, fromState, toState );
		}
	}
	
	/// <summary>
	/// This updates our host registration information with registry server and causes
	/// our host registration interval to be reset to 60s from the last update.
	/// </summary>
	public void UpdateRegistryDetails()
	{
		registryServer.update();
	}
	
	/// <summary>
	/// Sets whether the host should observe windows or is already observed.
	/// </summary>
	/// <param name="visible">
	/// If set to <c>true</c> visible.
	/// </param>
	public void SetHostVisible( bool visible )
	{
		if( registryServer != null )
		{
			registryServer.SetHostVisible( visible );
		}		
	}
	
	/// <summary>
	/// Sets the control mode. This will affect whether the device is in preview mode where it will send errors to both the host
	/// and to the phone, or if it is in OnlyLog mode where the device will only send notifications out to the portal, but the phone
	/// letting the user know there was an error.  This is useful for when we know our portal (host) is no longer observing the game
	/// and we no longer need to notify the user of an error.
	/// </summary>
	/// <param name="device">
	/// The BMDevice where the control mode should be set.
	/// </param>
	/// <param name="mode">
	/// The new ControlMode for the device.
	/// </param>
	public void SetControlMode( BMDevice device, ControlMode mode )
	{
		SetControlMode( device, mode, "" );
	}

	/// <summary>
	/// Sets the control mode with the specified device and with a string parameter. The string parameter supplies an optional
	/// message that should presented for things like "ResetDevice" where the reset button has been clicked and you want the
	/// device to present "You have been logged out" or "Disconnected"
	/// 
	/// </summary>
	/// <param name='device'>
	/// Device.
	/// </param>
	/// <param name='mode'>
	/// Mode.
	/// </param>
	/// <param name='param'>
	/// Parameter.
	/// </param>
	public void SetControlMode( BMDevice device, ControlMode mode, string param )
	{
		unityDevice.MessageHandler.Call( device, "SetControlMode", (int)mode, param );
	}
	
	/// <summary>
	/// Sets the **host** logo visibility.
	/// </summary>
	/// <param name='visible'>
	/// Visible or not.
	/// </param>
	public void SetLogoVisible( bool visible )
	{
		buttonVisible = visible;
	}
	
	/// <summary>
	/// Sets the logo position on the host's screen.
	/// </summary>
	/// <param name='position'>
	/// The x/y from the top left to position the logo at.
	/// </param>
	public void SetLogoPosition( Vector2 position )
	{
		LogoPosition = position;
		buttonRect = new Rect( position.x, Screen.height - position.y - 47, 117, 47 );
	}

	protected void OnGUI()
	{
		GUI.depth = -998;
		if( buttonVisible )
		{
			// switch button logos based on if we have a device and if there has been an error		
			Texture2D logo = this.bmLogo;
			bool hasDevice = DeviceStore.GetInstance().Size() > 0;
			if( hasDevice )
				logo = this.bmLogoWithDevice;
			if( ControllerDevice != null )
				logo = this.bmLogoWithConnection;
			if( hasFatalError )
				logo = this.bmLogoError;

			buttonRect.x = LogoPosition.x;
			buttonRect.y = Screen.height - LogoPosition.y - 47 - iconOffset.y;
			
			GUI.DrawTexture( buttonRect, logo );
			if( GUI.Button( buttonRect, "", "label" ) )
			{	
				BMInfoBox.Show();
			}
			
			GUI.color = BMSlotDisplay.GetSlotColor( SocketDiscoveryService.slotId );
			GUI.DrawTexture( buttonRect, bmLogoColor );
		}
		if( DebugMode && showLog )
		{
			LogGUI();
		}
	}
	
	
	protected void LogGUI()
	{
		if( logger is InGameLogger )
		{
			logOutput = (logger as InGameLogger).Output;
		}
		GUI.Box( new Rect( 300, 25, 500, Screen.height - 60 ), "Log Output" );
		logScrollPosition = GUI.BeginScrollView( new Rect( 301, 50, 499, Screen.height - 101 ), logScrollPosition, new Rect( 0, 0, 500, 5000000 ) );
		logOutput = GUI.TextArea( new Rect( 10, 20, 490, 5000000 ), logOutput );
		GUI.EndScrollView();
	}
	
	
	internal void OnDeviceAvailable( TouchDevice device )
	{
	}
	
	
	
	/// <summary>
	/// Responds to the event that a device has been connected. We keep a list of connected iphone devices so that then
	/// the ControllerDevice is readily available. Also sets this as the event handler for the DisplayObjectScheme
	/// that will call into ObtaNoDisplayObject.
	/// </summary>
	/// <param name="device">
	/// A <see cref="ObtaNo.Devices.TouchDevice"/>
	/// </param>
	internal void OnDeviceConnected( TouchDevice device )
	{
		logger.Debug( "Device Connected: {0}", device.GetDeviceName() );

		try
		{
			// The device is added before any setup that might throw. A failure is logged, but the
			// device stays in the list.
			ControllerDevices.Add( device );
	
			// Set unitytouchmanager eventhandler
			device.MessageHandler.Client = this;
		
			device.TouchManager = gameObject.AddComponent<UnityTouchManager>();
	
			// Update our registry host information to say that the device is bound
			registryServer.update();

			BMNotification.Show( device.GetDeviceName() + " has connected", BMNotificationType.CONNECT );
		}
		catch( Exception e )
		{
			logger.Error( "Error connecting to device: " + e );
		}
		// Hides the host from discovery once a device is connected, whether or not setup
		// succeeded.
		unityDevice.SetVisible( false );
	}
	
	private void OnDeviceConnectFailed( BMDevice device )
	{
		BMNotification.Show( string.Format( "Failed to connect to {0} ({1})", device.GetDeviceName(), device.GetAddress().address ), BMNotificationType.ERROR );
	}
	
	internal void OnDeviceDisconnected( TouchDevice device )
	{
		logger.Debug( "Device Disconnected" );
		BMNotification.Show( device.GetDeviceName() + " has disconnected", BMNotificationType.DISCONNECT );
		
		BMControlScheme.Instance.RemoveLayoutForDevice( device );
		capabilities.Remove( device );
		if( device.TouchManager is UnityTouchManager )
		{
			Destroy(device.TouchManager as UnityTouchManager);
		}
		
		// Only losing the primary controller makes the host visible again.
		if( device == ControllerDevice )
		{
			// Turn on host icon
			unityDevice.SetVisible( true );
			// restore message listeners
			ControllerDevice.MessageHandler.Client = this;
		}
		
		// Removal comes after the ControllerDevice check, which needs the device still at index 0.
		ControllerDevices.Remove( device );
		DeviceStore.GetInstance().RemoveDevice( device );

		// Update our registry host information to say that the device is bound
		registryServer.update();
	}

	public void Reconnect()
	{
		hasFatalError = false;
		// Only the connection is cleared. The static local device and device manager are left in
		// place, so Setup will not recreate them.
		ControllerDevices.Clear();
		connection.Dispose();
		connection = null;
		Invoke("Setup",5);
	}
	
	public void DisconnectDevice( BMDevice device )
	{
		connection.KillDevice( device );
		ControllerDevices.Remove( device as TouchDevice );
	}
	
	/// <summary>
	/// Notify our devices to make them release because of a fatal error.
	/// 
	/// This sends a release message to tell them they can bind back into the host
	/// if something else makes them think they are still bound (socket still closed, processes still open)
	/// </summary>
	public void ReleaseControllingDevices()
	{
		if( ControllerDevice != null )
		{
			ControllerDevice.UpdateConnectionState( ConnectionState.DISCONNECTED );
			// Give the message some time to get through...
			Invoke( "resetDevice", 1.5f );
			ControllerDevices.Clear();
		}
	}
	
	/// <summary>
	/// Connects to the device.  Responds to the event that the user selected their ObtaNo logo icon
	/// in the details list and has requested to connect to the Device.  If a connection is created we send
	/// up a message to establish the uiLayout to the Device.
	/// </summary>
	/// <param name="device">
	/// A <see cref="ObtaNo.BMDevice"/>
	/// </param>
	internal void ConnectDevice( BMDevice device )
	{
		// Keyboard control is turned off as soon as any connection is attempted, even if the
		// attempt returns early below.
		keyboardControl = false;
		logger.Debug( "Connecting " + device );
		// Connecting twice to the same device, or to one already connecting, does nothing.
		if( ControllerDevices.Contains( device as TouchDevice ) ) return; // already connected to device, return
		// make sure we aren't already connected to device
		if( device.GetConnectionState() == ConnectionState.CONNECTED || device.GetConnectionState() == ConnectionState.CONNECTING )
			return;
		// Web version
		int port = device.GetAddress().reliablePort;
		string address = device.GetAddress().address.ToString();
		// 8000 ms is the timeout for fetching the policy from the device's reliable port.
		if( !Application.webSecurityEnabled || Security.PrefetchSocketPolicy( address, port, 8000 ) ) 
		{
			connection.ConnectDevice( device );
		}
		else
		{
			logger.Error( "Failed to get policy file from {0}:{1}", address, port );
			BMNotification.Show( "Failed to connect to " + address, BMNotificationType.ERROR );
		}
	}
	
	protected void Update()
	{
		// Runs what the network threads posted: connects, disconnects, notifications, messages.
		BMMessengerService.Instance.ProcessMessages();
	}
	
	protected void OnApplicationQuit()
	{
		DeviceManager.GetInstance().Dispose();
		if( connection != null )
		{
			connection.Dispose();
		}
	}
	
	/// <summary>
	/// Sends a message from the Unity host to the Device with a request to
	/// vibrate the device.
	/// </summary>
	/// <param name="device">The device.</param>
	public void Vibrate( BMDevice device )
	{
		unityDevice.MessageHandler.Call( device, "vibrate" );
	}
	
	/// <summary>
	/// Gets a cookie from the device.
	/// 
	/// A cookie is retrieved from localStorage in HTML5 by Mojo, so it will
	/// be a null if it has not been set rather than a blank string.  The first time a cookie
	/// is set it will be a null value.  
	/// </summary>
	/// <param name="device">The device message is being sent to</param>
	/// <param name="key">The key associated with the variable you are storing. Make sure keys do not conflict</param>
	public void GetCookie( BMDevice device, string key )
	{
		unityDevice.MessageHandler.Call( device, "getCookie", key );
	}

	/// <summary>
	/// Sets a cookie in localStorage on the device.
	/// 
	/// This allows for persistent data to be saved on the device over multiple sessions.
	/// </summary>
	/// <param name="device">The device that you are sending the message to.</param>
	/// <param name="key">The key associated with the variable you are storing. Make sure keys do not conflict</param>
	/// <param name="cookieData">The data to be stored (should be compressed using zlib if larger than 128 bytes)</param>
	public void SetCookie( BMDevice device, string key, string cookieData )
	{
		// The limit is on string length in characters, not encoded bytes.
		if( cookieData.Length > 900 )
		{
			throw new System.ArgumentException( "Cookie data must not be greater than 900 bytes", "cookieData" );
		}
		unityDevice.MessageHandler.Call( device, "setCookie", key, cookieData );
	}
	
	/// <summary>
	/// Sets the polling interval for touch.
	/// </summary>
	/// <param name='device'>Device.</param>
	/// <param name='timeInSeconds'>Time in seconds.</param>
	public void SetTouchInterval( BMDevice device, float timeInSeconds )
	{
		unityDevice.MessageHandler.Call( device, "setTouchInterval", timeInSeconds );
	}
	
	/// <summary>
	/// Enables or disables gyro events being sent.
	/// 
	/// If gyro events are disabled the gyro is not polled and can save device battery.  By default
	/// the gyro is disabled and should be disabled unless you really need it.  
	/// 
	/// </summary>
	/// <param name="device">The device you are sending the message to.</param>
	/// <param name="enabled">set to true to enable the gyro.</param>
	public void EnableGyro( BMDevice device, bool enabled )
	{
		unityDevice.MessageHandler.Call( device, "enableGyro", null, enabled );
	}
	
	/// <summary>
	/// Sets the polling interval (in seconds) for gyro. This is the time in seconds
	/// between when gyro messages are sent.
	/// 
	/// Making this interval smaller will cause more messages to be sent between the phone/tablet
	/// device and the desktop. 
	/// </summary>
	/// <param name="device">The device that should have its polling interval changed</param>
	/// <param name="interval">The time in seconds that should be the new pollon interval.</param>
	public void SetGyroInterval( BMDevice device, float interval )
	{
		unityDevice.MessageHandler.Call( device, "setGyroInterval", null, interval );
	}
	
	/// <summary>
	/// Enables or disables orientation events being sent back to the desktop.
	/// 
	/// If orientation events are disabled the orientation is not polled and can save device battery.  By default
	/// the orientation is disabled and should be disabled unless you really need it.  
	/// 
	/// </summary>
	/// <param name="device">The device you are sending the message to.</param>
	/// <param name="enabled">set to true to enable the orientation.</param>
	public void EnableOrientation( BMDevice device, bool enabled )
	{
		unityDevice.MessageHandler.Call(  device, "enableOrientation", null, enabled );
	}
	
	/// <summary>
	/// Sets the polling interval (in seconds) for orientation. This is the time in seconds
	/// between when orientation messages are sent.
	/// 
	/// Making this interval smaller will cause more messages to be sent between the phone/tablet
	/// device and the desktop. 
	/// </summary>
	/// <param name="device">The device that should have its polling interval changed</param>
	/// <param name="interval">The time in seconds that should be the new pollon interval.</param>
	public void SetOrientationInterval( BMDevice device, float interval )
	{
		unityDevice.MessageHandler.Call( device, "setOrientationInterval", null, interval );
	}
	
	public bool HasCapabilities( BMDevice device )
	{
		return capabilities.ContainsKey( device );
	}
	
	public bool HasCapability( BMDevice device, BMCapability feature )
	{
		// Throws KeyNotFoundException until the device has reported capabilities. Call
		// HasCapabilities first.
		var capabilities = this.capabilities[ device ];
		// Each BMCapability value is a bit index. For example, feature 3 tests bit mask 8.
		return (capabilities & (1 << (int)feature)) != 0;
	}
	
	/// <summary>
	/// Sets the incoming reliability settings for the phone/tablet device
	/// </summary>
	/// <param name='device'>
	/// Device.
	/// </param>
	/// <param name='touchReliability'>
	/// Touch reliability.
	/// </param>
	/// <param name='accelReliability'>
	/// Accel reliability.
	/// </param>
	public void SetIncomingReliability( BMDevice device, ConnectionReliability touchReliability, ConnectionReliability accelReliability )
	{
		unityDevice.MessageHandler.Call( device, "setReliabilityForTouch", (int)touchReliability, (int)accelReliability );
	}
	
	public void bmPause()
	{
		if( BMStatusChange != null )
		{
			BMStatusChange( BMStatusEvent.PAUSE, MessageChannel.CurrentDevice as TouchDevice );
		}
	}
	
	public void onControlSchemeParsed( string deviceId )
	{
		if( BMStatusChange != null )
		{
			BMStatusChange( BMStatusEvent.CONTROLSCHEMEPARSED, MessageChannel.CurrentDevice as TouchDevice );
		}
	}
	
	/// <summary>
	/// Respond to the event that the client device has requested our control scheme with 
	/// their screen width height and ID
	/// </summary>
	/// <param name="screenWidth">
	/// A <see cref="System.Int32"/>
	/// </param>
	/// <param name="screenHeight">
	/// A <see cref="System.Int32"/>
	/// </param>
	/// <param name="DeviceId">
	/// A <see cref="System.String"/>
	/// </param>
	public void RequestXML( int screenWidth, int screenHeight, string DeviceId )
	{
		// DeviceId is passed but has no placeholder, so it never appears in the log.
		logger.Debug( "Got the request for control scheme ({0},{1})", screenWidth, screenHeight, DeviceId );
		TouchDevice device = DeviceStore.GetInstance().GetDevice( DeviceId ) as TouchDevice;
		
		if( device != null )
		{
			BMControlScheme scheme = BMControlScheme.Instance;
			scheme.CreateLayoutForDevice( device, screenWidth, screenHeight );
			ArraySegment<byte> xml = scheme.GetXmlForDevice( device );
			logger.Debug( "Sending control xml with size {0} bytes", xml.Count );
			ByteChannel channel = (ByteChannel)unityDevice.GetChannel( (int)BuiltinChannel.CONTROLS_CHANNEL );
            channel.SendBytes( device, "testXML", xml );
		}
		else
		{
			logger.Error( "No device found for XML" );
		}
		
		// INITIALIZED is raised even when no device was found, with a null device.
		if( BMStatusChange != null )
		{
			BMStatusChange( BMStatusEvent.INITIALIZED, device );
		}
		if( this.MessageHandler != null && device != null )
		{
			// change messagehandler to be the listener that was added to BMConnection
			device.MessageHandler.Client = this.MessageHandler;
		}
		
		if( device != null )
		{
			// we don't want to turn off trial mode that they just turned on immediately, so check.
			if( device.TrialMode == TrialMode.None )
				device.TrialMode = TrialMode.Normal;
			
			// tell the client about the current trial mode since it might have connected
			// after this was set.
			PostTrialMode( device );
		}
	}

	/// <summary>
	/// Sets the capabilities flags.
	/// 
	/// This is called by the client mojo devices to communicate it's capabilities.
	/// When this happens CapabilitiesReceived event is fired.
	/// 
	/// Typically this should not be called by anyone but the client.  
	/// 
	/// <seealso cref="BMCapability">Defined Capabilties that might be sent</seealso>
	/// </summary>
	/// <param name="flags">Flags.</param>
	public void setCapabilities( int flags )
	{
		var device = MessageChannel.CurrentDevice;
		// Capabilities are keyed by whichever device sent the current message. Repeated calls
		// overwrite the earlier flags.
		capabilities[device] = flags;
		
		if( CapabilitiesReceived != null )
			CapabilitiesReceived(device);
	}
	
	/// <summary>
	/// Requests that the SFC Trial Mode be turned on.
	/// </summary>
	public void startTrial()
	{
		TouchDevice device = MessageChannel.CurrentDevice as TouchDevice;
		// No TrialModeChange is raised here. Listeners learn of the trial through a later
		// PostTrialMode, such as the one in RequestXML.
		device.TrialMode = TrialMode.InTrial;
	}

	/// <summary>
	/// Requests that the SFC Trial Mode be turned off.
	/// </summary>
	public void endTrial()
	{
		TouchDevice device = MessageChannel.CurrentDevice as TouchDevice;
		if( device.TrialMode != TrialMode.Normal )
		{

			device.TrialMode = TrialMode.Normal;
			PostTrialMode( device );
		}
		
	}

	private void PostTrialMode( TouchDevice device )
	{
		if( TrialModeChange != null )
		{
			TrialModeChange( device );
		}
			
	}
	
	/// <summary>
	/// Updates the control scheme. Call this when you have added new control schemes or resized
	/// objects and want to update what is on the client.
	/// </summary>
	/// <param name="device">The Mojo Device that you want to get a new version of the control scheme.</param>
	public void UpdateControlScheme( BMDevice device )
	{
		ByteChannel channel = (ByteChannel)unityDevice.GetChannel( (int)BuiltinChannel.CONTROLS_CHANNEL );
		ArraySegment<byte> xml = BMControlScheme.Instance.GetUpdateXmlForDevice( device );
		
		// An empty update means nothing has changed, so no message is sent.
		if( xml.Count > 0 )
		{
			channel.SendBytes( device, "updateXML", xml );
		}
	}
}
