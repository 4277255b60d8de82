/*
 * Declares a status enum for a data store and a set of data entries that exposes all its entries
 * and a dirty flag.
 */
using System.Collections.Generic;

namespace Fox.Data
{
    public enum DataStoreStatus
    {
        Loading,
        Saving,
        Ready
    }

    public interface IDataSet
    {
        IEnumerable<DataEntryBase> AllEntries { get; }

        bool HasDirtyData { get; }
    }
}
