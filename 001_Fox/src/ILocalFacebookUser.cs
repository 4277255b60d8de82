namespace Fox
{
    /// <summary>
    /// Interface which describes the additional functionality
    /// of a Facebook User, which is the local one i.e. The 
    /// logged in user.
    /// </summary>
    public interface ILocalFacebookUser : IFacebookUser
    {
        /// <summary>
        /// Adds Email and Fullname, both settable, beside inherited FirstName and LastName.
        /// </summary>
        string Email { get; set; }
        string Fullname { get; set; }
    }
}
