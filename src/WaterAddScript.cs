using UnityEngine;

public class WaterAddScript : MonoBehaviour {
	
	
	public enum eCurrentType
	{
		eEmpty,
		eCoffee,
		eTea,
		eWater,
	}
	eCurrentType meStatus;
	
	public ParticleSystem SteamSystem;
	AudioManager mAMScript;
	int mnUpdates;
	
	public int mnStrength;
	
	public int mnWaterInCup;
	public int mnMilkInCup;
	public int mnSugarInCup;
	
	// Use this for initialization
	void Start () {
		mnStrength = 0;
		meStatus = eCurrentType.eEmpty;
		mAMScript = GameObject.Find("_GameManager").GetComponent<AudioManager>();
	}
	
	// Update is called once per frame
	void Update () {
	mnUpdates++;
	if (mnUpdates%15==0)
		{
		SteamSystem.transform.position = transform.position;
		SteamSystem.Emit(mnWaterInCup);
		}
	}
	
	void OnTriggerEnter(Collider lCollider)
	{
		if ( lCollider.tag == "WaterMolecule")
		{
		SteamSystem.transform.position = lCollider.gameObject.transform.position;
		SteamSystem.Emit(30);
		
			if (meStatus == eCurrentType.eEmpty)
			{
				GameManagerScript.FlagFailure("ADD THE TEABAG BEFORE WATER YOU PHILISTINE!");
				Destroy(lCollider.gameObject, 1);
				return;
			}
			
			mnWaterInCup+=1;
			if (mnWaterInCup >= 10)
			{GameManagerScript.TenWaterInCup(true);}
			else
			{GameManagerScript.TenWaterInCup(false);}
			
			if (mnWaterInCup == 10)
			{
				GameManagerScript.AddEvent("Cup is acceptably full!");
				mAMScript.ProgressSuccess();
			}
		}
		
		if ( lCollider.tag == "MilkMolecule")
		{
			mnMilkInCup+=1;
			if (mnWaterInCup<10)
			{
			GameManagerScript.FlagFailure("NOT ENOUGH WATER! THIS IS SUPPOSED TO BE A DRINK!");
			}
			if (meStatus == eCurrentType.eEmpty)
			{
				GameManagerScript.FlagFailure("ADD TEA OR COFEE BEFORE MILK YOU PHILISTINE!");
			}
			if (mnMilkInCup == (mnWaterInCup/4))
			{
				GameManagerScript.AddEvent("Drink is now strong!");
				GameManagerScript.MilkAdded(1);
				mnStrength = 1;
			}
			if (mnMilkInCup == (mnWaterInCup/2))
			{
				GameManagerScript.AddEvent("Drink is now milky!");
				GameManagerScript.MilkAdded(2);
				mnStrength = 2;
			}
			if (mnMilkInCup >= (mnWaterInCup+0))
			{
				GameManagerScript.FlagFailure("Drink is now inspid.");
				GameManagerScript.MilkAdded(3);
				mnStrength = 3;
			}
			Debug.Log("Now "+mnMilkInCup+" milk and "+mnWaterInCup+" in cup!");
		}
		
		if (lCollider.tag == "SugarCube")
		{
		mnSugarInCup+=1;
		
		mAMScript.WaterPlop();
		GameManagerScript.SugarInCup(mnSugarInCup);
			if (mnSugarInCup == 1)
			{GameManagerScript.AddEvent("One lump!");}
			if (mnSugarInCup == 2)
			{GameManagerScript.AddEvent("Drink is now very sweet!");}
			if (mnSugarInCup >2)
			{GameManagerScript.FlagFailure("Diabeetus! You fail.");}
			
		Destroy(lCollider.gameObject, 0.1f);
		}
		
		
		if (lCollider.tag == "TeaBag")
		{
			if (meStatus == eCurrentType.eCoffee)
			{GameManagerScript.FlagFailure("Tea bags in a coffee cup? You, sir, are a barbarian");}
			
			if (meStatus == eCurrentType.eTea)
			{GameManagerScript.AddEvent("You like your tea strong!");}
			meStatus = eCurrentType.eTea;
		GameManagerScript.AddEvent("Now a teacup!");
		mAMScript.ProgressSuccess();
		GameManagerScript.TeaBagAdded();
		Destroy(lCollider.gameObject, 1.0f);
		}
		
		if (lCollider.tag == "CoffeeMolecule")
		{
		meStatus = eCurrentType.eCoffee;
		}
	}
	
	#if !UNITY_IPHONE
	void xOnGUI()
	{
        Vector3 pos = transform.position;
        Vector3 lScreenPos = Camera.main.WorldToScreenPoint(pos);
        lScreenPos.y = Camera.main.GetScreenHeight() - lScreenPos.y;

        {
			GUI.Box( new Rect(lScreenPos.x-48, lScreenPos.y-24, 96, 24), mnWaterInCup.ToString());
        }
	}
	#endif
	
}
