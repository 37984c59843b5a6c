public static class FlowLogger
{
	public enum PerkPointFlowReason
	{
		PrestigeCompensation = 1
	}
}
