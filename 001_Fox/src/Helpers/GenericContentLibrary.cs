/*
 * Base for content libraries whose items and constants can be overridden at runtime from an
 * external library without touching the serialized asset. Subclasses supply Contents.
 * ReadExternalValues clones those items, copies values from external items with matching Ids, and
 * adopts the external version and constants. From then on, Version and Constants report the
 * external values until OnValidate clears them. Lookup by Id and enumeration read Contents itself,
 * while subclasses reach the updated copies through RuntimeContent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;

namespace Fox.Helpers
{
    public abstract class GenericContentLibrary<TItem, TConstants> : ContentLibrary, IEnumerable<TItem>, IContentLibrary<TItem, TConstants>
        where TItem : IUpdateable<TItem>
    {
        public TConstants Constants => HasReadExternal
            ? _runtimeConstants
            : _constants;

        [UsedImplicitly, SerializeField]
        private TConstants _constants;

        protected abstract List<TItem> Contents { get; }
        private TConstants _runtimeConstants;
        private List<TItem> _runtimeContent;
        private int? _runtimeVersion;

        public override int Version
        {
            get
            {
                if (_runtimeVersion.HasValue) return _runtimeVersion.Value;

                return base.Version;
            }
        }

        protected List<TItem> RuntimeContent => _runtimeContent;
        protected bool HasReadExternal => _runtimeVersion.HasValue;

        protected virtual void ReadItem(TItem source, TItem external)
        {
        }

        [UsedImplicitly]
        protected void OnValidate()
        {
            // Unity calls this in the editor when values change or the asset loads. Clearing the
            // runtime state makes Version and Constants fall back to the serialized values.
            _runtimeVersion = default;
            _runtimeConstants = default;
            _runtimeContent = null;
        }

        public TItem GetItemById(string id)
        {
            return Contents.FirstOrDefault(i => i.Id == id);
        }

        public void ReadExternalValues<TExternalLib>(TExternalLib externalLib)
            where TExternalLib : ExternalLibrary<TItem, TConstants>
        {
            _runtimeVersion = externalLib.Version;

            var externalItems = externalLib.ToArray();

            // Items are cloned so external values never overwrite the serialized asset. For
            // example, local items a and b with external a' give a copy of a updated from a' and
            // an unchanged copy of b. External items with no local match are ignored.
            _runtimeContent = new List<TItem>(Contents.Select(i => i.Clone()));

            foreach (var item in RuntimeContent)
            {
                var external = externalItems.FirstOrDefault(l => l.Id == item.Id);

                if (external == null)
                    continue;

                item.ReadValues(external);
                ReadItem(item, external);
            }

            _runtimeConstants = externalLib.Constants;
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public IEnumerator<TItem> GetEnumerator() => Contents.GetEnumerator();
    }
}
