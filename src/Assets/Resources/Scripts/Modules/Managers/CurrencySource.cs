public static class CurrencySource
{
	public const int IntermittentAdReward = 1;
}
