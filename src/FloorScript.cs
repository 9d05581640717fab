using UnityEngine;

public class FloorScript : MonoBehaviour {
    private AudioManager mAudioManager;

    // Use this for initialization
    void Start () {
        // Needs an object named "_GameManager" with an AudioManager.
        mAudioManager = GameObject.Find("_GameManager").GetComponent<AudioManager>();
    }
	
	// Update is called once per frame
	void Update () {
	
	}

    public void OnCollisionEnter(Collision lCol)
    {
        if (lCol.gameObject.tag == "Cup")
        {
            mAudioManager.PlaySmash();
            // Retagging means each cup smashes audibly only once, because later hits no longer
            // match "Cup".
            lCol.gameObject.tag = "SmashedCup";
        }
    }
}
