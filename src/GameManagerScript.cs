/*
 * Runs one tea-making round. It picks sugar and milk targets, keeps the round's progress in static
 * fields that other scripts update through static calls, and judges a served cup with
 * IsCupScriptAWin. FlagFailure and AddEvent write to a shared event log, and a failure also stops
 * the round timer. OnGUI draws the newest log lines, the controls with the active ones in green,
 * the recipe with met steps in green, the timer and a fading logo. Because the static state
 * survives a scene reload, Awake clears it at the start of each round.
 */
using System.Collections.Generic;
using UnityEngine;

public class GameManagerScript : MonoBehaviour {
    /// <summary>
    /// A value of -1 means no difficulty has been chosen, and F1 to F3 set 0, 1 or 2. Awake does
    /// not reset it, so it carries through reloads.
    /// </summary>
    public static int mnDifficulty = -1;

    /// <summary>
    /// Both targets range from 0 to 2: sugar lumps, and milk level (0 black, 1 dash, 2 milky),
    /// matching SetStrings.
    /// </summary>
    private static int mnTargetSugar = 0;
    private static int mnTargetStrength = 0;
 
    /// <summary>
    /// The list is created in Start, so AddEvent called before the first Start would find it null.
    /// </summary>
    public static List<string> maEvents;

    public GUIStyle TimerStyle;
    private float mrTime = 0.0f;

    public static void AddEvent(string lEvent)
    {
        maEvents.Add(lEvent);
        Debug.Log(lEvent);
    }

    /// <summary>
    /// Holds the last milk ratio reported by other scripts, which is compared with the target to
    /// turn the recipe line green.
    /// </summary>
    private static int mnMilkRatio = 0;
    private static int mnSugarInCup = 0;

    public Texture2D mLogoTex;
    float mrLogoAlphaFade;
    Vector3 scale;
    float originalWidth = 1920; // define here the original resolution
    float originalHeight = 1080; // you can also get this values from your Gui scene in runtime
    /// <summary>
    /// Sets how many seconds the logo overlay stays visible, and the remaining value is also the
    /// overlay's alpha.
    /// </summary>
    float mrFadeTimer = 3.0f;
    void Awake()
    {
        // A reload (F10) starts a new round with an empty cup.
        mbFreezeTime = false;
        // Static fields outlive a scene reload, so each one is cleared here before the new round.
        mbTeaBagAdded = false;
        mbEnoughWaterInCup = false;
        mnMilkRatio = 0;
        mnSugarInCup = 0;
        TeaTrayScript.mbGameover = false;
    }
    // Use this for initialization
    void Start ()
    {
        maEvents = new List<string>();
        // Each Start rolls new targets of 0, 1 or 2, and F1 to F3 can later overwrite them with
        // fixed pairs.
        mnTargetSugar = Random.Range(0,3);
        mnTargetStrength = Random.Range(0, 3);

        // Must run after the targets are set, since the recipe text is derived from them.
        SetStrings();
        AddEvent("As a recent amputee, given the gift of a new robot arm");
        AddEvent("you are tasked with the job of...");
        AddEvent("MAKING A CUP OF TEA!");
        AddEvent("F1 : Easy mode");
        AddEvent("F2 : Normal mode");
        AddEvent("F3 : Hard mode");
        AddEvent("Alt-F4 : Super-easy mode");
        AddEvent("F10 : Reset game");
        AddEvent("M : Toggle Music");
        AddEvent("Good luck!");
    }

    private string mSugarString = "ERROR";
    private string mStrengthString = "ERROR";
    /// <summary>
    /// A target outside 0 to 2 leaves its text as "ERROR".
    /// </summary>
    void SetStrings()
    {
        if (mnTargetSugar == 0) mSugarString = "Unsweetened";
        if (mnTargetSugar == 1) mSugarString = "1 Lump";
        if (mnTargetSugar == 2) mSugarString = "Extra sugary!";
        if (mnTargetStrength == 0) mStrengthString = "Black";
        if (mnTargetStrength == 1) mStrengthString = "Dash of milk";
        if (mnTargetStrength == 2) mStrengthString = "Milky";
    }

    public static void MilkAdded(int lnRatio)
    {
        // The checks are independent, so one call can flag several failures; for example, target 0
        // with ratio 3 logs three of them.
        if (mnTargetStrength == 0)
        {
            FlagFailure("Added milk when Black Tea was requested!");
        }
        if (lnRatio == 3)
            FlagFailure("Too much milk for any gentleman to drink!");
        if (lnRatio > mnTargetStrength)
            FlagFailure("Too much milk added!");

        // The ratio is stored even when a failure was flagged.
        mnMilkRatio = lnRatio;
    }

