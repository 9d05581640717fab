using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Linq;
using UnityEngine;

namespace ObtaNo
{
	public delegate void DeviceLayoutCreatedEvent(BMDevice device, BMControlLayout layout);

	/// <summary>
	/// One control on the phone's screen. Its rect is in the scheme's design size; the phone calls
	/// handler with "down" and "up".
	/// </summary>
	[Serializable]
	public class BMDisplayObject
	{
		public string name = "";
		public Rect rect;
		public Texture2D UpImage;
		public string text = "";
		public bool hidden = false;
		public string handler = "";

		public BMDisplayObject Copy()
		{
			return (BMDisplayObject)MemberwiseClone();
		}

		public XElement ToXml(float scaleX, float scaleY)
		{
			return new XElement("object",
				new XAttribute("name", name),
				new XAttribute("x", rect.x * scaleX),
				new XAttribute("y", rect.y * scaleY),
				new XAttribute("width", rect.width * scaleX),
				new XAttribute("height", rect.height * scaleY),
				new XAttribute("image", UpImage != null ? UpImage.name : ""),
				new XAttribute("text", text ?? ""),
				new XAttribute("hidden", hidden ? "true" : "false"),
				new XAttribute("handler", handler ?? ""));
		}
	}

	/// <summary>
	/// A device's own copy of the scheme's controls, scaled to its screen.
	/// </summary>
	public class BMControlLayout
	{
		private List<BMDisplayObject> objects = new List<BMDisplayObject>();
		private Dictionary<string, string> sent = new Dictionary<string, string>();
		private float scaleX;
		private float scaleY;

		public BMControlLayout(IEnumerable<BMDisplayObject> controls, float scaleX, float scaleY)
		{
			foreach (BMDisplayObject control in controls)
			{
				objects.Add(control.Copy());
			}
			this.scaleX = scaleX;
			this.scaleY = scaleY;
		}

		public BMDisplayObject GetDisplayObject(string name)
		{
			return objects.Find(o => o.name == name);
		}

		/// <summary>
		/// The whole layout, or with onlyChanged the objects changed since the last XML; those
		/// written count as sent. An update with no object is empty.
		/// </summary>
		public ArraySegment<byte> GetXml(bool onlyChanged)
		{
			XElement root = new XElement(onlyChanged ? "update" : "controls");
			foreach (BMDisplayObject o in objects)
			{
				XElement element = o.ToXml(scaleX, scaleY);
				string text = element.ToString(SaveOptions.DisableFormatting);
				string last;
				if (!onlyChanged || !sent.TryGetValue(o.name, out last) || last != text)
				{
					root.Add(element);
					sent[o.name] = text;
				}
			}
			if (onlyChanged && !root.HasElements)
			{
				return new ArraySegment<byte>(new byte[0]);
			}
			return new ArraySegment<byte>(Encoding.UTF8.GetBytes(root.ToString(SaveOptions.DisableFormatting)));
		}
	}

	/// <summary>
	/// The game's phone controls, set in the inspector in the design size. Each device gets its
	/// own layout when it asks for the XML.
	/// </summary>
	public class BMControlScheme : MonoBehaviour
	{
		public static BMControlScheme Instance;

		public List<BMDisplayObject> controls = new List<BMDisplayObject>();
		public Vector2 designSize = new Vector2(480, 320);

		public event DeviceLayoutCreatedEvent OnDeviceLayoutCreated;

		private Dictionary<BMDevice, BMControlLayout> layouts = new Dictionary<BMDevice, BMControlLayout>();

		void Awake()
		{
			if (Instance == null)
			{
				Instance = this;
			}
		}

		public void CreateLayoutForDevice(BMDevice device, int screenWidth, int screenHeight)
		{
			BMControlLayout layout = new BMControlLayout(controls, screenWidth / designSize.x, screenHeight / designSize.y);
			layouts[device] = layout;
			if (OnDeviceLayoutCreated != null)
			{
				OnDeviceLayoutCreated(device, layout);
			}
		}

		public BMControlLayout GetLayoutForDevice(BMDevice device)
		{
			BMControlLayout layout;
			layouts.TryGetValue(device, out layout);
			return layout;
		}

		public void RemoveLayoutForDevice(BMDevice device)
		{
			layouts.Remove(device);
		}

		public ArraySegment<byte> GetXmlForDevice(BMDevice device)
		{
			return layouts[device].GetXml(false);
		}

		public ArraySegment<byte> GetUpdateXmlForDevice(BMDevice device)
		{
			BMControlLayout layout = GetLayoutForDevice(device);
			return layout == null ? new ArraySegment<byte>(new byte[0]) : layout.GetXml(true);
		}
	}

	/// <summary>
	/// Holds the app id the game was registered with. Without one, BMConnection does not start.
	/// </summary>
	public class ObtaNoAuthenticationModule : MonoBehaviour
	{
		public string appID = "";
	}

	/// <summary>
	/// Keeps a device's last touches, as a component of the SDK object.
	/// </summary>
	public class UnityTouchManager : MonoBehaviour, Devices.ITouchManager
	{
		private Devices.TouchState[] current;

		public Devices.TouchState[] touches
		{
			get { return current; }
		}

		public void SetTouches(Devices.TouchState[] touches)
		{
			current = touches;
		}
	}
}
