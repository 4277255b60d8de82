/*
 * Typed holders for data loaded from an API route, one holding a list and one holding a single
 * value. Load stores the data and clears the dirty flag inherited from DataEntryBase.
 */
using System.Collections.Generic;
using System.Linq;

namespace Fox.Data
{
    public class DataEntry<T> : DataEntryBase
    {
        public List<T> Data { get; set; }

        public DataEntry(string apiRoute = null, bool loadOnDemand = true) : base(apiRoute, loadOnDemand)
        {
        }

        public void Load(IEnumerable<T> data)
        {
            // ToList stores a new list, so later changes to the source sequence do not reach Data.
            this.Data = data.ToList();
            this.IsDirty = false;
        }

        /// <summary>
        /// Gives null before the first Load; converting a null entry throws.
        /// </summary>
        public static implicit operator List<T>(DataEntry<T> entry)
        {
            return entry.Data;
        }
    }

    public class SingleDataEntry<T> : DataEntryBase
    {
        public T Data { get; set; }

        public void Load(T data)
        {
            this.Data = data;
            this.IsDirty = false;
        }
        
        public SingleDataEntry(string apiRoute = null, bool loadOnDemand = true) : base(apiRoute, loadOnDemand)
        {
            
        }
    }
}
