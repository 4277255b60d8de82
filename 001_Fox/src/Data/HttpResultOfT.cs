/*
 * Adds a typed payload and a cache flag to HttpResult. Its factories mirror the base ones but
 * return the typed result.
 */
using Newtonsoft.Json;
using UnityEngine;

namespace Fox.Data
{
    [System.Serializable]
    public class HttpResult<T> : HttpResult
    {
        /// <summary>
        /// Alias of Data kept out of JSON so the payload is not written twice.
        /// </summary>
        [System.Obsolete("Please use Data instead.")]
        [JsonIgnore]
        public T Result => Data;
        public T Data { get; set; }
        public bool IsFromCache { get; set; }

        public static HttpResult<T> Successful(int responseCode, T data = default)
        {
            return new HttpResult<T>
            {
                Succeeded = true,
                Data = data,
                ResponseCode = responseCode
            };
        }

        public static HttpResult<T> Successful(T data = default, int? successCode = null)
        {
            // Without a code, 200 is used.
            return Successful(successCode.HasValue ? successCode.Value : Errors.OK.Code, data);
        }

        /// <summary>
        /// Hides the base factory so callers get a typed result; these overloads take no baseCode.
        /// </summary>
        public static new HttpResult<T> Failed(string error)
        {
            var result = new HttpResult<T>();
            result.AddError(error, Errors.BadRequest);
            return result;
        }

        public static new HttpResult<T> Failed(string error, ResultCode responseCode)
        {
            var result = new HttpResult<T>();
            result.AddError(error, responseCode);
            return result;
        }
    }
}
