/*
 * Twists the wrist hinge by adding to a running bend angle each frame. It adds the clamped
 * sideways mouse motion while the left button is held, or a fixed ±1 step when a wrist flag is
 * set, and then uses the total as the spring target.
 */
using UnityEngine;

public class HandScript : MonoBehaviour {
    public GameObject Hand;
    public PlayerScript Owner;

    // Use this for initialization
    void Start () {
        Hand = gameObject;
    }
	
	// Update is called once per frame
    private float mrBend = 0.0f;
    private int mnUpdates = 0;
    void Update() {
        mnUpdates++;
        float lrAmount = 0.0f;
        if (Input.GetMouseButton(0))
        {
            // Mouse X is scaled by 8 and clamped to ±2 per frame.
            lrAmount = Input.GetAxis("Mouse X") * 8.0f;
            if (lrAmount < -2.0f) lrAmount = -2.0f;
            if (lrAmount > 2.0f) lrAmount = 2.0f;
        }
        if(Owner.isWristLeft) lrAmount = 1.0f;
        if (Owner.isWristRight) lrAmount = -1.0f;
        mrBend += lrAmount;
        JointSpring js = Hand.hingeJoint.spring;
        js.targetPosition = mrBend;
        js.spring = 1500;
        js.damper = 5;
        Hand.hingeJoint.spring = js;
    }
}
