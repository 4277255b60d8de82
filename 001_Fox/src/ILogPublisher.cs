using UnityEngine;
using UnityEngine.Networking;

namespace Fox
{
    /// <summary>
    /// An interface to describe the functionality of a
    /// LogPublisher. A LogPubslisher will send LogContainers
    /// to a specified backend/file location etc.
    /// </summary>
	public interface ILogPublisher
	{
        /// <summary>
        /// Publishes the given container.
        /// </summary>
        /// <param name="container">LogContainer().</param>
	    void PublishLogContainer(ILogContainer container);
	}
}
