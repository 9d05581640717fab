/*
 * Bends a hinge by mouse: dragging vertically with the left button held moves a target angle
 * within -45..45, written into the hinge spring every frame.
 */
using UnityEngine;

public class WristScript : MonoBehaviour {
	
	public 		GameObject Wrist;
	float		mrBend = 0;
	
	int 		mnUpdates;
	
	
	// Use this for initialization
	void Start () {
		Wrist = this.gameObject;
	}
	
	// Update is called once per frame
	void Update () {
		mnUpdates++;
		if (Input.GetMouseButton(0))
		{
			mrBend += Input.GetAxis("Mouse Y")*2.0f;
			if (mrBend<-45)mrBend = -45;
			if (mrBend>45)mrBend = 45;
		}
		
		JointSpring lSpring = Wrist.hingeJoint.spring;
		lSpring.targetPosition = mrBend;
		lSpring.spring = 1500;
		lSpring.damper = 50;
		// JointSpring is a struct, so the edited copy must be assigned back.
		Wrist.hingeJoint.spring = lSpring;
	}

	
}
