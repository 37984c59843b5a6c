public static class AudioModifiers
{
	public static class EmitterOptions
	{
		public const int Exclusive = 0;
	}
}
