namespace IdleEngine.Guides
{
	public enum PerformStepMode
	{
		Unstarted,
		Construct,
		Teardown
	}
}
