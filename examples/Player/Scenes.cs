// Example player: builds each scene in code, as a scene file would hold it (objects, components, inspector values; blank textures for missing art).
using System;
using System.Collections.Generic;
using ObtaNo;
using UnityEngine;

namespace Player
{
	public static partial class Scenes
	{
		/// <summary>The registry's host name, given to BMConnection.</summary>
		public static string RegistryHost = "127.0.0.1";

		/// <summary>The app id the SDK object is registered with; empty stops BMConnection at Start.</summary>
		public static string AppId = "example-app";

		public static readonly string[] Names = { "sdk", "menu", "paint", "spheres", "cards", "controls", "trial", "gyro", "orientation", "easymove", "tea" };

		/// <summary>
		/// Builds the named scene. Application.LoadLevel rebuilds the current one.
		/// </summary>
		public static void Build(string name)
		{
			EngineDriver.SceneBuilder = (index, level) => Build(name);
			switch (name)
			{
				case "sdk": Sdk(); break;
				case "menu": Menu(); break;
				case "paint": Paint(); break;
				case "spheres": Spheres(); break;
				case "cards": Cards(); break;
				case "controls": Controls(); break;
				case "trial": Trial(); break;
				case "gyro": Gyro(); break;
				case "orientation": Orientation(); break;
				case "easymove": EasyMove(); break;
				case "tea": Tea(); break;
				default: throw new ArgumentException("Unknown scene " + name + "; one of: " + string.Join(", ", Names));
			}
		}

		/// <summary>
		/// A blank placeholder texture for missing art.
		/// </summary>
		public static Texture2D Blank(string name, int width = 64, int height = 64)
		{
			Texture2D texture = new Texture2D(width, height);
			texture.name = name;
			return texture;
		}

		/// <summary>
		/// One control of the phone layout, in the scheme's 480x320 design size.
		/// </summary>
		public static BMDisplayObject Control(string name, string handler, float x, float y, float width, float height, Texture2D image = null, string text = "")
		{
			BMDisplayObject control = new BMDisplayObject();
			control.name = name;
			control.handler = handler;
			control.rect = new Rect(x, y, width, height);
			control.UpImage = image;
			control.text = text;
			return control;
		}

		/// <summary>
		/// The SDK object every scene holds: BMAssets, BMControlScheme with the scene's controls,
		/// BMConnection and its ObtaNoAuthenticationModule. The object survives LoadLevel; a scene
		/// built while it lives hands its controls, and the inspector's DevicesAllowed of 1 (a scene may
		/// raise it after), to the surviving SDK object.
		/// </summary>
		public static BMConnection Sdk(params BMDisplayObject[] controls)
		{
			BMConnection live = UnityEngine.Object.FindObjectOfType(typeof(BMConnection)) as BMConnection;
			if (live != null)
			{
				BMControlScheme.Instance.controls = new List<BMDisplayObject>(controls);
				live.DevicesAllowed = 1;
				return live;
			}
			GameObject sdk = new GameObject("ObtaNo");
			EngineDriver.AddComponent<BMAssets>(sdk, assets => {
				assets.font = new Font("Arial");
				assets.FullScreenBG = Blank("FullScreenBG", 8, 8);
				assets.closeButton = Blank("closeButton", 40, 40);
				assets.errorBackground = Blank("errorBackground", 400, 300);
				assets.infoBackground = Blank("infoBackground", 400, 300);
			});
			EngineDriver.AddComponent<BMControlScheme>(sdk, scheme => scheme.controls = new List<BMDisplayObject>(controls));
			BMConnection connection = EngineDriver.AddComponent<BMConnection>(sdk, c => {
				c.ApplicationName = "ObtaNo Example";
				c.RegistryHost = RegistryHost;
				c.bmLogo = Blank("bmLogo", 117, 47);
				c.bmLogoWithDevice = Blank("bmLogoWithDevice", 117, 47);
				c.bmLogoError = Blank("bmLogoError", 117, 47);
				c.bmLogoWithConnection = Blank("bmLogoWithConnection", 117, 47);
				c.bmLogoColor = Blank("bmLogoColor", 117, 47);
				c.infoIcon = Blank("infoIcon", 25, 25);
				c.errorIcon = Blank("errorIcon", 25, 25);
				c.connectIcon = Blank("connectIcon", 25, 25);
				c.disconnectIcon = Blank("disconnectIcon", 25, 25);
			});
			sdk.GetComponent<ObtaNoAuthenticationModule>().appID = AppId;
			return connection;
		}
	}
}
