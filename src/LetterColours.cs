/*
 * Holds a palette of fifteen colour sets, each with main, detail and shadow colours, plus a cursor
 * that moves through them. Start fills the palette, RandomiseStartingColour picks a random
 * starting index, and GetNextColour advances the cursor and wraps past the end. Until Start has
 * run the list is empty, so both getters throw.
 */
using UnityEngine;
using System.Collections.Generic;

public class LetterColours : Singleton<LetterColours>
{
	public class LetterColour
	{

		public Color colour_main;
		public Color colour_detail;
		public Color colour_shadow;

		/// <summary>
		/// Each channel is a byte from 0 to 255 divided by 255.0f into Unity's 0 to 1 range, for
		/// example 232 becomes about 0.91.
		/// </summary>
		public LetterColour(int main_r, int main_g, int main_b, int detail_r, int detail_g, int detail_b, int shadow_r, int shadow_g, int shadow_b)
		{
			colour_main = new Color(main_r / 255.0f,main_g / 255.0f,main_b / 255.0f);
			colour_detail=new Color(detail_r / 255.0f,detail_g / 255.0f,detail_b / 255.0f );
			colour_shadow = new Color(shadow_r / 255.0f,shadow_g / 255.0f,shadow_b / 255.0f);
		}
	
	}

	public List<LetterColour> letter_colours = new List<LetterColour>();
	/// <summary>
	/// Defaults to 0, so without RandomiseStartingColour the first palette entry is current.
	/// </summary>
	int current_colour_index;

	void Start()
	{
		letter_colours.Add(new LetterColour(232,76,61,174,60,48,174,60,48));
		letter_colours.Add(new LetterColour(61,97,232,48,73,174,48,73,174));
		letter_colours.Add(new LetterColour(90,61,232,70,48,174,70,48,174));
		letter_colours.Add(new LetterColour(232,134,61,174,105,48,174,105,48));
		letter_colours.Add(new LetterColour(61,158,232,48,118,174,48,118,174));
		letter_colours.Add(new LetterColour(118,61,232,92,48,174,92,48,174));
		letter_colours.Add(new LetterColour(230,190,39,172,144,32,172,144,32));
		letter_colours.Add(new LetterColour(39,211,230,32,158,172,32,158,172));
		letter_colours.Add(new LetterColour(161,39,230,123,32,172,123,32,172));
		letter_colours.Add(new LetterColour(176,207,46,129,155,36,129,155,36));
		letter_colours.Add(new LetterColour(46,207,176,36,155,136,36,155,136));
		letter_colours.Add(new LetterColour(186,46,207,142,36,155,142,36,155));
		letter_colours.Add(new LetterColour(151,223,59,112,167,46,112,167,46));
		letter_colours.Add(new LetterColour(59,223,115,46,167,88,46,167,88));
		letter_colours.Add(new LetterColour(223,59,167,167,46,124,167,46,124));
	}

	public void RandomiseStartingColour()
	{
		// The upper bound is excluded, so with fifteen entries the index is 0 to 14.
		current_colour_index = Random.Range(0,letter_colours.Count);
	}

	public LetterColour GetCurrentColour()
	{

		// Reads the entry without moving the cursor, so repeated calls return the same colour set.
		return letter_colours[current_colour_index];
	}

	public LetterColour GetNextColour()
	{
		current_colour_index++;
		// Wraps to the start, so from index 14 the next colour is entry 0.
		if(current_colour_index >=letter_colours.Count)
			current_colour_index=0;

		return letter_colours[current_colour_index];
	}
	
	
}
