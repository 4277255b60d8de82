/*
 * Stores the handedness, music, sound-effect and vibration switches plus a list of stage ids to
 * skip. Read copies another settings object, and HasChanges compares against one by reflecting
 * over every public property.
 */
using System;
using System.Linq;
using System.Reflection;
using Valdaro.Core;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Valdaro.User
{
    [Serializable]
    public class UserSettings : IUserSettings
    {
        public bool UseLeftHandedMode { get; set; }
        public bool UseMusic { get; set; }
        public bool UseSfx { get; set; }
        public bool UseVibro { get; set; }

        public List<string> IgnoredStages { get; set; }
        
        private PropertyInfo[] _properties;

        [JsonIgnore] public bool HasIgnoredStages {
            get {
                return IgnoredStages != null && IgnoredStages.Count > 0;
            }
        }

        /// <summary>
        /// Uses GetType, so a subclass's properties are included. The list also contains Properties
        /// and HasIgnoredStages.
        /// </summary>
        [JsonIgnore] public PropertyInfo[] Properties {
            get {
                return _properties ?? (_properties = GetType().GetProperties());
            }
        }

        public UserSettings()
        {
            UseMusic = true;
            UseSfx = true;
            UseVibro = true;
            IgnoredStages = new List<string>();
        }

        /// <summary>
        /// Copies the list so the two objects do not share it. The List constructor throws if the
        /// source list is null.
        /// </summary>
        public void Read(IUserSettings source)
        {
            UseLeftHandedMode = source.UseLeftHandedMode;
            UseMusic = source.UseMusic;
            UseSfx = source.UseSfx;
            UseVibro = source.UseVibro;
            IgnoredStages = new List<string>(source.IgnoredStages);
        }

        public bool ShouldIgnoreStage(Stage stage)
        {
            return IgnoredStages.Contains(stage.Id);
        }

        /// <summary>
        /// The other object must be of this runtime type, or PropertyInfo.GetValue throws. Lists
        /// are compared element by element, so ["a","b"] and ["b","a"] count as a change. Every
        /// other property, Properties included, is compared by its ToString text.
        /// </summary>
        public bool HasChanges(IUserSettings other) {
            foreach (var prop in Properties) {
                var valueInThis = prop.GetValue(this);
                var valueInOther = prop.GetValue(other);
                if (typeof (IList<string>).IsAssignableFrom(prop.PropertyType)) {
                    var valueInCurrentSetting = (IList<string>)valueInThis;
                    var valueInSource = (IList<string>)valueInOther;
                    if (!valueInCurrentSetting.SequenceEqual(valueInSource)) {
                        return true;
                    }
                }
                if (valueInThis.ToString() != valueInOther.ToString()) {
                    return true;
                }
            }
            return false;
        }
    }
}
