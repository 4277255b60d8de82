/*
 * Handles a pre-permission popup: it hands out a queued request and consumes it with the user's
 * bool response.
 */
using Fox.Helpers;

namespace Valdaro.Services
{
	public interface INotificationManager
	{
		bool CanShowPrePermissionPopup { get; }
		QueuedNotification GetPrePermissionRequest();
		void ConsumeQueuedNotification(QueuedNotification request, bool response);
		void Reset();
	}
}
