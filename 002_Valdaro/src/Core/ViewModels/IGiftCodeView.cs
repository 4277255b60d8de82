/*
 * Provides a read-only view of a gift code: its Id and Code strings.
 */
namespace Valdaro.Core.ViewModels
{
    public interface IGiftCodeView
    {
        string Id { get; }
        string Code { get; }
    }
}
