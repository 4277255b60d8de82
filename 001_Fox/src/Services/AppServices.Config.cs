/*
 * Declares the supported-language entry that AppServices lists in the inspector and matches by
 * code in SetLanguage.
 */
using I2.Loc;

namespace Fox.Services
{
    using System;
    using Extensions;
    using Fox.Helpers;
    using UnityEngine;

    public partial class AppServices
    {
        [Serializable]
        public class Language
        {
            [SerializeField] private string _name;
            [SerializeField] private string _code;

            public string Name => _name;
            public string Code => _code;

            /// <summary>
            /// Lets a Language stand in wherever its Code string is expected.
            /// </summary>
            public static implicit operator string(Language language)
            {
                return language.Code;
            }
        }
    }
}
