/*
 * Exposes a single string property, Authorization, for request headers.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Fox.Data
{
    public interface IHeaderKeys
    {
        string Authorization { get; }
    }
}
