/*
 * Bundles a batch of log items with a UTC timestamp, the Unity product name, an environment and a
 * tag, all set once in the constructor. CompactLogs renders the batch as one line per distinct
 * message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

namespace Fox
{
    [Serializable]
    public class LogContainer : ILogContainer
    {
        public DateTime TimeStamp { get; set; }

        public List<LogItem> Logs { get; set; }

        public string AppName { get; set; }

        public LoggingEnvironment Environment { get; set; }

        public string Tag { get; set; }

        public string CompactLogs
        {
            get
            {
                var sb = new StringBuilder();
                // Groups by message text, so repeats print once using the first item of each
                // group; for example, messages A, B, A give two lines, A then B.
                var grouping = Logs.GroupBy(l => l.Message).ToArray();
                if (grouping.Length < 1)
                    return "";
                foreach (var item in grouping)
                {
                    var log = item.FirstOrDefault();
                    if (log != null)
                        sb.AppendLine(log.ToString());
                }

                return sb.ToString();
            }
        }

        public bool ContainsLogs => Logs != null && Logs.Any();

        public LogContainer(IEnumerable<LogItem> logs, string tag, LoggingEnvironment environment)
        {
            Tag = tag;
            TimeStamp = DateTime.UtcNow;
            AppName = Application.productName;
            Environment = environment;
            // Logs stays null when null is passed in, which is why ContainsLogs checks for null
            // before Any.
            if(logs != null)
                Logs = logs.ToList();
        }
    }
}
