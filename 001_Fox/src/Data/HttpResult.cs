/*
 * Outcome of an HTTP call: a success flag, the raw status, an optional ResultCode and an optional
 * parsed API error body. Failed factories go through AddError, which calls HandleError to set the
 * status fields and then fills Error and ErrorData. The MostDetailed properties then pick the most
 * specific code and message available. For the code they prefer the body's code, then ResultCode,
 * then the raw status.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;

namespace Fox.Data
{
    [Serializable]
    public class HttpResult
    {
        public bool Succeeded { get; set; }
        public string Error { get; set; }
        public int ResponseCode { get; set; }

        /// <summary>
        /// Example: raw status 400, ResultCode 401 and body code 112 give 112; without a body code
        /// they give 401.
        /// </summary>
        public int MostDetailedStatusCode
        {
            get
            {
                if (ErrorData == null || !ErrorData.InternalErrorCode.HasValue)
                {
                    return ResultCode != null ? (int)ResultCode : ResponseCode;
                }
                
                return ErrorData.InternalErrorCode.Value;
            }
        }
        
        public string MostDetailedErrorMessage
        {
            get
            {
                if (Succeeded)
                {
                    return null;
                }
                
                if ( ErrorData?.Message == null )
                {
                    // Identifier lookup goes through the map and throws for an unregistered
                    // number.
                    return Error ?? MostDetailedStatusCode.ToResultCode().Identifier;
                }
                
                return ErrorData.Message;
            }
        }
        public ApiErrorData ErrorData { get; set; }
        public ResultCode ResultCode { get; set; }

        protected HttpResult AddError(string error, ResultCode responseCode, int? baseCode = null)
        {
            Error = error;

            // Runs first so that ResultCode is set before MostDetailedErrorMessage is read below.
            HandleError(responseCode, baseCode);

            // Any text that parses as JSON becomes ErrorData, including text without a message.
            if (ApiErrorData.TryReadError(error, out var errorData))
            {
                ErrorData = errorData;
            }
            
            // A null error text falls back to the status identifier; empty text stays empty
            // because ?? replaces only null.
            if (string.IsNullOrEmpty(Error))
            {
                Error = MostDetailedErrorMessage;
            }
            
            return this;
        }

        protected HttpResult AddError(ApiErrorData error, ResultCode responseCode, int? baseCode = null)
        {
            HandleError(responseCode, baseCode);

            // error must not be null; a body without Message leaves Error null.
            Error = error.Message;
            ErrorData = error;
            
            return this;
        }

        private void HandleError(ResultCode responseCode, int? baseCode = null)
        {
            Succeeded = false;

            if (baseCode.HasValue)
            {
                // Example: baseCode 500 with OngoingMaintenance gives ResponseCode 500 and
                // ResultCode 113.
                ResponseCode = baseCode.Value;
            }
            else
            {
                // Converts through the implicit int operator; a null code falls back to 400.
                ResponseCode = responseCode != null ? responseCode : Errors.BadRequest;
            }

            ResultCode = responseCode;
        }

        public static HttpResult Successful(int responseCode = 200)
        {
            return new HttpResult
            {
                Succeeded = true,
                ResponseCode = responseCode
            };
        }

        public static HttpResult Failed(string error)
        {
            return Failed(error, Errors.BadRequest);
        }

        public static HttpResult Failed(string error, ResultCode responseCode, int? baseCode = null)
        {
            var result = new HttpResult();
            result.AddError(error, responseCode, baseCode);
            return result;
        }
        
        public static HttpResult Failed(ApiErrorData error, int? baseCode = null)
        {
            var result = new HttpResult();
            // The code comes from the body's InternalCode; when that is null, ResponseCode becomes
            // 400 unless baseCode is given.
            result.AddError(error, error.InternalCode, baseCode);
            return result;
        }

        public override string ToString()
        {
            // Example: Failed("timeout", Errors.RequestTimeout) prints "timeout (error code:408)".
            return Succeeded ? $"Success ({ MostDetailedStatusCode })" : $"{ MostDetailedErrorMessage } (error code:{ MostDetailedStatusCode })";
        }
    }
}
