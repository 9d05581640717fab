/*
 * Plays a small impact clip at a random pitch when a collision's relative speed exceeds about
 * 4.47, which is a squared speed above 20.
 */
using UnityEngine;

public class CupPhysicsAudioScript : MonoBehaviour {
    public AudioSource AudioSrc;
    public AudioClip CupSmallImpact;
    // Use this for initialization
    void Start () {
	
	}
	
	void OnCollisionEnter (Collision lCol) {
        if (lCol.relativeVelocity.sqrMagnitude > 20)
        {
            AudioSrc.pitch = Random.Range(75, 125) / 100.0f;
            AudioSrc.PlayOneShot(CupSmallImpact);
        }
	}
}
