/*
 * Maps a slot id to a fixed palette colour, cycling through the table, with black for ids of zero
 * or below.
 */
using System;
using UnityEngine;

public class BMSlotDisplay:MonoBehaviour
{

	static uint[] colors = {0xFF6600,0xFFCC00,0xFF3399,0xFF0066,0xCC00FF,0x999900,0x9999CC,0x00CC99,0x009900,0x00CCFF,0x003366,0x99FF00,0xCC0000,0x80CD68,0x6600FF};
	internal static Color GetSlotColor(int slotId){

		if( slotId<=0 ){ return Color.black;}


		// Slot 1 takes the first entry; with fifteen entries, slot 16 gives (16-1) % 15 = 0 and
		// wraps back to it.
		int index = (Mathf.Max(1,slotId)-1) % colors.Length;

		return UIntToColor( colors[index] );
	}

	/// <summary>
	/// Convert RGB uint code to color
	/// </summary>
	/// <returns>The to color.</returns>
	/// <param name="color">Color.</param>
	private static Color UIntToColor(uint color)
	{
		var r = ((color & 0x00FF0000) >> 16)/255f;
		var g = ((color & 0x0000FF00) >> 8 )/255f;
		var b = ((color & 0x000000FF) >> 0 )/255f;

		return new Color(r,g,b,1);
	}

}
