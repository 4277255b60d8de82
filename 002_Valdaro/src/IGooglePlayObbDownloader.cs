/// <summary>
/// Interface wrapping Google Play OBB fetcher API
/// </summary>
public interface IGooglePlayObbDownloader
{
	/// <summary>
	/// Gets or sets the public key associated with this app from the Google Play
	/// Developer console.
	/// </summary>
	/// <value>The public key for this app.</value>
	string PublicKey { get; set; }

	/// <summary>
	/// Gets or sets the logger to use.
	/// </summary>
	/// <value>The logger.</value>
	Fox.ILogger Logger { get; set; }

	/// <summary>
	/// Gets the expansion file path where the obb file(s) storage directory can be found.
	/// </summary>
	/// <returns>The expansion file path.</returns>
	string GetExpansionFilePath();

	/// <summary>
	/// Gets the main OBB path.
	/// </summary>
	/// <returns>The main OBB path.</returns>
	string GetMainOBBPath();

	/// <summary>
	/// Gets the patch OBB path.
	/// </summary>
	/// <returns>The patch OBB path.</returns>
	string GetPatchOBBPath();

	/// <summary>
	/// Fetches the OBB, starting a download if it is missing.
	/// </summary>
	void FetchOBB();
}
