public static class AudioControl
{
	public static class Effect
	{
		public const int NONE = AudioManager.NormalPriority;
	}
}
