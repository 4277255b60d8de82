/*
 * Maps a JSON error body from an API onto typed fields. Helpers parse raw text without throwing
 * and pull a typed error code out of ModelState.
 */
using System;
using System.Collections.Generic;
using Fox.Extensions;
using Newtonsoft.Json;

namespace Fox.Data
{
    [Serializable]
    public class ApiErrorData
    {
        [JsonProperty("code")]
        public int? InternalErrorCode => HasErrorCode ? InternalCode.Code : (int?)null;
        public string Message { get; set; }
        public string Data { get; set; }
        [JsonIgnore]
        public bool HasErrorCode => InternalCode != null;
        
        public Dictionary<string, string[]> ModelState { get; set; }
        public ResultCode InternalCode { get; set; }

        //Helpers
        public static bool TryReadError(string errorRaw, out ApiErrorData errorData)
        {
            errorData = null;
            
            try
            {
                errorData = JsonConvert.DeserializeObject<ApiErrorData>(errorRaw);
                // The JSON text null deserializes to null and gives false; malformed text is
                // caught below and also gives false.
                return errorData != null;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool TryParseError<TError>(out TError error, string key = "errorCode")
            where TError : struct
        {
            error = default;
            
            // Without ModelState or the key, the result is false and error keeps its default
            // value.
            if (ModelState == null || !ModelState.ContainsKey(key))
            {
                return false;
            }

            return ModelState[key].TryCast(out error);
        }
    }
}
