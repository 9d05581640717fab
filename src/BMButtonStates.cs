/*
 * Holds the two string names for a button's pressed and released states.
 */
using UnityEngine;

public class BMButtonStates : object {
	
	public static string  DOWN_STATE = "down";
	public static string UP_STATE = "up";
}
