using UnityEngine;

public class MoleculeScript : MonoBehaviour {
	
	/// <summary>
	/// Starts as water whatever the Inspector says, because Start overwrites it.
	/// </summary>
	public WaterAddScript.eCurrentType meType;
	
	// Use this for initialization
	void Start () {
		meType = WaterAddScript.eCurrentType.eWater;
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
