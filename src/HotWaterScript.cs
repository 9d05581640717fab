/*
 * Acts as a hot-water button. A fast enough trigger entry by a rigidbody, or a fast enough
 * collision, plays a click and a randomly pitched steam sound. It then spawns an active copy of
 * WaterObject at EmitPoint and flashes EmitLight green. Update shifts the light back toward red a
 * little each frame and counts down a short debounce timer, which both handlers share so one press
 * cannot fire twice.
 */
using UnityEngine;

public class HotWaterScript : MonoBehaviour {
	public AudioSource AudioSrc;
	public AudioClip ButtonSound;
	public AudioClip SteamSound;
	public Light EmitLight;
	public GameObject WaterObject;
	public GameObject EmitPoint;
	
	float mrDebounce = 0;
	
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		// Moves 0.05 per frame from green toward red, with both channels clamped to 0..1; from
		// pure green (0,1,0) it reaches red (1,0,0) after 20 frames.
		Color lColor = EmitLight.color;
		lColor.r+=0.05f;
		lColor.g-=0.05f;
		if (lColor.g<0) lColor.g = 0;
		if (lColor.r<0) lColor.r = 0;
		if (lColor.r>1) lColor.r = 1;
		if (lColor.g>1) lColor.g = 1;
		EmitLight.color = lColor;
		
		mrDebounce-=Time.deltaTime;
	}
	
	void OnTriggerEnter(Collider lCol)
	{
		if (lCol.rigidbody == null) return;
		// Ignores slow contacts: a sqrMagnitude below 1 means a speed under 1 unit per second.
		if (lCol.rigidbody.velocity.sqrMagnitude<1) return;
		
		if (mrDebounce>0) return;
		// Blocks further presses for 0.1 seconds, counted down in Update.
		mrDebounce=0.1f;
		AudioSrc.PlayOneShot(ButtonSound);
		
		AudioSrc.volume = 2.0f;
		// Random.Range with ints excludes the upper bound, so pitch runs from 0.75 to 1.24 in
		// steps of 0.01.
		AudioSrc.pitch = ((float)Random.Range(75, 125))/100;
		AudioSrc.PlayOneShot(SteamSound);
		// These quieter, near-normal volume and pitch values stay on the source after the steam
		// sound.
		AudioSrc.volume = 0.25f;
		AudioSrc.pitch = ((float)Random.Range(95, 105))/100;
		
		GameObject lWater = (GameObject)GameObject.Instantiate( WaterObject, EmitPoint.transform.position, Quaternion.identity);
		lWater.SetActive(true);
		EmitLight.color = Color.green;
	}
	
	//duplicate code :/
	void OnCollisionEnter(Collision lCol)
	{
		Debug.Log ( lCol.relativeVelocity.sqrMagnitude.ToString() );
		// Same speed test, using the collision's relative velocity instead of the rigidbody's own.
		if (lCol.relativeVelocity.sqrMagnitude<1) return;
		
		if (mrDebounce>0) return;
		mrDebounce=0.1f;
		AudioSrc.PlayOneShot(ButtonSound);
		
		AudioSrc.volume = 2.0f;
		AudioSrc.pitch = ((float)Random.Range(75, 125))/100;
		AudioSrc.PlayOneShot(SteamSound);
		AudioSrc.volume = 0.25f;
		AudioSrc.pitch = ((float)Random.Range(95, 105))/100;
		
		GameObject lWater = (GameObject)GameObject.Instantiate( WaterObject, EmitPoint.transform.position, Quaternion.identity);
		lWater.SetActive(true);
		EmitLight.color = Color.green;
	}
}