    private bool mbGUI = true;
	// Update is called once per frame
    public static bool mbFreezeTime = false;
	void Update () {
        mrFadeTimer -= Time.deltaTime;
        // Returns at once so no other input is handled on the frame the scene reloads.
        if (Input.GetKeyDown(KeyCode.F10))
        {
            mrFadeTimer = 1.0f; // Lazy approach, just wait until the pic is covering everything!
            Application.LoadLevel(0);
            return;
        }

        if (Input.GetKeyDown(KeyCode.F1))
        {
            // Difficulty overrides the random targets: easy is unsweetened and black, normal is
            // unsweetened with a dash of milk, and hard is extra sugary and milky.
            mnDifficulty = 0;
            mnTargetSugar = 0;
            mnTargetStrength = 0;
            SetStrings();
            AddEvent("Easy difficulty activated");
            AddEvent("STICKY FINGERS ACTIVE WHEN THUMB IS PRESSED");
        }
        if (Input.GetKeyDown(KeyCode.F2))
        {
            mnDifficulty = 1;
            mnTargetSugar = 0;
            mnTargetStrength = 1;
            SetStrings();
            AddEvent("Normal difficulty activated");
        }
        if (Input.GetKeyDown(KeyCode.F3))
        {
            mnDifficulty = 2;
            mnTargetSugar = 2;
            mnTargetStrength = 2;
            SetStrings(); 
            AddEvent("Hard difficulty activated");
        }

        // The clock stops once FlagFailure sets the freeze flag and stays stopped until Awake
        // clears it.
        if (!mbFreezeTime) mrTime += Time.deltaTime;

        if (Input.GetKeyDown(KeyCode.H))
            mbGUI = !mbGUI;
	}

    public static void SugarInCup(int lnSugar) {
        // Overwrites rather than adds, so callers pass the full count, and any count above the
        // target fails.
        mnSugarInCup = lnSugar;
        if (mnSugarInCup > mnTargetSugar)
        {
            FlagFailure("Too much sugar!");
        }
        Debug.Log("SIC : " + mnSugarInCup);
        Debug.Log("TS : " + mnTargetSugar);
    }

    /// <summary>
    /// Checks water, strength and sugar in that order, logs only the first mismatch and returns
    /// false. For example, 12 water with the right strength but 1 lump against a target of 0 gives
    /// "Wrong amount of sugar!".
    /// </summary>
    public bool IsCupScriptAWin(WaterAddScript lScript)
    {
        if (lScript == null) { Debug.Log("Null wateraddscript in check?"); return false; }
        // Ten water units is the minimum needed to serve.
        if(lScript.mnWaterInCup<10)
        {
            AddEvent("Not enough water to serve!");
            return false;
        }
        if( lScript.mnStrength != mnTargetStrength)
        {
            AddEvent("Strength is wrong!");
            return false;
        }
        if (lScript.mnSugarInCup != mnTargetSugar)
        {
            AddEvent("Wrong amount of sugar!");
            return false;
        } 
        return true;
    }

