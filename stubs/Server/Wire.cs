// The game's server stand-in: writing answers. Bodies are written with Newtonsoft's default settings, as the
// game's DataHandler reads them, from the game's own types (HttpResult<T>, ApiErrorData, the view models).
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using Fox.Data;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;

namespace Valdaro.Server
{
    internal static class Wire
    {
        public static Task WriteAsync(HttpContext context, int status, object body)
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json; charset=utf-8";
            return context.Response.WriteAsync(JsonConvert.SerializeObject(body), Encoding.UTF8);
        }

        /// <summary>
        /// A failed HttpResult: the game's code in ErrorData.InternalCode (what MostDetailedStatusCode reads),
        /// the HTTP status as ResponseCode.
        /// </summary>
        public static HttpResult Failed(int status, ResultCode code, string message)
        {
            return HttpResult.Failed(new ApiErrorData { Message = message, InternalCode = code }, status);
        }

        /// <summary>A failed HttpResult for a request that misses a field: no game code, the field's error in ModelState.</summary>
        public static HttpResult Invalid(string field, string error)
        {
            return HttpResult.Failed(new ApiErrorData
            {
                Message = "The request is invalid.",
                ModelState = new Dictionary<string, string[]> { { "model." + field, new[] { error } } }
            }, 400);
        }
    }
}
