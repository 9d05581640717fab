/*
 * Plays the game's sound effects through one shared source and toggles the music with M. Other
 * scripts call the public play methods. Three cooldown timers, counted down every frame in Update,
 * stop metal, glass and wrist sounds from repeating too quickly.
 */
using UnityEngine;

public class AudioManager : MonoBehaviour {
    public AudioSource mAudioSource;
    public AudioClip SmashClip; 
    public AudioClip[] MotorClip;
    public AudioClip[] ServoClip;
    public AudioClip[] PlopClip;
    public AudioClip[] GlassClip;
    public AudioClip MetalBoxClip;
    public AudioClip SuccessClip;
 
    private float mrMetalDamper;
    private float mrGlassDamper;
    private float mrWristDamper;

    public AudioSource MusicSource;

    // Use this for initialization
    void Start () {
	    
	}
	
	// Update is called once per frame
	void Update () {
	    if (Input.GetKeyDown(KeyCode.M))
        {
            // Any volume other than exactly zero counts as on, so the toggle always lands on 0 or
            // 1.
            if (MusicSource.volume == 0.0f) MusicSource.volume = 1.0f;
            else MusicSource.volume = 0.0f;
        }
        if (Input.GetKeyDown(KeyCode.Q)) ServoWhirr();
        if (Input.GetKeyDown(KeyCode.W)) ServoWhirr();
        if (Input.GetKeyDown(KeyCode.E)) ServoWhirr();
        if (Input.GetKeyDown(KeyCode.R)) ServoWhirr();
        if (Input.GetKeyDown(KeyCode.Space)) ServoWhirr();

        // While the left button drags sideways, the wrist timer resets to 0.2 s on every moving
        // frame. A motor whirr therefore only plays when movement starts after at least 0.2 s of
        // stillness.
        if (Input.GetMouseButton(0))
        {
            float x = Input.GetAxis("Mouse X") * 8.0f;
            if (x < 0) x = -x;
            if (x > 0.5f)
            {
                if (mrWristDamper < 0) MotorWhirr();
                mrWristDamper = 0.2f;
            }
        }
        mrMetalDamper -= Time.deltaTime;
        mrGlassDamper -= Time.deltaTime;
        mrWristDamper -= Time.deltaTime;
	}

    // Below are various calls made from other scripts
    public void PlaySmash()
    {
        // The integer form of Random.Range excludes the upper bound, so the pitch runs from 0.75
        // to 1.24 in steps of 0.01.
        mAudioSource.pitch = Random.Range(75, 125) / 100.0f;
        mAudioSource.PlayOneShot(SmashClip,0.5f);
    }

    public void MotorWhirr()
    {
        
        // Picks one clip at random, since the int form of Range never returns Length.
        int lnRand = Random.Range(0, MotorClip.Length);
        mAudioSource.pitch = Random.Range(75, 125) / 100.0f;
        mAudioSource.PlayOneShot(MotorClip[lnRand],0.5f);
    }

    public void ServoWhirr()
    {
        int lnRand = Random.Range(0, ServoClip.Length);
        mAudioSource.pitch = Random.Range(75, 125) / 100.0f;
        mAudioSource.PlayOneShot(ServoClip[lnRand],0.5f);
    }

    public void GlassTink()
    {
        // Allows at most one glass sound per second: a call is dropped while the timer is
        // positive, and a played sound restarts the timer at 1 s.
        if (mrGlassDamper > 0) return;

        int lnRand = Random.Range(0, GlassClip.Length);
        mAudioSource.pitch = Random.Range(75, 125) / 100.0f;
        mAudioSource.PlayOneShot(GlassClip[lnRand],0.5f);
        mrGlassDamper = 1.0f;
    }

    public void MetalBox()
    {
        // Uses the same cooldown scheme with a 0.5 s window.
        if (mrMetalDamper > 0) return;

        mAudioSource.pitch = Random.Range(75, 125) / 100.0f;
        mAudioSource.PlayOneShot(MetalBoxClip,0.5f);
        mrMetalDamper = 0.5f;
    }

    public void WaterPlop()
    {
        int lnRand = Random.Range(0, PlopClip.Length);
        mAudioSource.pitch = Random.Range(75, 125) / 100.0f;
        // Plays at the default full volume, unlike the 0.5 scale used by the other random-clip
        // effects.
        mAudioSource.PlayOneShot(PlopClip[lnRand]);
    }

    public void ProgressSuccess()
    {
        mAudioSource.pitch = Random.Range(75, 125) / 100.0f;
        mAudioSource.PlayOneShot(SuccessClip);
    }
}
