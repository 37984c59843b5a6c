using System;
using System.Text;

public static class RandomIdGenerator
{
	private const string Base36Digits = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";
	private static readonly Random _random = new Random();

	public static string GetBase36(int length)
	{
		StringBuilder id = new StringBuilder(length);
		lock (_random)
		{
			for (int i = 0; i < length; i++)
			{
				id.Append(Base36Digits[_random.Next(Base36Digits.Length)]);
			}
		}
		return id.ToString();
	}
}