    void OnGUI()
    {
        // Event log (left)
        if (!mbGUI) return;
        // Disable if this is the light blue camera render.
        if (Camera.mainCamera == null) return; 
        if (maEvents == null) { Debug.Log("Confusion, null events?!"); return; }
        // Shows the newest 16 events, spaced 24 px apart from y=32. With 20 events, entries 4 to
        // 19 are shown; with 5 events, rows 5 to 15 are left empty.
        int lnStart = maEvents.Count - 16;
        if (lnStart < 0) lnStart = 0;
        for (int lnLine = 0; lnLine < 16; lnLine++)
        {
            if (lnLine + lnStart >= maEvents.Count)
                continue;
            Rect lrct = new Rect(32,32+(lnLine*24),400,24);
            GUI.TextField(lrct, maEvents[lnLine+lnStart]);
        }
        

        // Controls (right)
        Rect lrContRect = new Rect(Camera.mainCamera.pixelWidth - 256, 32, 256, 24);
        GUI.TextField(lrContRect, "Controls:");
        lrContRect.y += 24;
        // Each control line turns green while its input is active, and the colour goes back to
        // white before the next line so the highlight does not spread.
        if (!Input.GetMouseButton(0) && !Input.GetMouseButton(1))
            GUI.color = Color.green;
        GUI.TextField(lrContRect, "Mouse : Forwards/Sideways");
        lrContRect.y += 24;
        GUI.color = Color.white;

        if (Input.GetMouseButton(0) && !Input.GetMouseButton(1))
            GUI.color = Color.green;
        GUI.TextField(lrContRect, "Mouse + LMB : Rotate/Angle Wrist");
        lrContRect.y += 24;
        GUI.color = Color.white;
        if (Input.GetMouseButton(1))
            GUI.color = Color.green;
        GUI.TextField(lrContRect, "Mouse + RMB : Lower/Raise arm");
        lrContRect.y += 24;

        GUI.color = Color.white;
        GUI.TextField(lrContRect, "QWE : Clench Fingers");
        lrContRect.y += 24;

        if (Input.GetKey(KeyCode.R))
            GUI.color = Color.green;
        GUI.TextField(lrContRect, "R : Clench Thumb");
        lrContRect.y += 24;
        GUI.color = Color.white;

        if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.Space))
            GUI.color = Color.green;
        GUI.TextField(lrContRect, "SPACE or LSHIFT : Clench Halfway");
        lrContRect.y += 24;
        GUI.color = Color.white;

        
        // Recipe (top middle)
        lrContRect.x = Camera.mainCamera.pixelWidth / 2 - 128;
        lrContRect.y = 32;
        GUI.TextField(lrContRect, "-INSTRUCTIONS-");
        lrContRect.y += 24;
        GUI.color = Color.white;
        // Exactly one of the three tea lines is drawn, chosen by the tea bag and water flags.
        if (!mbTeaBagAdded)
            GUI.TextField(lrContRect, "-ADD TEA BAG");
        if (mbTeaBagAdded && !mbEnoughWaterInCup)
            GUI.TextField(lrContRect, "-ADD WATER TO TASTE");
        if (mbTeaBagAdded && mbEnoughWaterInCup)
        {
            GUI.color = Color.green;
            GUI.TextField(lrContRect, "-TEA");
            GUI.color = Color.white;
        }
        lrContRect.y += 24;
        // Turns green when the reported count equals the target, so an unsweetened target shows
        // green before any sugar is added.
        if (mnSugarInCup == mnTargetSugar) GUI.color = Color.green;
            GUI.TextField(lrContRect, "-" + mSugarString);
        lrContRect.y += 24;
        GUI.color = Color.white;
        if (mnMilkRatio == mnTargetStrength) GUI.color = Color.green;
            GUI.TextField(lrContRect, "-" + mStrengthString);
        lrContRect.y += 24;
        GUI.color = Color.white;
        GUI.TextField(lrContRect, "-Serve!");
        lrContRect.y += 24;
        GUI.color = Color.white;

        // Timer (at very bottom)
        lrContRect.x = Camera.mainCamera.pixelWidth / 2 - 128;
        lrContRect.y = Camera.mainCamera.pixelHeight - 64;
        lrContRect.width = 256;
        lrContRect.height = 48;
        // Shows the elapsed time in whole seconds.
        GUI.TextField(lrContRect, mrTime.ToString("F0"), TimerStyle);

        if (mrFadeTimer > 0.0f)
        {
            // Scales a 1920×1080 layout to the screen, for example by 0.5 on each axis at 960×540,
            // so the logo rect covers the whole screen.
            scale.x = Screen.width / originalWidth; // calculate hor scale
            scale.y = Screen.height / originalHeight; // calculate vert scale
            scale.z = 1;
            var svMat = GUI.matrix; // save current matrix
            // substitute matrix - only scale is altered from standard
            GUI.matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, scale);
            Rect lArect = new Rect(0, 0, originalWidth, originalHeight);
            // The alpha follows the remaining fade time and reaches 0 as the timer runs out.
            GUI.color = new Color(1, 1, 1, mrFadeTimer);
            GUI.DrawTexture(lArect, mLogoTex, ScaleMode.StretchToFill);
            GUI.color = Color.white;
            // Restoring the matrix keeps the scale from affecting later GUI calls.
            GUI.matrix = svMat; // restore matrix
        }


     }

    public static void TeaBagAdded()
    {
        // Once set, this flag stays true until Awake clears it.
        mbTeaBagAdded = true;
    }

    public static void TenWaterInCup(bool lbEnoughWater)
    {
        // Unlike the tea bag flag, this one can be set back to false.
        mbEnoughWaterInCup = lbEnoughWater;
    }

    private static bool mbTeaBagAdded = false;
    private static bool mbEnoughWaterInCup = false;

    public static void FlagFailure(string lReason)
    {
        // Only freezes the timer and logs three events; nothing here stops play.
        mbFreezeTime = true;
        Debug.Log("FAILED! REASON : " + lReason);
        AddEvent("FAILURE!");
        AddEvent(lReason);
        AddEvent("Press F10 to try again!");
    }

    public GameObject SpawnPlayer()
    {
        // Returns the existing object named "ForeArm" rather than creating one, or null if no such
        // object exists.
        return GameObject.Find("ForeArm");
    }
    


}
