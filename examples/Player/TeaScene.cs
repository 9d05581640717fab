// Example player: the tea-making robot-arm game scene.
using ObtaNo;
using UnityEngine;

namespace Player
{
	public static partial class Scenes
	{
		/// <summary>
		/// The tea game: the game manager and its sounds, the arm (fore arm, wrist, hand, four fingers of
		/// three segments), the camera, cup, tray, kettle, floor, the things that go in the cup, and the
		/// phone's gamepad controls, whose handlers are PlayerScript's on… methods.
		/// </summary>
		static void Tea()
		{
			BMDisplayObject welcome = Control("welcomescreen", "", 0, 0, 480, 320, Blank("welcomescreen", 480, 320));
			welcome.hidden = true;   // PlayerScript.ToggleWelcomeScreen(true) shows it over the pad
			Sdk(welcome,
				Control("up", "onUp", 80, 20, 80, 80, Blank("up"), "Forward"),
				Control("left", "onLeft", 0, 110, 80, 80, Blank("left"), "Left"),
				Control("right", "onRight", 160, 110, 80, 80, Blank("right"), "Right"),
				Control("down", "onDown", 80, 200, 80, 80, Blank("down"), "Back"),
				Control("raise", "onRaise", 250, 10, 110, 60, Blank("raise"), "Raise"),
				Control("lower", "onLower", 370, 10, 110, 60, Blank("lower"), "Lower"),
				Control("wristleft", "onWristLeft", 250, 80, 110, 60, Blank("wristleft"), "Wrist left"),
				Control("wristright", "onWristRight", 370, 80, 110, 60, Blank("wristright"), "Wrist right"),
				Control("open", "onFingersOpen", 250, 150, 110, 60, Blank("open"), "Open"),
				Control("half", "onFingersHalf", 370, 150, 110, 60, Blank("half"), "Half"),
				Control("closed", "onFingersClosed", 250, 220, 110, 60, Blank("closed"), "Closed"),
				Control("thumb", "onThumb", 370, 220, 110, 60, Blank("thumb"), "Thumb"));

			// The game manager: rules, events, recipe, timer; the sounds the other scripts ask for.
			GameObject manager = TeaPlace("_GameManager", Vector3.zero, null);
			AudioSource effects = manager.AddComponent<AudioSource>();
			AudioSource music = TeaPlace("Music", Vector3.zero, manager.transform).AddComponent<AudioSource>();
			music.clip = TeaClip("Music");
			music.Play();
			EngineDriver.AddComponent<GameManagerScript>(manager, g => {
				g.mLogoTex = Blank("Logo", 1920, 1080);
				g.TimerStyle = new GUIStyle("timer") { fontSize = 32, alignment = TextAnchor.MiddleCenter };
			});
			EngineDriver.AddComponent<AudioManager>(manager, a => {
				a.mAudioSource = effects;
				a.MusicSource = music;
				a.SmashClip = TeaClip("Smash");
				a.MetalBoxClip = TeaClip("MetalBox");
				a.SuccessClip = TeaClip("Success");
				a.MotorClip = new AudioClip[] { TeaClip("Motor1"), TeaClip("Motor2") };
				a.ServoClip = new AudioClip[] { TeaClip("Servo1"), TeaClip("Servo2") };
				a.PlopClip = new AudioClip[] { TeaClip("Plop1"), TeaClip("Plop2") };
				a.GlassClip = new AudioClip[] { TeaClip("Glass1"), TeaClip("Glass2") };
			});

			// The arm. The fore arm is the one player: the keyboard and mouse drive it, and a phone
			// that connects is handed it by GameManagerScript.SpawnPlayer (GameObject.Find("ForeArm")).
			GameObject target = TeaPlace("ArmTarget", new Vector3(0, 4, -3), null);
			target.AddComponent<ParticleSystem>();
			GameObject foreArm = TeaBody("ForeArm", new Vector3(0, 4, -3), null);
			ConfigurableJoint shoulder = foreArm.AddComponent<ConfigurableJoint>();
			PlayerScript player = EngineDriver.AddComponent<PlayerScript>(foreArm, p => {
				p.mOwner = foreArm;
				p.mWelcomeScreen = welcome.UpImage;
			});
			EngineDriver.AddComponent<ArmScript>(foreArm, a => {
				a.Player = player;
				a.mSystem = target.GetComponent<ParticleSystem>();
				a.CJoint = shoulder;
			});
			foreArm.AddComponent<MetalBoxPhysicsAudioScript>();
			GameObject wrist = TeaBody("Wrist", new Vector3(0, 0, 1.5f), foreArm.transform);
			wrist.AddComponent<HingeJoint>().connectedBody = foreArm.rigidbody;
			EngineDriver.AddComponent<WristScript>(wrist, w => w.Wrist = wrist);
			GameObject hand = TeaBody("Hand", new Vector3(0, 0, 0.5f), wrist.transform);
			hand.AddComponent<HingeJoint>().connectedBody = wrist.rigidbody;
			EngineDriver.AddComponent<HandScript>(hand, h => {
				h.Hand = hand;
				h.Owner = player;
			});
			string[] fingers = { "Index", "Middle", "Ring", "Thumb" };
			KeyCode[] keys = { KeyCode.Q, KeyCode.W, KeyCode.E, KeyCode.R };
			for (int i = 0; i < fingers.Length; i++)
			{
				bool thumb = i == 3;
				Vector3 root = thumb ? new Vector3(-0.4f, 0, 0.2f) : new Vector3(-0.2f + 0.2f * i, 0, 0.5f);
				GameObject proximal = TeaSegment(fingers[i] + "Proximal", root, hand);
				GameObject intermediate = TeaSegment(fingers[i] + "Intermediate", new Vector3(0, 0, 0.25f), proximal);
				GameObject distal = TeaSegment(fingers[i] + "Distal", new Vector3(0, 0, 0.2f), intermediate);
				distal.AddComponent<StickyFingerScript>();
				EngineDriver.AddComponent<FingerScript>(proximal, f => {
					f.Owner = player;
					f.Key = keys[i];
					f.IsThumb = thumb;
					f.Proximal = proximal;
					f.Intermediate = intermediate;
					f.Distal = distal;
				});
			}

			// The camera looks at the arm and follows the hand.
			GameObject eye = TeaPlace("Main Camera", new Vector3(5, 7, -5), null);
			eye.transform.LookAt(foreArm.transform);
			eye.tag = "MainCamera";
			eye.AddComponent<Camera>();
			EngineDriver.AddComponent<CameraScript>(eye, c => {
				c.mTarg = hand;
				c.mScript = foreArm.GetComponent<ArmScript>();
			});

			// The cup, its water (what goes in the cup is counted there) and its steam.
			GameObject cup = TeaBody("Cup", new Vector3(0, 1, 2), null);
			cup.tag = "Cup";
			cup.AddComponent<CupScript>();
			AudioSource cupAudio = cup.AddComponent<AudioSource>();
			EngineDriver.AddComponent<CupPhysicsAudioScript>(cup, c => {
				c.AudioSrc = cupAudio;
				c.CupSmallImpact = TeaClip("CupSmallImpact");
			});
			GameObject water = TeaPlace("CupWater", new Vector3(0, 0.2f, 0), cup.transform);
			water.AddComponent<Collider>().isTrigger = true;
			GameObject steam = TeaPlace("Steam", Vector3.zero, water.transform);
			steam.AddComponent<ParticleSystem>();
			steam.AddComponent<DisableAtLowDetail>();
			EngineDriver.AddComponent<WaterAddScript>(water, w => w.SteamSystem = steam.GetComponent<ParticleSystem>());

			// Serving a right cup on the tray wins; a cup on the floor smashes.
			GameObject tray = TeaPlace("Tray", new Vector3(3, 1, 0), null);
			tray.AddComponent<Collider>();
			tray.AddComponent<TeaTrayScript>();
			tray.AddComponent<MetalBoxPhysicsAudioScript>();
			GameObject floor = TeaPlace("Floor", Vector3.zero, null);
			floor.AddComponent<Collider>();
			floor.AddComponent<FloorScript>();

			// The kettle: a hit on its button spawns hot water at the spout and flashes the light.
			GameObject molecule = TeaBody("WaterMolecule", Vector3.zero, null);
			molecule.tag = "WaterMolecule";
			molecule.AddComponent<MoleculeScript>();
			molecule.SetActive(false);   // the prefab HotWaterScript instantiates
			GameObject kettle = TeaBody("Kettle", new Vector3(-3, 1, 0), null);
			kettle.AddComponent<MetalBoxPhysicsAudioScript>();
			GameObject spout = TeaPlace("KettleSpout", new Vector3(0.6f, 1, 0), kettle.transform);
			GameObject lamp = TeaPlace("KettleLight", new Vector3(0, 1.2f, 0), kettle.transform);
			lamp.AddComponent<Light>().color = Color.red;
			lamp.AddComponent<DisableAtLowDetail>();
			GameObject button = TeaPlace("KettleButton", new Vector3(0, 1.1f, 0), kettle.transform);
			button.AddComponent<Collider>().isTrigger = true;
			AudioSource buttonAudio = button.AddComponent<AudioSource>();
			EngineDriver.AddComponent<HotWaterScript>(button, h => {
				h.AudioSrc = buttonAudio;
				h.ButtonSound = TeaClip("KettleButton");
				h.SteamSound = TeaClip("KettleSteam");
				h.EmitLight = lamp.GetComponent<Light>();
				h.WaterObject = molecule;
				h.EmitPoint = spout;
			});

			// What goes in the cup, with the tags WaterAddScript and StickyFingerScript compare.
			TeaBody("TeaBag", new Vector3(1, 1, 1), null).tag = "TeaBag";
			GameObject bowl = TeaBody("SugarBowl", new Vector3(-1, 1, 1), null);
			bowl.AddComponent<GlassPhysicsAudioScript>();
			for (int i = 1; i <= 3; i++)
				TeaBody("SugarCube" + i, new Vector3(-1, 1.2f, 0.8f + 0.2f * i), null).tag = "SugarCube";
			GameObject jug = TeaBody("MilkJug", new Vector3(1.5f, 1, 2), null);
			jug.AddComponent<GlassPhysicsAudioScript>();
			for (int i = 1; i <= 10; i++)
				TeaDrop("Milk" + i, "MilkMolecule", jug);
			GameObject jar = TeaBody("CoffeeJar", new Vector3(-1.5f, 1, 2), null);
			jar.AddComponent<GlassPhysicsAudioScript>();
			for (int i = 1; i <= 3; i++)
				TeaDrop("Coffee" + i, "CoffeeMolecule", jar);

			// The phone side: connects hand the fore arm to the phone's device.
			TeaPlace("ObtaNoIntegration", Vector3.zero, null).AddComponent<ObtaNoIntegration>();
		}

