namespace IdleEngine.Modules
{
	public static class AnalyticsPlatform
	{
		public const long Adjust = 0L;
	}
}
