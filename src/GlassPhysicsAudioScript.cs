/*
 * Asks the shared audio manager for a glass sound on impacts whose squared relative speed exceeds
 * 20, and the manager limits repeats.
 */
using UnityEngine;

public class GlassPhysicsAudioScript : MonoBehaviour {
    private AudioManager mAMScript;
    // Use this for initialization
    void Start () {
        mAMScript = GameObject.Find("_GameManager").GetComponent<AudioManager>();
	}

    void OnCollisionEnter(Collision lCol)
    {
        if (lCol.relativeVelocity.sqrMagnitude > 20)
        {
            mAMScript.GlassTink();
        }
    }
}
