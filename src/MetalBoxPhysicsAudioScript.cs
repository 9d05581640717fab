/*
 * Plays the metal box sound through the game manager's AudioManager when a collision's relative
 * speed squared exceeds 10.
 */
using UnityEngine;

public class MetalBoxPhysicsAudioScript : MonoBehaviour {
	AudioManager mAMScript;
	
	// Use this for initialization
	void Start () {
		mAMScript = GameObject.Find("_GameManager").GetComponent<AudioManager>();
	}
	
	void OnCollisionEnter(Collision lCol)
	{
		if (lCol.relativeVelocity.sqrMagnitude <= 10)return;
		mAMScript.MetalBox();
	}
	
}
