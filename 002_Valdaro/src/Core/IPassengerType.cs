/*
 * Exposes read-only passenger type data: a float Width, an Id, an integer Weight and
 * WillExitAnywhere.
 */
namespace Valdaro.Core
{
    public interface IPassengerType
    {
        float Width { get; }
        string Id { get; }
        int Weight { get; }
        bool WillExitAnywhere { get; }
    }
}
