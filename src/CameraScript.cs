/*
 * Eases the camera toward a fixed offset (5, 3, -2) from the target, closing 3×deltaTime of the
 * gap each frame (about 5% at 60 fps). It also relocks the cursor every frame.
 */
using UnityEngine;

public class CameraScript : MonoBehaviour {
    public GameObject mTarg;
    public ArmScript mScript;

    // Use this for initialization
    void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
        Screen.lockCursor = true;
        var lTarg = mTarg.transform.position;
        lTarg += new Vector3(5.0f, 3.0f, -2.0f);
        var diff = lTarg - transform.position;
        diff *= 3.0f;
        var lNewPos = transform.position + (diff * Time.deltaTime);
        transform.position = lNewPos;
        
	}
}
