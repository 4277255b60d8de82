namespace Fox
{
	/// <summary>
	/// Only to be used by CrawlerManager for crawlable classes
	/// or debug console classes. Causes structural mess
	/// once invoked by anything else.
	/// </summary>
	public interface ICrawlerInfo
	{
		string Username { get; }
		string Password { get; }
		int TestNumber { get; }		
		/// <summary>
		/// Complete takes no argument; success or failure is not reported through it.
		/// </summary>
		void Complete();

	}
}
