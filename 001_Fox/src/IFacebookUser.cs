using Fox;
using UnityEngine;

namespace Fox
{
    /// <summary>
    /// Interface that describes all data that is
    /// available for a Facebook User.
    /// </summary>
	public interface IFacebookUser
	{
		/// <summary>
		/// Id is read-only; names and picture can be set after creation.
		/// </summary>
		string Id { get; }
        string PictureUrl { get; }
        string FirstName { get; set; }
        string LastName { get; set; }
        bool HasProfileImageLoaded { get; }
        Sprite ProfilePic { get; set; }
	}
}
