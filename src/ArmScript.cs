/*
 * Moves a target point from mouse motion or the player's direction flags and feeds it, with
 * remapped axes, to a configurable joint each frame. A particle system marks where the point is.
 */
using UnityEngine;

public class ArmScript : MonoBehaviour {
    public PlayerScript Player;
    public ParticleSystem mSystem;
    public Vector3 mTargPos;
    public ConfigurableJoint CJoint;
    public float mrSpringForce = 100.0f;

    // Use this for initialization
    void Start () {
        mTargPos = transform.position;
    }
	
	// Update is called once per frame
	void Update () {
        // Sideways steering only runs while neither mouse button is held, because the buttons
        // switch the mouse to wrist and height control.
        if (!Input.GetMouseButton(0)&&!Input.GetMouseButton(1))
        {
            float lrMax = 5.0f;
            float x = Input.GetAxis("Mouse X") * 2.0f;
            float y = Input.GetAxis("Mouse Y") * 2.0f;

            // Mouse deltas are doubled and clamped to ±5 per frame. A held direction flag then
            // replaces that axis with a fixed ±0.5 step.
            if (x > lrMax) x = lrMax;
            if (x < -lrMax) x = -lrMax;
            if (y > lrMax) y = lrMax;
            if (y < -lrMax) y = -lrMax;
            if (Player.isUp) y = 0.5f;
            if (Player.isDown) y = -0.5f;
            if (Player.isLeft) x = -0.5f;
            if (Player.isRight) x = 0.5f;
            mTargPos.x += x; mTargPos.z += y;
        }
        if (Input.GetMouseButton(1)) mTargPos.y += Input.GetAxis("Mouse Y") * 1.0f;
        if (Player.isRaise) mTargPos.y += 10.0f * Time.deltaTime;
        if (Player.isLower) mTargPos.y += -10.0f * Time.deltaTime;
        Vector3 diff = mTargPos - transform.position;
        // Pulls the target back toward the arm by 1/25 of the gap each frame, so a 5-unit lead
        // shrinks by 0.2.
        mTargPos -= diff / 25.0f;
        mSystem.transform.position = mTargPos;
        // The joint target uses the axis order (-z, -y, x) of the world-space point.
        var lCoord = new Vector3(-mTargPos.z, -mTargPos.y, mTargPos.x);
        CJoint.targetPosition = lCoord;
        Debug.DrawRay(mTargPos, Vector3.up);
    }
}
