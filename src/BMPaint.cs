/*
 * Draws world-space lines from mouse drags and from touches reported by a connected device, giving
 * each stroke its own instance of the prefab whose LineRenderer grows by one vertex per new
 * position. Touches are tracked by touch ID in ActiveTouches, so several fingers draw separate
 * lines: Began starts a line, Moved extends it, and Ended or Cancelled drops the entry. When
 * BMConnection reports a connection, the device is stored, its TouchChanged event is routed to
 * OnTouchChanged, and its touch interval is set two seconds later. The Clear button and
 * onClearLines destroy every object tagged LineSegment and forget all active touches.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using ObtaNo;
using ObtaNo.IO;
using ObtaNo.Devices;

public class BMPaint : MonoBehaviour
{
	public TouchDevice touchDevice;
	public Transform prefab;
	public float touchInterval;
	public float lastTouchInterval;
	public GUISkin skin;
	/// <summary>
	/// Stroke state for the mouse; replaced on each mouse press so every press starts a new line.
	/// </summary>
	private LineTouchInfo mouseLineInfo;

	public int distanceFromCamera = 50;

	public float checkTouchInterval = 0.01f;

	/// <summary>
	/// One stroke: the spawned line object, its renderer, how many vertices it holds, and the last
	/// point added, which is used to skip repeats.
	/// </summary>
	private class LineTouchInfo
	{
		public Transform lineGameObject;
		public LineRenderer lineRenderer;
		public int segments;
		public Vector3 lastPosition = Vector3.zero;
	}

	/// <summary>
	/// Open strokes keyed by touch ID; an entry exists from a Began phase until that ID ends or is
	/// cancelled, or until ClearLines.
	/// </summary>
	private Dictionary<int, LineTouchInfo> ActiveTouches = new Dictionary<int, LineTouchInfo>();

	private void Awake()
	{
		SettingsManager.SetRequiredVersion(new Version(1, 0, 0));
	}
	
	void Start()
	{
		mouseLineInfo = new LineTouchInfo();
		// Makes this component the message handler, so messages such as onClearLines and
		// onNavigationString can reach it.
		BMConnection.getInstance().MessageHandler = this;	
		BMConnection.getInstance().BMStatusChange += OnStatusChange;
		BMConnection.getInstance().DeviceStateChange += OnDeviceStateChange;
		lastTouchInterval = Time.time;
	}	
	
	void OnDestroy()
	{
		BMConnection.getInstance().BMStatusChange -= OnStatusChange;
		BMConnection.getInstance().DeviceStateChange -= OnDeviceStateChange;
		// Uses whichever device is stored at destroy time, which is the last one that connected.
		if (touchDevice != null) touchDevice.TouchChanged -= OnTouchChanged;
	}
	
	void Update()
	{
		if (Time.time > lastTouchInterval + checkTouchInterval)
		{
			lastTouchInterval = Time.time;
		}
	}

	void OnGUI()
	{
		GUI.skin = this.skin;
		if(GUI.Button(new Rect(20, 20, 100, 100), "Clear"))
		{
			ClearLines();
		}
	}
	
	public void OnDeviceStateChange(INetConnection connection, BMDevice bmDevice, ConnectionState fromState, ConnectionState toState)
	{
		switch(toState)
		{
			case ConnectionState.CONNECTED:
				// The stored device is what isConnected checks, so touch handling starts only from
				// here on.
				touchDevice = bmDevice as TouchDevice;
				BMConnection.getInstance().SetControlMode(touchDevice, ControlMode.ACCELEROMETER, string.Empty);
				bmDevice.GetChannel(2).ThreadSafe = true;
				touchDevice.TouchChanged += OnTouchChanged;
				// The interval is applied two seconds after connecting, through the
				// SetMyTouchInterval coroutine, rather than right away.
				StartCoroutine(SetMyTouchInterval(bmDevice));
				break;
			case ConnectionState.DISCONNECTED:
				// Once this is null, OnTouchChanged returns at once, so further touch events draw
				// nothing.
				touchDevice = null;
				break;
		}
	}
	
	public void OnStatusChange(BMStatusEvent status, TouchDevice device)
	{
		switch(status)
		{
			case BMStatusEvent.PROPERTY_CHANGED:
				// Routes the device's messages back to this component after a property change.
				device.MessageHandler.Client = this;
				break;
		}
	}
	
	private IEnumerator SetMyTouchInterval(BMDevice device)
	{
		yield return new WaitForSeconds(2);
		BMConnection.getInstance().SetTouchInterval(device, touchInterval);
	}
	
	public bool isConnected()
	{
		return (touchDevice != null);
	}
	
	public void onNavigationString(string navstring)
	{
		Debug.Log(navstring);
	}
	
	public void onClearLines(string buttonState) 
	{
		// Only the down state clears; the up state does nothing.
		if (buttonState == BMButtonStates.DOWN_STATE)
		{
			this.ClearLines();
		} 
		else if (buttonState == BMButtonStates.UP_STATE) 
		{
			
		}
	}

	private void ClearLines()
	{
		GameObject[] lines = GameObject.FindGameObjectsWithTag("LineSegment");
		foreach (GameObject line in lines)
		{
			Destroy(line);
		}
		// Touches still held when lines are cleared no longer have an entry, so their later Moved
		// events are ignored until a new Began.
		ActiveTouches.Clear();
	}

	/// <summary>
	/// Unity calls these mouse handlers when the mouse is pressed over, dragged from, or released
	/// after pressing this object's collider.
	/// </summary>
	private void OnMouseDown()
	{
		mouseLineInfo = new LineTouchInfo();
		LineSegmentNew(mouseLineInfo, MouseToWorldPoint());
	}

	private void OnMouseDrag()
	{
		LineSegmentAdd( mouseLineInfo, MouseToWorldPoint());
	}

	private void OnMouseUp()
	{
		LineSegmentEnd( mouseLineInfo);
	}

	private void OnTouchDown(TouchState touchState)
	{
		LineTouchInfo lineTouchInfo = null;

		// A Began for an ID that already has a line is ignored, so the existing stroke is not
		// restarted.
		ActiveTouches.TryGetValue(touchState.touchID, out lineTouchInfo);
		if (lineTouchInfo == null)
		{
			lineTouchInfo = new LineTouchInfo();
			ActiveTouches.Add(touchState.touchID, lineTouchInfo);
			LineSegmentNew(lineTouchInfo, TouchToWorldPoint(touchState));
		}
	}
	
	private void OnTouchDrag(TouchState touchState)
	{
		LineTouchInfo lineTouchInfo = null;

		// Moves for IDs with no open line, such as after a clear, are dropped.
		ActiveTouches.TryGetValue(touchState.touchID, out lineTouchInfo);
		if (lineTouchInfo != null)
		{
			LineSegmentAdd(lineTouchInfo, TouchToWorldPoint(touchState));
		}
	}
	
	private void OnTouchUp(TouchState touchState)
	{
		LineTouchInfo lineTouchInfo = null;

		ActiveTouches.TryGetValue(touchState.touchID, out lineTouchInfo);
		if (lineTouchInfo != null)
		{
			LineSegmentEnd(lineTouchInfo);
			// A later touch with the same ID starts a new line.
			ActiveTouches.Remove(touchState.touchID);
		}
	}

	private Vector3 MouseToWorldPoint()
	{
		Vector3 position = Input.mousePosition;
		// The z value is the distance in front of the camera, so all points land on one plane
		// distanceFromCamera units away.
		position.z = distanceFromCamera;
		return Camera.main.ScreenToWorldPoint(position);
	}

	private Vector3 TouchToWorldPoint(TouchState touchState)
	{
		// The normalised y is flipped because Unity screen y runs upward from the bottom; on an
		// 800x600 screen, (0.25, 0.1) becomes (200, 540) before projection.
		Vector3 position = new Vector3(touchState.NormalisedPosition.x * Screen.width, Screen.height - touchState.NormalisedPosition.y * Screen.height, 0.0f);
		position.z = distanceFromCamera;
		return Camera.main.ScreenToWorldPoint(position);
	}

	private void LineSegmentNew(LineTouchInfo lineTouchInfo, Vector3 segmentPosition)
	{
		// The instance is spawned at the first point, and the tag set below is what ClearLines
		// searches for.
		lineTouchInfo.lineGameObject = (Transform)Instantiate(prefab, segmentPosition, Quaternion.identity);
		lineTouchInfo.lineRenderer = lineTouchInfo.lineGameObject.GetComponent<LineRenderer>();
		lineTouchInfo.lineRenderer.tag = "LineSegment";
		// The first point is added through the same path as later ones; since lastPosition starts
		// at zero, a first point exactly at the origin adds no vertex.
		LineSegmentAdd(lineTouchInfo, segmentPosition);
		lineTouchInfo.lastPosition = segmentPosition;
	}

	private void LineSegmentAdd(LineTouchInfo lineTouchInfo, Vector3 segmentPosition)
	{
		// Repeated identical positions add nothing, so a finger or mouse held still does not pile
		// up vertices; after three distinct points segments is 3 and the positions fill indices 0
		// to 2.
		if (segmentPosition != lineTouchInfo.lastPosition)
		{
			lineTouchInfo.segments += 1;
			lineTouchInfo.lineRenderer.SetVertexCount(lineTouchInfo.segments);
			lineTouchInfo.lineRenderer.SetPosition(lineTouchInfo.segments - 1, segmentPosition);
			lineTouchInfo.lastPosition = segmentPosition;
		}
		else
		{
		}
	}

	private void LineSegmentEnd(LineTouchInfo lineTouchInfo)
	{
	}

	private void GetTouches()
	{
		if (!isConnected())
		{
			return;
		}
		if (touchDevice.touches != null && touchDevice.touches.Length > 0)
		{
			// Maps each touch phase onto the line handlers: Stationary does nothing, and Cancelled
			// ends a line the same way Ended does.
			foreach (TouchState touchState in touchDevice.touches)
			{
				switch (touchState.phase)
				{
					case ObtaNo.Devices.TouchPhase.Began:				
						OnTouchDown(touchState);
						break;
					case ObtaNo.Devices.TouchPhase.Moved:
						OnTouchDrag(touchState);
						break;
					case ObtaNo.Devices.TouchPhase.Stationary:
						break;
					case ObtaNo.Devices.TouchPhase.Cancelled:
						OnTouchUp(touchState);
						break;
					case ObtaNo.Devices.TouchPhase.Ended:
						OnTouchUp(touchState);
						break;
				}
			}
		}
	}

	private void OnTouchChanged(object sender, TouchChangedEventArgs e)
	{
		// Touch events that arrive after the device has disconnected are dropped.
		if (!isConnected())
		{
			return;
		}
		if (e.TouchSet.Touches.Length > 0)
		{
			// Each touch in the set is dispatched by phase, so several fingers in one event each
			// update their own stroke.
			foreach (TouchState touchState in e.TouchSet.Touches)
			{
				switch (touchState.phase)
				{
					case ObtaNo.Devices.TouchPhase.Began:				
						OnTouchDown(touchState);
						break;
					case ObtaNo.Devices.TouchPhase.Moved:
						OnTouchDrag(touchState);
						break;
					case ObtaNo.Devices.TouchPhase.Stationary:
						break;
					case ObtaNo.Devices.TouchPhase.Cancelled:
						OnTouchUp(touchState);
						break;
					case ObtaNo.Devices.TouchPhase.Ended:
						OnTouchUp(touchState);
						break;
				}
			}
		}
	}
}
