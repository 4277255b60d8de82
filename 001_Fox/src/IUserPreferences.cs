/*
 * Holds the user's on/off settings for sound effects and music.
 */
namespace Fox
{
    public interface IUserPreferences
    {
        bool UseSfx { get; set; }

        bool UseMusic { get; set; }
    }
}
