// Example player: the demo scenes of easyMove, SmoothFollow and the demo games.
using ObtaNo;
using UnityEngine;

namespace Player
{
	public static partial class Scenes
	{
		/// <summary>A new object at a position, tagged if a tag is given.</summary>
		static GameObject DemoPlace(string name, Vector3 position, string tag = null)
		{
			GameObject go = new GameObject(name);
			go.transform.position = position;
			if (tag != null)
			{
				go.tag = tag;
			}
			return go;
		}

		/// <summary>A camera object, tagged MainCamera when main, drawing into a part of the screen.</summary>
		static Camera DemoCamera(string name, Vector3 position, bool main, Rect? pixelRect = null)
		{
			GameObject go = DemoPlace(name, position, main ? "MainCamera" : null);
			return EngineDriver.AddComponent<Camera>(go, c => {
				if (pixelRect != null)
				{
					c.pixelRect = pixelRect.Value;
				}
			});
		}

		/// <summary>The phone menu: navigation mode, buttons, a text field, a slider; no phone controls.</summary>
		static void Menu()
		{
			Sdk();
			EngineDriver.AddComponent<DemoMenu>(DemoPlace("Menu", Vector3.zero), m => {});
		}

		/// <summary>Touches draw lines from a line prefab in front of the main camera; Clear clears them.</summary>
		static void Paint()
		{
			Sdk(Control("Clear", "onClearLines", 10, 10, 120, 60, Blank("clearButton"), "Clear"));
			DemoCamera("Main Camera", new Vector3(0, 0, -10), true);
			// The prefab: kept aside, untagged (lines get the LineSegment tag), never cleared itself.
			GameObject prefab = DemoPlace("LinePrefab", new Vector3(0, -1000, 0));
			EngineDriver.AddComponent<LineRenderer>(prefab, l => l.SetWidth(0.5f, 0.5f));
			EngineDriver.AddComponent<BMPaint>(DemoPlace("Paint", Vector3.zero), p => {
				p.prefab = prefab.transform;
				p.touchInterval = 0.05f;
			});
		}

		/// <summary>Two players, each a sphere with its chase camera on half the screen, on a terrain.</summary>
		static void Spheres()
		{
			Sdk(Control("Jump", "onJump", 20, 200, 120, 100, Blank("jumpButton"), "Jump"),
				Control("Accel", "onAccel", 340, 200, 120, 100, Blank("accelButton"), "Accel")).DevicesAllowed = 2;
			GameObject terrain = DemoPlace("Terrain", Vector3.zero);
			EngineDriver.AddComponent<Collider>(terrain, c => {});
			DemoSphere("Player 1", new Vector3(-5, 1, 0), new Rect(0, 0, Screen.width / 2, Screen.height));
			DemoSphere("Player 2", new Vector3(5, 1, 0), new Rect(Screen.width / 2, 0, Screen.width / 2, Screen.height));
			EngineDriver.AddComponent<SphereManager>(DemoPlace("SphereManager", Vector3.zero), m => {});
		}

		static void DemoSphere(string name, Vector3 position, Rect view)
		{
			GameObject sphere = DemoPlace(name, position);
			EngineDriver.AddComponent<Rigidbody>(sphere, r => {});
			EngineDriver.AddComponent<Collider>(sphere, c => {});
			Camera cam = DemoCamera(name + " Camera", position + new Vector3(0, 3, -8), false, view);
			cam.transform.LookAt(sphere.transform);
			EngineDriver.AddComponent<SphereControl>(sphere, s => s.chaseCam = cam);
		}

		/// <summary>Five cards shuffled in each new layout; Shuffle reshuffles, Accel toggles Jump.</summary>
		static void Cards()
		{
			Texture2D[] faces = new Texture2D[5];
			for (int i = 0; i < faces.Length; i++)
			{
				faces[i] = Blank("card" + (i + 1), 80, 120);
			}
			BMDisplayObject[] controls = new BMDisplayObject[8];
			Texture2D back = Blank("cardBack", 80, 120);
			for (int i = 0; i < 5; i++)
			{
				controls[i] = Control("Card" + (i + 1), "", 15 + i * 92, 20, 80, 120, back);
			}
			controls[5] = Control("Shuffle", "onShuffle", 20, 220, 120, 80, Blank("shuffleButton"), "Shuffle");
			controls[6] = Control("Jump", "", 180, 220, 120, 80, Blank("jumpButton"), "Jump");
			controls[7] = Control("Accel", "onAccel", 340, 220, 120, 80, Blank("accelButton"), "Accel");
			Sdk(controls);
			EngineDriver.AddComponent<CardGame>(DemoPlace("CardGame", Vector3.zero), g => {
				g.tex1 = Blank("tex1");
				g.tex2 = Blank("tex2");
				g.textures = faces;
			});
		}

		/// <summary>Jump swaps the bg image and the text; Accel toggles Jump.</summary>
		static void Controls()
		{
			Sdk(Control("bg", "", 0, 0, 480, 320, Blank("background", 480, 320)),
				Control("text", "", 140, 20, 200, 40, null, "Press Jump"),
				Control("Jump", "onJump", 20, 220, 120, 80, Blank("jumpButton"), "Jump"),
				Control("Accel", "onAccel", 340, 220, 120, 80, Blank("accelButton"), "Accel"));
			EngineDriver.AddComponent<ControlSchemeTest>(DemoPlace("ControlSchemeTest", Vector3.zero), t => {
				t.tex1 = Blank("tex1");
				t.tex2 = Blank("tex2");
			});
		}

		/// <summary>Shows trial or normal per device, logs each TrialModeChange.</summary>
		static void Trial()
		{
			Sdk();
			EngineDriver.AddComponent<TrialModeTest>(DemoPlace("TrialModeTest", Vector3.zero), t => {});
		}

		/// <summary>An object moved by the phone's gyro.</summary>
		static void Gyro()
		{
			Sdk();
			DemoCamera("Main Camera", new Vector3(0, 0, -10), true);
			EngineDriver.AddComponent<Gyroscope>(DemoPlace("Gyro Cube", Vector3.zero), g => {});
		}

		/// <summary>An object turned by the phone's orientation.</summary>
		static void Orientation()
		{
			Sdk();
			DemoCamera("Main Camera", new Vector3(0, 0, -10), true);
			EngineDriver.AddComponent<global::Orientation>(DemoPlace("Orientation Cube", Vector3.zero), o => {});
		}

		/// <summary>Tilt rotates the player, touches show as boxes, Fire logs; the main camera follows.</summary>
		static void EasyMove()
		{
			Sdk(Control("Fire", "onFire", 340, 200, 120, 100, Blank("fireButton"), "Fire"));
			GameObject player = DemoPlace("Player", Vector3.zero);
			EngineDriver.AddComponent<Rigidbody>(player, r => r.useGravity = false);
			EngineDriver.AddComponent<easyMove>(player, m => {});
			Camera cam = DemoCamera("Main Camera", new Vector3(0, 5, -10), true);
			EngineDriver.AddComponent<SmoothFollow>(cam.gameObject, f => f.target = player.transform);
		}
	}
}
