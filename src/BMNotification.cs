using System;
using ObtaNo;

/// <summary>
/// Static entry point. The popup is created through the messenger service rather than on the
/// calling thread.
/// </summary>
public class BMNotification
{
	protected BMNotification (){}



	/// <summary>
	/// Show the specified msg.
	/// </summary>
	/// <param name="msg">Message.</param>
	public static void Show(string msg){
		Show (msg, BMNotificationType.INFO);
	}

	/// <summary>
	/// Show the specified msg and type.
	/// </summary>
	/// <param name="msg">Message.</param>
	/// <param name="type">Type.</param>
	public static void Show(string msg, BMNotificationType type){
		ObtaNo.Util.BMMessengerService.Post(delegate() {
			BMPopupNotification.Show(msg,type);
		});
	}
}

/// <summary>
/// A stacked toast notification. Its index in the static list sets its place in the stack.
/// </summary>
public class BMPopupNotification: UnityEngine.MonoBehaviour {




	/// <summary>
	/// The info icon.
	/// </summary>
	public static UnityEngine.Texture2D infoIcon;

	public static UnityEngine.Texture2D connectIcon;
	public static UnityEngine.Texture2D disconnectIcon;


	public static UnityEngine.Texture2D errorIcon;


	/// <summary>
	/// Shared by all popups, and the order in the list is the stacking order.
	/// </summary>
	protected static System.Collections.Generic.List<BMPopupNotification> notifications = new System.Collections.Generic.List<BMPopupNotification>();



	/// <summary>
	/// The style.
	/// </summary>
	protected static UnityEngine.GUIStyle style;


	public string msg;


	public BMNotificationType type;



	/// <summary>
	/// The alpha.
	/// </summary>
	protected float alpha=0.0f;

	/// <summary>
	/// The Notification Grow Direction Y
	/// </summary>
	protected static float yDirection = -1;

	/// <summary>
	/// The Notification Grow Direction X
	/// </summary>
	protected static float xDirection = 0;


	public static float startPositionY = 20;
	public static float startPositionX = 20;

	/// <summary>
	/// The width.
	/// </summary>
	protected static float width = 200;

	/// <summary>
	/// The height.
	/// </summary>
	protected static float height = 60;

	/// <summary>
	/// Once this many are on screen, further Show calls are dropped, not queued.
	/// </summary>
	protected static int maxNotifications = 8;

	/// <summary>
	/// Show the specified msg.
	/// </summary>
	/// <param name="msg">Message.</param>
	public static void Show(string msg){
		Show (msg, BMNotificationType.INFO);
	}



	/// <summary>
	/// Accepts Any Message To Display
	/// </summary>
	/// <param name="msg">Message.</param>
	public static void Show(string msg, BMNotificationType type){

		if (maxNotifications <= notifications.Count) {
			return;
		}

		UnityEngine.GameObject obj = new UnityEngine.GameObject();
		// BMConnection.getInstance() must already exist, because popups are parented under it.
		obj.transform.parent = BMConnection.getInstance().transform;
		BMPopupNotification notification = obj.AddComponent<BMPopupNotification>();

		// Added before ShowNotification so that UpdatePosition finds its index.
		notifications.Add(notification);

		notification.ShowNotification (msg,type);

	}


	/// <summary>
	/// Start this instance.
	/// </summary>
	public void Start(){

		// The style is static and built once, by the first popup to start.
		if (style == null) {
			style = new UnityEngine.GUIStyle();
			style.wordWrap = true;
			style.normal.textColor = UnityEngine.Color.white;
			style.alignment = UnityEngine.TextAnchor.UpperLeft;
			style.padding = new UnityEngine.RectOffset(5,5,5,5);
		}

	}


	/// <summary>
	/// Sets the direction.
	/// </summary>
	/// <param name="x">X.</param>
	/// <param name="y">Y.</param>
	public static void SetDirection(float x, float y){
		// Multipliers applied per stack slot. The default (0, -1) stacks along y only, with y
		// decreasing.
		yDirection = y;
		xDirection = x;
	}





