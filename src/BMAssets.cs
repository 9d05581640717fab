/*
 * Hands the textures and font set on this component to the static asset fields of BMErrorBox and
 * BMInfoBox, and builds a shared message style.
 */
using UnityEngine;
using ObtaNo;

public class BMAssets : MonoBehaviour
{
	public Font font;
	public Texture2D FullScreenBG;
	public Texture2D closeButton;
	public Texture2D errorBackground;
	public Texture2D infoBackground;
	private GUIStyle messageStyle;


	public BMAssets ()
	{
	}

	/// <summary>
	/// Must run before either box draws, since their drawWindow reads background.width; only
	/// BMErrorBox receives the style.
	/// </summary>
	public void Awake(){

		BMErrorBox.font = this.font;
		BMErrorBox.closeButton = this.closeButton;
		BMErrorBox.background = this.errorBackground;
        BMErrorBox.FullScreenBG = this.FullScreenBG;

		BMInfoBox.FullScreenBG = this.FullScreenBG;
		BMInfoBox.closeButton = this.closeButton;
		BMInfoBox.background = this.infoBackground;

        messageStyle = new GUIStyle();
        messageStyle.alignment = TextAnchor.MiddleCenter;
        messageStyle.font = font;
        messageStyle.normal.textColor = new Color(1, 1, 1, 1);
        messageStyle.wordWrap = true;
        BMErrorBox.style = this.messageStyle;

 
	}
}
