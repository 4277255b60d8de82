/*
 * Enumerates the backend hosts that can be selected: local over plain or SSL, and remote
 * development or release servers.
 */
namespace Fox.Data
{
	public enum ServiceHost
	{
        LocalHost,
		LocalHostSSL,
		RavenServer,
        RavenServerDev,
        ReleaseServerDev,
        ReleaseServer
	}
}
