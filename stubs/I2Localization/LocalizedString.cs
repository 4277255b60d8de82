// Stand-in for I2 Localization's LocalizedString (I2.Loc): a serialized term ("mTerm") that reads as its
// translation in the current language.
using System;

namespace I2.Loc
{
    [Serializable]
    public struct LocalizedString
    {
        public string mTerm;

        public static implicit operator string(LocalizedString s)
        {
            return s.ToString();
        }

        public static implicit operator LocalizedString(string term)
        {
            return new LocalizedString { mTerm = term };
        }

        /// <summary>
        /// The translation, or null when no term is set.
        /// </summary>
        public override string ToString()
        {
            return string.IsNullOrEmpty(mTerm) ? null : LocalizationManager.GetTranslation(mTerm);
        }
    }
}
