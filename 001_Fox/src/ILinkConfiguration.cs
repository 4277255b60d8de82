/*
 * Describes link content: title, description, image URL, email text and custom metadata can only
 * be read, while Channel can also be set.
 */
using System.Collections.Generic;

namespace Fox
{
	/// <summary>
	/// Interface to setup deep linking.
	/// </summary>
    public interface ILinkConfiguration
    {
        string Title { get; }
        string ContentDescription { get; }
        string ImageUrl { get; }
        string EmailBody { get; }
        string EmailSubject { get; }
        Dictionary<string, string> CustomMetaData { get; }
        string Channel { get; set; }
    }
}
