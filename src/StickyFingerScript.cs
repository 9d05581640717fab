/*
 * Lets an object grab tea bags, sugar cubes or cups it touches while R is held on easy difficulty.
 * It joins them with a stiff SpringJoint, which is released once R is let go.
 */
using UnityEngine;

public class StickyFingerScript : MonoBehaviour {
	
	public SpringJoint mJoint;
	
	
	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
	if (mJoint !=null)
	if (Input.GetKey(KeyCode.R) == false)
	{
		mJoint.connectedBody = null;
		// With no connected body and a tiny break force, the joint gives way under almost any
		// force, letting the object go.
		mJoint.breakForce = 0.001f;
	}
	}
	
	void OnCollisionEnter(Collision lCol)
	{
	if (Input.GetKey(KeyCode.R) == false)return;
	if (GameManagerScript.mnDifficulty != 0)return;
	if (lCol.collider.tag !="TeaBag" && lCol.collider.tag !="SugarCube" && lCol.collider.tag !="Cup")return;
		if (mJoint==null)
		{
		mJoint = gameObject.AddComponent<SpringJoint>();
		}
		// Holds only one object at a time.
		if (mJoint.connectedBody != null)return;
		mJoint.connectedBody = lCol.rigidbody;
		// Zero minimum and maximum distance pull the object tight, and a break force of 5 lets a
		// hard tug tear it free.
		mJoint.spring = 1000;
		mJoint.minDistance = 0;
		mJoint.maxDistance = 0;
		mJoint.breakForce = 5;
		
	}
}
