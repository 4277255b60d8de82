/*
 * Defines contracts for content whose values can be refreshed from an external source. An item has
 * an Id, can copy values from another item and can clone itself. An external library is a
 * versioned enumerable of such items. A content library reports its external URL and version, and
 * reads its values from an ExternalLibrary over the same item and constants types.
 */
using System.Collections.Generic;

namespace Fox.Helpers
{
    public interface IFieldDictionaryItem<T>
    {
        T Key { get; }
    }

    public interface IUpdateable<TItem>
    {
        string Id { get; }

        void ReadValues(TItem source);

        TItem Clone();
    }

    public interface IExternalLibrary<TItem> : IEnumerable<TItem> where TItem : IUpdateable<TItem>
    {
        int Version { get; set; }
    }

    public interface IContentLibrary<TItem, TConstants> where TItem : IUpdateable<TItem>
    {
        string ExternalLibUrl { get; }

        int Version { get; }

        void ReadExternalValues<TExternalLib>(TExternalLib externalLib) where TExternalLib : ExternalLibrary<TItem, TConstants>;
    }
}
