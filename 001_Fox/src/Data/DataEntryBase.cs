/*
 * Shared state for data loaded from an API. It holds a dirty flag that starts true and is cleared
 * by subclasses when they load, the route, a load-on-demand switch, and a parameter map created on
 * first write.
 */
using System.Collections.Generic;

namespace Fox.Data
{
    public class DataEntryBase
    {
        protected bool _isDirty = true;

        public bool IsDirty
        {
            get { return this._isDirty; }
            protected set { this._isDirty = value; }
        }

        public bool LoadOnDemand { get; set; }
        
        public string ApiRoute { get; set; }
        public Dictionary<string, object> Parameters { get; set; }

        /// <summary>
        /// Both constructors leave LoadOnDemand true unless told otherwise; this one leaves
        /// ApiRoute null.
        /// </summary>
        public DataEntryBase()
        {
            this.LoadOnDemand = true;
        }
        
        public DataEntryBase(string apiRoute = null, bool loadOnDemand = true)
        {
            this.LoadOnDemand = loadOnDemand;
            this.ApiRoute = apiRoute;
        }
        
        public void SetDirty()
        {
            this._isDirty = true;
        }

        public bool HasParameterWithValue(string key, object value)
        {
            // Compares text forms, so the int 5 and the string "5" count as equal.
            return Parameters != null && Parameters.ContainsKey(key) && Parameters[key].ToString() == value.ToString();
        }
        
        public void SetParameter(string key, object value)
        {
            if (Parameters == null)
            {
                Parameters = new Dictionary<string, object>();
            }
            
            // The indexer overwrites an existing key instead of throwing.
            Parameters[key] = value;
        }
        
        public override string ToString()
        {
            return $"{ApiRoute} - Is dirty: {IsDirty}";
        }
    }
}
