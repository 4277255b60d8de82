namespace Valdaro.Gameplay
{
    /// <summary>
    /// Result of a completed objective.
    /// </summary>
    public interface IObjectiveCompletedData
    {
        bool IsTutorial { get; }
        bool WasSkipped { get; }
        int ObjectiveId { get; }
    }
}
