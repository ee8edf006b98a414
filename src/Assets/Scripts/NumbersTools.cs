/*
 * Formats doubles as short strings. Values below 1000 keep up to two decimals; larger values show
 * the leading digit group and two decimals with trailing zeros removed, followed by the suffix for
 * their power of a thousand.
 */
using UnityEngine;
using System.Collections.Generic;

public static class NumbersTools {

	public static readonly List<string> ShortScales = new List<string>
	{
		#region
		"K", // Thousand, 10^3
		"M", // Million, 10^6
		"B", // Billion, 10^9
		"T", // Trillion, 10^12
		"Q", // Quadrillion, 10^15
		"aa",// 10^18
		"ab",// 10^21
		"ac",// 10^24
		"ad",// 10^27
		"ae",// 10^30
		"af",// 10^33
		"ag",// 10^36
		"ah",// 10^39
		"ai",// 10^42
		"aj",// 10^45
		"ak",// 10^48
		"al",// 10^51
		"am",// 10^54
		"an",// 10^57
		"ao",// 10^60
		"ap",// 10^63
		"aq",// 10^66
		"ar",// 10^69
		"as",// 10^72
		"at",// 10^75
		"au",// 10^78
		"av",// 10^81
		"aw",// 10^84
		"ax",// 10^87
		"ay",// 10^90
		"az",// 10^93
		"infinity"
		#endregion
	};

	public static string Format (this double value)
	{
		return FormatedText(value);
	}

	private static string FormatedText (double value)
	{
		if (value == 0) return "0";
		if (value < 1000f) return string.Format("{0:0.##}", value);

		int digits = value.CountDigits ();
		// More than 96 integer digits (32 entries times 3) yields "infinity".
		if (digits > ShortScales.Count * 3) return "infinity"; 

		string text = value.ToString ("0.00");
		string result = string.Empty;

		// The digit count sets the leading group: 1500 has 4 digits, so first is 1, and text
		// "1500.00" gives "1.50", trimmed to "1.5"; order 3 picks index 0, giving "1.5K".
		int first = digits % 3;
		if (first == 0)
			first = 3;

		for (int i = 0; i < first; i++)
			result += text[i];

		result += ".";

		for (int i = 0; i < 2; i++)
			result += text[i + first];
		
		int order = digits - first;
		while (result.EndsWith ("0"))
			result = result.Substring (0, result.Length - 1);
		
		if (result.EndsWith (".")) 
			result = result.Substring (0, result.Length - 1);
		
		result += ShortScales [(order / 3) - 1];

		return result;
	}

	private static int CountDigits(this double value)
	{
		// Counts the digits of the value rounded to an integer.
		return string.Format ("{0:F0}", value).Length;
	}
}
