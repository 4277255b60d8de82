using System;

namespace Fox
{
    /// <summary>
    /// Interface that describes the functionality
    /// of a LogContainer().
    /// </summary>
	public interface ILogContainer
    {
        DateTime TimeStamp { get; set; }
        string AppName { get; set; }
        string Tag { get; set; }
		
		/// <summary>
		/// CompactLogs and ContainsLogs are read-only; only the header fields have setters.
		/// </summary>
		string CompactLogs { get; }
        bool ContainsLogs { get; }
        LoggingEnvironment Environment { get; set; }

    }
}
