/*
 * Counts sends and opens for one notification. ClickPercent is opens over sends, so 3 of 4 gives
 * 0.75, and with 0 sends the float division gives NaN or infinity.
 */
using System;
using Newtonsoft.Json;

namespace Valdaro.Services
{
	[Serializable]
	public class NotificationStat
	{
		public int TimesSent { get; set; }
		public int TimesOpened { get; set; }

		[JsonIgnore]
		public float ClickPercent
		{
			get { return TimesOpened / (float) TimesSent; }
		}
	}
}
