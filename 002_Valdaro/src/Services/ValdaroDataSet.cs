/*
 * Supplies a data set with no entries; AllEntries is a fixed empty sequence, so HasDirtyData
 * always evaluates false.
 */
using System.Collections.Generic;
using System.Linq;
using Fox.Data;

namespace Valdaro.Services
{
    public class ValdaroDataSet:IDataSet
    {
        public IEnumerable<DataEntryBase> AllEntries { get; } = Enumerable.Empty<DataEntryBase>();
        public bool HasDirtyData { get { return AllEntries.Any(e => e.IsDirty);}  }
    }
}
