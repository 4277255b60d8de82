/*
 * Sends a log container to a Loggly HTTP intake as a form POST. PublishLogContainer skips empty
 * containers. Otherwise it fills a form with the container's timestamp, app name, optional tag,
 * compacted logs and environment, plus the device model, device id, OS and, when known, the build
 * number. A coroutine then posts the form to a URL built from the serialized token.
 */
using System.Collections;
using Fox;
using JetBrains.Annotations;
using UnityEngine;

namespace Valdaro.Services
{
    public class LogglyHandler : Singleton<LogglyHandler>, ILogPublisher
    {
        /// <summary>
        /// These are the form field names the log intake receives.
        /// </summary>
        private class Fields
        {
            public const string TimeStamp = "TimeStamp";
            public const string AppName = "AppName";
            public const string Tag = "Tag";
            public const string LogSummary = "LogSummary";
            public const string Environment = "Environment";
            public const string DeviceModel = "DeviceModel";
            public const string DeviceId = "DeviceId";
            public const string OS = "OS";
            public const string Build = "Build";
        }

        [UsedImplicitly, SerializeField]
        private string _token = "YOUR_LOGGLY_TOKEN";

        private IEnumerator SendData(WWWForm form)
        {
            // The serialized _token is inserted into the intake path, so each token sends logs to
            // its own input.
            string url = $"http://logs-01.loggly.com/inputs/{_token}/tag/Unity3D";
            // A WWW built with a form sends a POST. The coroutine waits for completion but never
            // reads the response or errors.
            WWW w = new WWW(url, form);
            yield return w;
        }

        public void PublishLogContainer(ILogContainer container)
        {
            // Empty containers are dropped before any network work is done. The editor logs each
            // skip.
            if (!container.ContainsLogs)
            {
                if (Application.isEditor)
                {
                    Debug.Log($"Skipping empty log container: {container.Tag}");
                }
                return;
            }
            
            if (Application.isEditor)
            {
                Debug.Log($"Sending log with tag: {container.Tag}");
            }
            WWWForm form = new WWWForm();
            // The timestamp is written month/day/year with a 24-hour clock, for example
            // "07/04/2020 18:05:09".
            form.AddField(Fields.TimeStamp, container.TimeStamp.ToString("MM/dd/yyyy HH:mm:ss"));
            form.AddField(Fields.AppName, container.AppName);
            // The Tag field is left out entirely when the tag is null or empty.
            if (!string.IsNullOrEmpty(container.Tag))
            {
                form.AddField(Fields.Tag, container.Tag);
            }

            form.AddField(Fields.LogSummary, container.CompactLogs);
            form.AddField(Fields.Environment, container.Environment.ToString());
            form.AddField(Fields.DeviceModel, SystemInfo.deviceModel);
            form.AddField(Fields.DeviceId, SystemInfo.deviceUniqueIdentifier);
            form.AddField(Fields.OS, SystemInfo.operatingSystem);
            
            // The build number is sent only when real build info is available at runtime.
            if (RuntimeBuildInfo.HasRealInfo)
            {
                form.AddField(Fields.Build, RuntimeBuildInfo.Manifest.BuildNumber);
            }

            // StartCoroutine needs this component's game object to be active for the send to run.
            StartCoroutine(SendData(form));
        }
    }
}
