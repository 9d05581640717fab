/*
 * Serves as the tray the drink is delivered to. While a cup that GameManagerScript judges a
 * winning drink rests on it, serve time builds up. Once it passes 2, the round ends with success
 * messages, a success sound and frozen game time. A cup that touches it before it is ready only
 * triggers a warning event.
 */
using UnityEngine;

public class TeaTrayScript : MonoBehaviour {
	
	GameManagerScript mGameManagerScript;
	AudioManager mAMScript;
	/// <summary>
	/// Grows by twice the elapsed time on each OnCollisionStay call with a winning cup and falls by
	/// the frame time in Update, so it only rises while contact continues.
	/// </summary>
	float mrServeTime = 0;
	
	/// <summary>
	/// Static, so it stays set across tray instances until GameManagerScript starts a new round.
	/// </summary>
	public static bool mbGameover = false ;
	
	
	// Use this for initialization
	void Start () {
		mGameManagerScript = GameObject.Find("_GameManager").GetComponent<GameManagerScript>();
		mAMScript = GameObject.Find("_GameManager").GetComponent<AudioManager>();
	}
	
	// Update is called once per frame
	void Update () {
	// Once the static flag is set, every tray stops updating until the flag is cleared.
	if (mbGameover)return;
		
	if (mrServeTime>0)mrServeTime-=Time.deltaTime;
		if (mrServeTime>2 && mbGameover ==false)
		{
			string lDifficultyText = "ERROR";
			// Maps the static difficulty -1..2 to a label; any other value keeps "ERROR".
			if (GameManagerScript.mnDifficulty == -1)lDifficultyText = "AT RANDOM DIFFICULTY";
			if (GameManagerScript.mnDifficulty == 0)lDifficultyText = "AT EASY DIFFICULTY";
			if (GameManagerScript.mnDifficulty == 1)lDifficultyText = "AT MEDIUM DIFFICULTY";
			if (GameManagerScript.mnDifficulty == 2)lDifficultyText = "LIKE A SIR";
			GameManagerScript.AddEvent("YOU HAVE SUCCESFULLY OVERCOME ADVERSITY");
			GameManagerScript.AddEvent(lDifficultyText);
			mAMScript.ProgressSuccess();
			// Setting the flag here means the win messages are added only once.
			mbGameover = true;
			GameManagerScript.mbFreezeTime = true;
			GameManagerScript.AddEvent("Press F10 to make more Tea!");
		}
	}
	
	public void OnCollisionEnter(Collision lCol)
	{
		// Only objects tagged Cup are checked; the drink state is read from a WaterAddScript on
		// the cup or its children.
		if (lCol.gameObject.tag == "Cup")
		{
		WaterAddScript lWaterScript = lCol.gameObject.GetComponentInChildren<WaterAddScript>();
		if (lWaterScript == null)Debug.LogError("Null water script?");
		
			if (mGameManagerScript.IsCupScriptAWin(lWaterScript))
			{
			}
			else
			{
				GameManagerScript.AddEvent("YOUR DRINK IS NOT READY!");
			}
		}
	}
	
	public void OnCollisionStay(Collision lCol)
	{
		if (lCol.gameObject.tag == "Cup")
		{
		WaterAddScript lWaterScript = lCol.gameObject.GetComponentInChildren<WaterAddScript>();
		if (lWaterScript == null)Debug.LogError("Null water script?");
		
			if (mGameManagerScript.IsCupScriptAWin(lWaterScript))
			{
				
				mrServeTime += Time.deltaTime*2;
				Debug.Log(mrServeTime);
			}
		}
	}
	
}
