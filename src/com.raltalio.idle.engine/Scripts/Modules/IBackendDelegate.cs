namespace IdleEngine.Modules
{
	public interface IBackendDelegate
	{
		void GameLinkedToDifferentPlatformId(BackendManager.BackendCallback<bool> callback);
		void ResetGame();
		void AskForGamePlatformLogin(BackendManager.BackendCallback<bool> callback);
	}
}