	/// <summary>
	/// Removes the notification From Tower.
	/// </summary>
	/// <param name="notification">Notification.</param>
	protected static void Remove(BMPopupNotification notification){

		// The remaining popups slide over to close the gap.
		notifications.Remove (notification);

		foreach (BMPopupNotification n in notifications) {
			n.UpdatePosition(false);
		}

	}



	/// <summary>
	/// Positions the notification.
	/// </summary>
	protected static void PositionNotification(){

	}


	/// <summary>
	/// Updates the position.
	/// </summary>
	/// <param name="immediate">If set to <c>true</c> immediate.</param>
	public void UpdatePosition(bool immediate){
		int i = notifications.IndexOf (this);
		if (immediate) {
			// Each slot is offset by the popup size plus a 5 px gap. With the defaults, index 2
			// lands at (20, 20 - 65*2) = (20, -110).
			transform.position = new UnityEngine.Vector3( startPositionX+(width + 5) * i * xDirection, startPositionY + (height + 5) * i * yDirection, 0 ) ;
		} else {
			// Slides to the slot over 1 second.
			ObtaNo.BMiTween.MoveTo( gameObject, new UnityEngine.Vector3( startPositionX+(width + 5) * i * xDirection, startPositionY + (height + 5) * i * yDirection, 0 ), 1);
		}

	}







	/// <summary>
	/// Shows the notification.
	/// </summary>
	/// <param name="msg">Message.</param>
	/// <param name="type">Type.</param>
	protected void ShowNotification(string msg, BMNotificationType type ){

		UpdatePosition (true);

		this.msg = msg;
		this.type = type;

		ObtaNo.BMiTween.ValueTo( gameObject, ObtaNo.BMiTween.Hash("from",this.alpha, "to", 1.0f, "onupdate", "updateAlpha") );


		StartCoroutine ( Fade() );
	}


	/// <summary>
	/// Fade this instance.
	/// </summary>
	/// <returns>The fade.</returns>
	protected System.Collections.IEnumerator Fade(){
		// Errors stay 8 s and other types 4 s before fading. The wait starts together with the
		// fade-in.
		yield return new UnityEngine.WaitForSeconds( (type == BMNotificationType.ERROR)? 8:4 );

		ObtaNo.BMiTween.ValueTo( gameObject, ObtaNo.BMiTween.Hash("from",this.alpha, "to", 0f,"onupdate","updateAlphaFade") );

	}


	/// <summary>
	/// Updates the alpha.
	/// </summary>
	/// <param name="alpha">Alpha.</param>
	public void updateAlpha(float alpha){
		this.alpha = alpha;
	}

	/// <summary>
	/// Updates the alpha fade.
	/// </summary>
	/// <param name="alpha">Alpha.</param>
	public void updateAlphaFade(float alpha){
		this.alpha = alpha;
		// Removal waits until the fade tween reaches exactly 0, its final value.
		if (alpha == 0) {
			Remove(this);
			UnityEngine.Object.Destroy (gameObject);
		}
	}


	/// <summary>
	/// Raises the GU event.
	/// </summary>
	public void OnGUI(){

		// The lowest depth of the popups here, so it draws above the info and error boxes.
		UnityEngine.GUI.depth = -1004;

		// Uses the info icon unless the type is error, disconnect or connect.
		UnityEngine.Texture2D icon = infoIcon;

		if ( type == BMNotificationType.ERROR ) {
			icon = errorIcon;
		} else if ( type == BMNotificationType.DISCONNECT ) {
			icon = disconnectIcon;
		} else if ( type == BMNotificationType.CONNECT){
			icon = connectIcon;
		}

		UnityEngine.GUI.color = new UnityEngine.Color(1,1,1,alpha);
		UnityEngine.Vector3 pos = transform.position;
		// The transform position is used directly as GUI pixel coordinates, not as world space.
		UnityEngine.GUI.BeginGroup ( new UnityEngine.Rect(  pos.x, transform.position.y, width, height ) );
		UnityEngine.GUI.Box ( new UnityEngine.Rect(0,0,width,height),"" );
		UnityEngine.GUI.DrawTexture ( new UnityEngine.Rect(5,5,25,25),icon );
		UnityEngine.GUI.Label ( new UnityEngine.Rect(35,0,width-35,height),msg,style );
		UnityEngine.GUI.EndGroup ();
			
	}
}
