/*
 * Lets a type receive crawler data, told whether back navigation led there.
 */
namespace Fox
{
	public interface ICrawlable	{
		void Crawl(ICrawlerInfo data, bool wasBackNav);
	}
}
