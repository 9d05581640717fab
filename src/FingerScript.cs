/*
 * Bends one finger by driving a shared spring target on its three hinge joints. The bend angle is
 * kept in mrBend and updated once per frame, either from the keyboard key or, when the owner has a
 * touch device, from the owner's thumb flag and finger state.
 */
using UnityEngine;

public class FingerScript : MonoBehaviour {
    public PlayerScript Owner;
    public KeyCode Key;
    public GameObject Distal;
    public GameObject Intermediate;
    public GameObject Proximal;

    public bool IsThumb;

    private float mrBend = 0.0f;
    private int mnUpdates = 0;

    public float mrScale = 1.0f;
    
    // Use this for initialization
    void Start () {
	}
	
	// Update is called once per frame
	void Update () {
        mnUpdates++;
        // The bend grows 1 degree per frame up to 80 (45 for the thumb) and decays by 10% per
        // frame when released, so 80 falls to about 28 after ten frames.
        float lrMaxBend = 80.0f;
        if (IsThumb) lrMaxBend = 45.0f;

        if (Owner.mBMTouchDevice == null) // KEYBOARD
        {
            if (Input.GetKey(Key))
            {
                if (mrBend < lrMaxBend) mrBend += 1.0f;
            }
            else mrBend *= 0.9f;

            if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.Space))
            {
                // Half-clench: above 42.5 the bend decays, so with the key held it settles around
                // 42.5 instead of reaching the maximum.
                if (mrBend > 42.5f) mrBend *= 0.9f;
            }
        }
        else // BM
        {
            if (IsThumb)
            {
                if (Owner.isThumb)
                {
                    if (mrBend < lrMaxBend) mrBend += 1.0f;
                }
                else
                    mrBend *= 0.9f;
            }
            else
            {
                // Finger state 0 releases, state 1 seeks the 42.5 half-clench, and state 2 closes
                // to 80.
                if (Owner.mnFingerState == 0) mrBend *= 0.9f;
                if (Owner.mnFingerState == 1)
                {
                    if (mrBend > 42.5f) mrBend *= 0.9f;
                    else mrBend += 1.0f;
                }
                if (Owner.mnFingerState == 2)
                {
                    if (mrBend < 80.0f) mrBend += 1.0f;
                }
            }
        }

        // If the distal bone has no hinge, no joint is updated at all, even when the other two
        // bones have one.
        if (Distal.hingeJoint == null)
            return;

        JointSpring js = Distal.hingeJoint.spring; 
        // mrScale scales the angle before it becomes the spring target shared by all three joints.
        js.targetPosition = mrBend * mrScale;

        js.spring = 50;
        js.damper = 25;
        if (Distal.hingeJoint != null)
            Distal.hingeJoint.spring = js;
        if (Intermediate.hingeJoint != null)
            Intermediate.hingeJoint.spring = js;
        if (Proximal.hingeJoint != null)
            Proximal.hingeJoint.spring = js;
    }
}
