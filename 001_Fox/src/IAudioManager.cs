namespace Fox
{
    /// <summary>
    /// Interface which declares basic functionality of an Audio Manager.
    /// This includes none specific effects like muting or increasing volume.
    /// </summary>
    public interface IAudioManager
    {
        /// <summary>
        /// Toggles the background music officially
        /// </summary>
        void ToggleMusic();
        /// <summary>
        /// Toggles the gameplay audio like cursor click, drag drops and other 
        /// system audio
        /// </summary>
        void ToggleAudio();
    }
}
