namespace Valdaro.Gameplay
{
	/// <summary>
	/// Lists the lifecycle states a stage session reports through IStageSession.State.
	/// </summary>
	public enum SessionState
	{
		Running,
		Paused,
		Completed,
		Done,
		GameOver,
	}
}
