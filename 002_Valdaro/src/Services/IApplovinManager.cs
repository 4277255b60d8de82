namespace Valdaro.Services
{
    /// <summary>
    /// Marks the AppLovin manager; the game calls nothing on it.
    /// </summary>
    public interface IApplovinManager
    {
    }
}
