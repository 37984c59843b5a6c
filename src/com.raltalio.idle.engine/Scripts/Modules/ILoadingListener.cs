namespace IdleEngine.Modules
{
	public interface ILoadingListener
	{
		void LoginComplete();
		void FriendsLoaded();
		void CSVProcessed();
		void LiveEventsProcessed();
		void AssetsProcessed();
		void LanguageProcessed();
		void ManagersProcessed();
	}
}
