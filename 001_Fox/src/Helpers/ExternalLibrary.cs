using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Fox.Helpers
{
    /// <summary>
    /// Items and constants read from an external JSON file ({"Version": 3, "Constants": {...},
    /// "Items": [...]}). A content library takes them over when the version is newer than its own.
    /// JsonObject keeps Json.NET from reading it as an array, as it is enumerable.
    /// </summary>
    [Serializable, JsonObject]
    public class ExternalLibrary<TItem, TConstants> : IExternalLibrary<TItem> where TItem : IUpdateable<TItem>
    {
        public int Version { get; set; }

        public TConstants Constants { get; set; }

        public List<TItem> Items { get; set; } = new List<TItem>();

        /// <summary>
        /// Fills this library from a content library (its version and items) and the given
        /// constants, for writing it out as an external file. Returns this library.
        /// </summary>
        public ExternalLibrary<TItem, TConstants> Create(GenericContentLibrary<TItem, TConstants> library, TConstants constants)
        {
            Version = library.Version;
            Constants = constants;
            Items = library.ToList();
            return this;
        }

        public IEnumerator<TItem> GetEnumerator() => (Items ?? new List<TItem>()).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
