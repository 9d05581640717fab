/*
 * Deactivates its object at startup when the quality level index is 0 or 1.
 */
using UnityEngine;

public class DisableAtLowDetail : MonoBehaviour {
    // Use this for initialization
    void Start () {
        if (QualitySettings.GetQualityLevel() <= 1)
        {
            gameObject.SetActive(false);
        }
	}
}
