using System;
using System.Collections;
using UnityEngine;
using ObtaNo;


/// <summary>
/// A single popup with a full-screen backdrop, a background image holding a clickable area, and a
/// close button. Its textures come from the static fields that BMAssets fills.
/// </summary>
public class BMInfoBox:MonoBehaviour
{

	/// <summary>
	/// Instance. Single Ton
	/// </summary>
	protected static BMInfoBox instance;

	/// <summary>
	/// The device that is giving the error.
	/// </summary>
	protected BMDevice device;


	/// <summary>
	/// The message.
	/// </summary>
	protected string message;






	/**
	 * ASSETS 
	 */ 
	public static Texture2D FullScreenBG;
	public static Texture2D background;
	public static Texture2D closeButton;
	public static Font font;

	/**
	 * DERIVED ASSETS 
	 */ 
	public static GUIStyle style;


	/*
	 * TWEEN PROPERTIES 
	 */ 
	protected float alpha=0;
	protected float bgAlpha =0;


	public BMInfoBox ()
	{
	}


	/// <summary>
	/// Only allow one info box
	/// </summary>
	public static void Show(){


		// Unity treats a destroyed component as null, so after Hide another box can be shown.
		// While one is visible, further calls do nothing.
		if(instance != null){
			return;
		}

		GameObject obj = new GameObject();

		instance = obj.AddComponent<BMInfoBox>();


	}



	/// <summary>
	/// STart things up
	/// </summary>
	protected void Start(){

		// The backdrop fades in over 0.5 s using unscaled time, so it still animates when
		// timeScale is 0.
		ObtaNo.BMiTween.ValueTo( this.gameObject, ObtaNo.BMiTween.Hash("from",bgAlpha,"to",1,"onupdate","OnUpdateBG","name","bgAlpha","time",.5f,"ignoretimescale",true,"easetype",ObtaNo.BMiTween.EaseType.easeOutSine));

		// The panel starts its fade 0.35 s later, so the backdrop leads.
		StartCoroutine( delayAlpha(0.35f,1f) );
	}


	/// <summary>
	/// Hide the message box.
	/// </summary>
	protected void Hide(){
		// Closing also clears the connection's fatal error flag.
		BMConnection.getInstance ().hasFatalError = false;
		UnityEngine.Object.Destroy (this.gameObject);
	}


	/// <summary>
	/// Delays Alpha change.
	/// </summary>
	/// <returns>The alpha.</returns>
	/// <param name="delay">Delay.</param>
	/// <param name="target">Target.</param>
	protected IEnumerator delayAlpha(float delay,float target){
		float st = Time.realtimeSinceStartup;
		// Waits on real time, so a paused timeScale does not stretch the delay.
		while ( Time.realtimeSinceStartup < st + delay) {
			yield return new WaitForEndOfFrame();
		}


		ObtaNo.BMiTween.ValueTo( this.gameObject, ObtaNo.BMiTween.Hash("from",alpha,"to",target,"onupdate","OnUpdateAlpha","name","alpha","time",.5f,"ignoretimescale",true, "oncomplete", "OnCompleteAlpha", "easetype", ObtaNo.BMiTween.EaseType.easeOutSine));
		yield return null;

	}





	/// <summary>
	/// Raises the GUI event.
	/// </summary>
	public void OnGUI(){

		GUI.depth = -1000;

		drawWindow (0);

	}


	/// <summary>
	/// Draws the window.
	/// </summary>
	/// <param name="id">Identifier.</param>
	protected void drawWindow(int id){


		int width = background.width;
		int height = background.height;

		// The close button sits 10 px right of and 15 px below the panel's top-left corner. It is
		// drawn after EndGroup, so it uses screen coordinates under the same scaling.
		float cX =  ( Screen.width - width ) * .5f+10f;
		float cY =  ( Screen.height - height ) * .5f+15f;


		// Nothing is drawn until at least one of the tweens has moved off 0.
		if(alpha == 0f && bgAlpha == 0f){ return; }

		// The panel grows from 90% to 100% scale as alpha goes from 0 to 1. For example, alpha 0.5
		// gives 0.95.
		float scale = alpha * .1f + .9f;

		// Draw Surrounding BG
		GUI.color = new Color(1, 1, 1, bgAlpha);
		GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), FullScreenBG);
		GUIUtility.ScaleAroundPivot( new Vector2(scale,scale), new Vector2(Screen.width*.5f,Screen.height*.5f) );
	
		GUI.depth = -1001;
		GUI.color = new Color(1, 1, 1, alpha);
		GUI.BeginGroup(new Rect( ( Screen.width - width ) * .5f,( Screen.height - height ) * .5f,width,height));
		GUI.DrawTexture(new Rect(0, 0, width,height),background);

		// An invisible label-styled button over part of the background image that opens a web
		// page.
		if (GUI.Button (new Rect (60f, 340f, 250f, 70f), "", "label")) {
			Application.OpenURL ("http://www.controller-app.example/getApp");
		}

		GUI.EndGroup();

		if(GUI.Button(new Rect(cX, cY, closeButton.width, closeButton.height), closeButton,"label")){
			Hide();
		}




	}



	/*
	 * TWEEN LISTENERS 
	 */ 

	/// <summary>
	/// Raises the update BG event.
	/// </summary>
	/// <param name="amt">Amt.</param>
	protected void OnUpdateBG(float amt){
		bgAlpha = amt;
	}

	/// <summary>
	/// Raises the update alpha event.
	/// </summary>
	/// <param name="amt">Amt.</param>
	protected void OnUpdateAlpha(float amt){
		alpha = amt;
	}
	


}
