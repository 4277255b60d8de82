using System.Collections.Generic;

namespace Fox
{
    /// <summary>
    /// An interface that represents a class which can
    /// generate LogContainers.
    /// Use this interface to simply mark your classes
    /// as being loggable without knowledge of a 
    /// subscriber from a logger system.
    /// 
    /// Each container usually equates to an error/state
    /// reporter group as different subsystems usually
    /// want to inspect different errors/messages.
    /// </summary>
    public interface ILogable
    {
        /// <summary>
        /// Gets all LogContainers generated.
        /// </summary>
        /// <param name="autoConfiguredOnly">
        /// autoConfigured means that the container's publisher is defined and ready
        /// to send the data away automatically.
        /// </param>
        IEnumerable<ILogContainer> FetchLogContainers(bool autoConfiguredOnly);
    }
}
