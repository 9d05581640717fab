using System;
using UnityEngine;

[System.Serializable]
public class SmoothFollow : MonoBehaviour
{
	// The target we are following
	public Transform target;
	// The distance in the x-z plane to the target
	public float distance;
	// the height we want the camera to be above the target
	public float height;
	
	/// <summary>
	/// Higher values make the camera settle faster; each value multiplies Time.deltaTime as a lerp
	/// factor, so one above 1/deltaTime overshoots.
	/// </summary>
	public float heightDamping;
	public float rotationDamping;
	public float Damping;

    private Vector3 desiredPosition;
    /// <summary>
    /// Holds the previous frame's travel direction, not the smoothed one, so the blend restarts
    /// from raw velocity each frame.
    /// </summary>
    private Vector3 lastDir;
	
	
	public SmoothFollow()
		{
            distance = 10;
            height = 5;
            heightDamping = 2;
            rotationDamping = 3;
            Damping = 3;
            lastDir = Vector3.zero;
		}
	
	public virtual void Start()
	{
        // Early out if we don't have a target, as LateUpdate does
        if (!target) return;
        lastDir = (target.position - transform.position).normalized;
	}

	public virtual void LateUpdate()
	{
		// Early out if we don't have a target
		if (!target) return;
        Debug.Log("Distance: " + (target.position - transform.position).sqrMagnitude);
        Vector3 thisDir;
        // Below a squared speed of 0.1 (about 0.32 units per second) the camera trails along world
        // +z instead of a jittery velocity direction.
        if ((target.rigidbody.velocity.sqrMagnitude > 0.1))
        {
            thisDir = target.rigidbody.velocity.normalized;
        }
        else
        {
            thisDir = new Vector3(0, 0, 1);
        }
			
		// Calculate the wanted height
		var wantedHeight = target.position.y + height;
		
        Vector3 curDir = lastDir;
        curDir = Vector3.Lerp(curDir, thisDir, rotationDamping * Time.deltaTime);
        curDir = curDir.normalized;
        lastDir = thisDir;
		// Damp the height
		var currentHeight = transform.position.y;
		// Uses a fixed rate of 16 rather than heightDamping, so vertical catch-up is much faster
		// than horizontal.
		currentHeight = Mathf.Lerp (currentHeight, wantedHeight, 16.0f * Time.deltaTime);
        Vector3 wantedPosition = target.position;
        wantedPosition -= curDir * distance;
        wantedPosition.y = currentHeight;
        //ensure that the height is over the ground
        RaycastHit hitpoint = new RaycastHit();
        // Casts straight down from 1000 to -1000 under the wanted spot; ground outside that band
        // is ignored.
        if (Physics.Linecast(new Vector3(wantedPosition.x, 1000, wantedPosition.z), new Vector3(wantedPosition.x, -1000, wantedPosition.z), out hitpoint))
        {
            // Keeps at least half the height above the ground, e.g. height 5 holds the camera 2.5
            // above the hit point.
            if(hitpoint.point.y > (wantedPosition.y - (height*0.5)))
                wantedPosition.y = hitpoint.point.y + (height * 0.5f);
        }
			
		
			
        transform.position = Vector3.Lerp(transform.position, wantedPosition, Time.deltaTime*Damping);
		
		// Always look at the target
		transform.LookAt (target);
	}
	
	public virtual void Main()
	{
	}
}
