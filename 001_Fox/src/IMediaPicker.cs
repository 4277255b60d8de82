using UnityEngine;

namespace Fox
{
    /// <summary>
    ///     Used to give access to the device's gallery or photo roll.
    /// </summary>
    public interface IMediaPicker
    {
        /// <summary>
        /// Reports whether a picked picture is stored on the device; the load methods below depend
        /// on it.
        /// </summary>
        bool HasLocalProfilImage { get; }

        Texture2D DefaultProfilePicture { get; }

        /// <summary>
        ///     Pick a picture from the gallery, and give it back as Texture2D.
        ///     It is up to you what to do with that Texture2D.
        /// </summary>
        void PickPicture(System.Action<bool, Texture2D> resultCallback);

        /// <summary>
        /// The callback's bool reports success; spriteRect and spritePivot are optional and
        /// nullable.
        /// </summary>
        void LoadLocalProfileImageAsSprite(System.Action<bool, Sprite> callback, TextureFormat format = TextureFormat.ARGB32, bool useMipMaps = false, Rect? spriteRect = null, Vector2? spritePivot = null);

        void LoadLocalProfileImageAsTexture2d(System.Action<bool, Texture2D> callback, TextureFormat format = TextureFormat.ARGB32, bool useMipMaps = false);

        void PickAndStoreProfilePicture(System.Action<bool, Texture2D> resultCallback);

        void PickAndStoreProfilePicture(System.Action<bool, Sprite> resultCallback);

        /// <summary>
        /// Falls back to DefaultProfilePicture, so this callback gets only a texture and no success
        /// flag.
        /// </summary>
        void LoadProfilePictureOrDefault(System.Action<Texture2D> resultCallback);

        void LoadProfilePictureOrDefaultAsSprite(System.Action<Sprite> resultCallback);
    }
}
