/*
 * Records one scheduled local notification: its id, its type, the UTC time it is due (creation
 * time plus the delay) and its repeat interval. JsonProperty lets Newtonsoft.Json fill the private
 * setters when it reads the object back.
 */
using System;
using Valdaro.Core;
using Newtonsoft.Json;

namespace Valdaro.Services
{
	[Serializable]
	public class LocalNotification
	{
		public DateTime CreatedAt { get; set; }
		[JsonProperty] public string Id { get; private set; }
		[JsonProperty] public string Type { get; private set; }
		[JsonProperty] public DateTime SentAt { get; private set; }
		[JsonProperty] public NotificationRepeatInterval Interval { get; private set; }

		public LocalNotification(string notifcationId, string notificationType, TimeSpan delay, NotificationRepeatInterval interval)
		{
			Id = notifcationId;
			Type = notificationType;
			SentAt = DateTime.UtcNow + delay;
			CreatedAt = DateTime.UtcNow;
			Interval = interval;
		}
	}
}
