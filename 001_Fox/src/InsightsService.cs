/*
 * Declares one operation that attaches a user id string to the service.
 */
namespace Fox
{
    public interface InsightsService
    {
        void AttachUserId( string userId );
    }
}
