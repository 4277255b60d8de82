using System;
using System.Globalization;
using System.IO;
using Fox;
using UnityEngine.UI;
using Fox.Helpers;

namespace Fox
{
    /// <summary>
    /// Main interface for a static class which handles all basic functionality that 
    /// all apps should have. This includes:
    /// <list type="bullet">
    /// <item><description>Language Handling</description></item>
    /// <item><description>Application Rate Dialog</description></item>
    /// <item><description>Navigation to the App Store</description></item>
    /// </list>
    /// 
    /// This interface however doesn't handle implementation details.
    /// </summary>
    public interface IAppServices
    {
        /// <summary>
        /// The currently set language code.
        /// </summary>
        string LanguageCode { get; }
        /// <summary>
        /// The current local's CultureInfo.
        /// Used to display currents formatted to the user.
        /// </summary>
        CultureInfo Locale { get; }

        /// <summary>
        /// Getter only; whether a rating prompt may be shown is decided by the implementation, not
        /// set by callers.
        /// </summary>
        bool CanAskForRating { get; }

        /// <summary>
        /// SaveUser persists this user; its preferences are reached through IAppUser.Preferences.
        /// </summary>
        IAppUser User { get; }
        /// <summary>
        /// Changes the current language that's being displayed to the user.
        /// </summary>
        /// <param name="languageCode">The new language code to use (i.e. en, de, pt, fr)</param>
        void SetLanguage(string languageCode);

        /// <summary>
        /// Returns void; the outcome arrives only through dialogCallback as a single bool.
        /// </summary>
        void ShowRateDialog(Action<bool> dialogCallback);
        /// <summary>
        /// Takes no arguments, so it reports only that dismissal happened, not how.
        /// </summary>
        void RatingDismissed();

        /// <summary>
        /// Opens the device's Appstore App and navigates to the 
        /// developers app's page.
        /// </summary>
        void OpenAppStore();
        /// <summary>
        /// Serializes the given object and writes it to the FileInfo
        /// </summary>
        /// <param name="data">The object which should be written to the file</param>
        /// <param name="file">FileInfo instance of the path which should be written to</param>
        void WriteToFile(object data, FileInfo file);
        /// <summary>
        /// Reads the file and Deserializes it into an instance of the give type.
        /// </summary>
        /// <typeparam name="T">The type to parse the json file into</typeparam>
        /// <param name="file">FileInfo instance of the file that should be read</param>
        T ReadFromFile<T>(FileInfo file);
        /// <summary>
        /// Serializes a given object into a json string.
        /// </summary>
        /// <param name="data">Object to serialize</param>
        string SerializeObject(object data);
        /// <summary>
        /// Deserializes a given json string into a given type.
        /// </summary>
        /// <typeparam name="T">The type to deserialize the data into</typeparam>
        /// <param name="json">json data which represents an object's state</param>
        T DeserializeObject<T>(string json);
        /// <summary>
        /// Saves the current user's data via File.
        /// </summary>
        void SaveUser();
        /// <summary>
        /// Tries to read the given file and parse it to the specified type.
        /// If parsing/reading fails will return false.
        /// </summary>
        /// <typeparam name="T">The type to parse the json file into</typeparam>
        /// <param name="file">FileInfo instance of the file that should be read</param>
        bool TryReadFromFile<T>(FileInfo file, out T result);
    }
}
