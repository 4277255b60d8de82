/*
 * Carries an untyped data item from a submitted panel, so callers must cast it.
 */
namespace Fox.UI
{
    public interface IPanelSubmitResult
    {
        object DataItem { get; }
    }
}