		static AudioClip TeaClip(string name)
		{
			AudioClip clip = new AudioClip();
			clip.name = name;
			return clip;
		}

		static GameObject TeaPlace(string name, Vector3 position, Transform parent)
		{
			GameObject go = new GameObject(name);
			if (parent != null)
				go.transform.SetParent(parent, false);
			go.transform.localPosition = position;
			return go;
		}

		/// <summary>An object with a rigidbody and a collider.</summary>
		static GameObject TeaBody(string name, Vector3 position, Transform parent)
		{
			GameObject go = TeaPlace(name, position, parent);
			go.AddComponent<Rigidbody>();
			go.AddComponent<Collider>();
			return go;
		}

		/// <summary>A finger segment hinged on the one before it.</summary>
		static GameObject TeaSegment(string name, Vector3 position, GameObject previous)
		{
			GameObject go = TeaBody(name, position, previous.transform);
			HingeJoint hinge = go.AddComponent<HingeJoint>();
			hinge.connectedBody = previous.rigidbody;
			hinge.useSpring = true;
			return go;
		}

		/// <summary>A drop of milk or coffee just above its container.</summary>
		static void TeaDrop(string name, string tag, GameObject container)
		{
			Vector3 above = container.transform.position + new Vector3(0, 0.5f, 0);
			GameObject go = TeaBody(name, above, null);
			go.tag = tag;
			go.AddComponent<MoleculeScript>();
		}
	}
}
