using UnityEngine;

namespace Fox
{
    /// <summary>
    /// Describes the given functionality of a LogManager.
    /// Handles all Logs that components of the System
    /// report through their Logger interface.
    /// </summary>
    public interface ILogger
    {
        /// <summary>
        /// Logs the info.
        /// </summary>
        /// <param name="info">Info.</param>
        /// <param name="args">Arguments.</param>
        void LogInfo(string info, params object[] args);
        /// <summary>
        /// Logs a debug.
        /// </summary>
        /// <param name="info">Info.</param>
        /// <param name="args">Arguments.</param>
        void LogDebug(string info, params object[] args);
        /// <summary>
        /// Logs an error.
        /// </summary>
        /// <param name="error">Error.</param>
        /// <param name="args">Arguments.</param>
        void LogError(string error, params object[] args);
        /// <summary>
        /// Logs a warning.
        /// </summary>
        /// <param name="warning">Warning.</param>
        /// <param name="args">Arguments.</param>
        void LogWarning(string warning, params object[] args);
    }
}
