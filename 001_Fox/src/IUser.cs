/*
 * Describes a user by email address and whether they are a friend.
 */
namespace Fox
{
    public interface IUser
    {
        string Email { get; }

        bool IsFriend { get; }
    }
}
