// Stand-in for the Unity engine: QualitySettings with the usual list of levels.
namespace UnityEngine
{
	public static class QualitySettings
	{
		private static readonly string[] s_Names = { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
		private static int s_Level = s_Names.Length - 1;

		public static string[] names => (string[])s_Names.Clone();

		public static int GetQualityLevel()
		{
			return s_Level;
		}

		public static void SetQualityLevel(int index)
		{
			SetQualityLevel(index, true);
		}

		public static void SetQualityLevel(int index, bool applyExpensiveChanges)
		{
			if (index < 0)
			{
				index = 0;
			}
			if (index >= s_Names.Length)
			{
				index = s_Names.Length - 1;
			}
			s_Level = index;
		}
	}
}
