using System.Text;
using IdleEngine.Helpers;

public static class FormatExtensions
{
	private static readonly int[] RomanValues = { 1000, 900, 500, 400, 100, 90, 50, 40, 10, 9, 5, 4, 1 };
	private static readonly string[] RomanSymbols = { "M", "CM", "D", "CD", "C", "XC", "L", "XL", "X", "IX", "V", "IV", "I" };

	public static string FormatValueString(this double value)
	{
		return StringFormatter.FormatValueString(value);
	}

	public static string FormatValueString(this int value)
	{
		return StringFormatter.FormatValueString(value);
	}

	public static string TimeStringForSeconds(this int seconds, bool showDays = false)
	{
		return StringFormatter.TimeStringForSeconds(seconds, showDays);
	}

	public static string ToRomanNumeral(this int number)
	{
		if (number <= 0)
		{
			return number.ToString();
		}
		StringBuilder roman = new StringBuilder();
		for (int i = 0; i < RomanValues.Length; i++)
		{
			while (number >= RomanValues[i])
			{
				roman.Append(RomanSymbols[i]);
				number -= RomanValues[i];
			}
		}
		return roman.ToString();
	}
}
