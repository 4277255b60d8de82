/*
 * Keeps a registry of numeric result codes. Each public static ResultCode property of Errors
 * builds a new code from a number and its own name. The static constructor reads these properties
 * once by reflection to fill a map from number to code. Extension methods turn a number or an
 * identifier back into a registered code, and AddOrUpdate lets deserialized codes add or replace
 * entries. ResultCode compares and hashes by number alone and converts implicitly to and from int
 * and string through that map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using UnityEngine;

namespace Fox.Data
{
	public static partial class Errors
	{
		/// <summary>
		/// Keyed by number; two properties sharing a number would make Add throw and the type would
		/// fail to initialize.
		/// </summary>
		private static Dictionary<int, ResultCode> CodeMap;
		
		static Errors()
		{
			Type errorType = typeof(Errors);
			CodeMap = new Dictionary<int, ResultCode>();
			
			foreach ( var prop in errorType.GetProperties(BindingFlags.Static | BindingFlags.Public))
			{
				if ( prop.PropertyType == typeof(ResultCode))
				{
					// The getter builds a new instance, so the map holds objects distinct from
					// later property reads; equality by Code still matches them.
					ResultCode code = (ResultCode) prop.GetValue(null);
					CodeMap.Add( code.Code, code );
				}
			}
		}

		/// <summary>
		/// Expression-bodied, so every read allocates a new ResultCode.
		/// </summary>
		public static ResultCode UnknownStatus => new ResultCode(0, nameof(UnknownStatus));
		public static ResultCode UnknownError => new ResultCode(1, nameof(UnknownError));
        
		//HTTP Codes
		//Status Codes
		public static ResultCode OK => new ResultCode(200, nameof(OK));
		public static ResultCode Created => new ResultCode(201, nameof(Created));
		public static ResultCode Accepted => new ResultCode(202, nameof(Accepted));
		public static ResultCode NonAuthoritativeInformation => new ResultCode(203, nameof(NonAuthoritativeInformation));
		public static ResultCode NoContent => new ResultCode(204, nameof(NoContent));
		public static ResultCode ResetContent => new ResultCode(205, nameof(ResetContent));
		public static ResultCode PartialContent => new ResultCode(206, nameof(PartialContent));
		
		//Error codes
		public static ResultCode BadRequest => new ResultCode(400, nameof(BadRequest));
		public static ResultCode Unauthorized => new ResultCode(401, nameof(Unauthorized));
		public static ResultCode PaymentRequired => new ResultCode(402, nameof(PaymentRequired));
		public static ResultCode Forbidden => new ResultCode(403, nameof(Forbidden));
		public static ResultCode NotFound => new ResultCode(404, nameof(NotFound));
		public static ResultCode MethodNotAllowed => new ResultCode(405, nameof(MethodNotAllowed));
		public static ResultCode NotAcceptable => new ResultCode(406, nameof(NotAcceptable));
		public static ResultCode ProxyAuthenticationRequired => new ResultCode(407, nameof(ProxyAuthenticationRequired));
		/// <summary>
		/// The third argument marks a code as retryable; among these properties that applies to
		/// 408, 502, 503 and 504.
		/// </summary>
		public static ResultCode RequestTimeout => new ResultCode(408, nameof(RequestTimeout), true);
		public static ResultCode Conflict => new ResultCode(409, nameof(Conflict));
		public static ResultCode Gone => new ResultCode(410, nameof(Gone));
		public static ResultCode LengthRequired => new ResultCode(411, nameof(LengthRequired));
		public static ResultCode PreconditionFailed => new ResultCode(412, nameof(PreconditionFailed));
		public static ResultCode RequestEntityTooLarge => new ResultCode(413, nameof(RequestEntityTooLarge));
		public static ResultCode RequestUriTooLong => new ResultCode(414, nameof(RequestUriTooLong));
		public static ResultCode UnsupportedMediaType => new ResultCode(415, nameof(UnsupportedMediaType));
		public static ResultCode RequestedRangeNotSatisfiable => new ResultCode(416, nameof(RequestedRangeNotSatisfiable));
		public static ResultCode ExpectationFailed => new ResultCode(417, nameof(ExpectationFailed));
		public static ResultCode UpgradeRequired => new ResultCode(426, nameof(UpgradeRequired));
		
		//Server error codes
		public static ResultCode InternalServerError => new ResultCode(500, nameof(InternalServerError));
		public static ResultCode NotImplemented => new ResultCode(501, nameof(NotImplemented));
		public static ResultCode BadGateway => new ResultCode(502, nameof(BadGateway), true);
		public static ResultCode ServiceUnavailable => new ResultCode(503, nameof(ServiceUnavailable), true);
		public static ResultCode GatewayTimeout => new ResultCode(504, nameof(GatewayTimeout), true);
		public static ResultCode HttpVersionNotSupported => new ResultCode(505, nameof(HttpVersionNotSupported));
		
		//Specific error codes
		public static ResultCode InvalidLoginCombination => new ResultCode(110, nameof(InvalidLoginCombination));
		public static ResultCode UserLockedOut => new ResultCode(111, nameof(UserLockedOut));
		public static ResultCode RefreshTokenOutdated => new ResultCode(112, nameof(RefreshTokenOutdated));
		public static ResultCode OngoingMaintenance => new ResultCode(113, nameof(OngoingMaintenance));
		
		public static ResultCode ToResultCode(this int responseCode)
		{
			// The indexer throws KeyNotFoundException for an unregistered number, e.g. 418.
			return CodeMap[responseCode];
		}

		public static ResultCode ToResultCodeFromString(this string responseCode)
		{
			// Exact, case-sensitive match on Identifier; gives null when nothing matches.
			return CodeMap.Values.FirstOrDefault(c => c.Identifier == responseCode);
		}

		public static void AddOrUpdate(ResultCode resultCode)
		{
			if( !CodeMap.ContainsKey(resultCode.Code))
			{
				CodeMap.Add( resultCode.Code, resultCode );
			}
			else
			{
				// Replacing the entry means later number lookups return this object, with its
				// message and flags.
				CodeMap[resultCode.Code] = resultCode;
			}
		}
	}

	/// <summary>
	/// Immutable code with a number, a name, an optional message and handling flags; two codes are
	/// equal when their numbers are equal.
	/// </summary>
	[System.Serializable]
	public class ResultCode
	{
		public ResultCode( int code, string identifier, bool canBeRetried = false, string message = null, bool requiresRestart = false, bool handleSilently = false )
		{
			Code = code;
			Identifier = identifier;
			Message = message;
			CanBeRetried = canBeRetried;
			RequiresRestart = requiresRestart;
			HandleSilently = handleSilently;
		}
        
		/// <summary>
		/// Runs after a serializer rebuilds a code, registering it so that numbers received from
		/// the server resolve through ToResultCode.
		/// </summary>
		[System.Runtime.Serialization.OnDeserialized]
		public void OnDeserialized(System.Runtime.Serialization.StreamingContext context)
		{
			Errors.AddOrUpdate(this);
		}

		public int Code { get; }
		public string Identifier { get; }
		public string Message { get; }
		public bool CanBeRetried { get; }
		public bool RequiresRestart { get; }
		public bool HandleSilently { get; }
		
		[JsonIgnore]
		public bool IsNoContentResponse => Code == Errors.NoContent.Code;

		[JsonIgnore]
		public bool IsSuccessCode => Code == Errors.OK.Code;
		
		[JsonIgnore]
		public bool IsServerControlledError => Code >= 10 && Code < 100;

		[JsonIgnore]
		public bool IsConnectionError
		{
			get
			{
				switch (Code)
				{
					// The retryable set plus 407, which is not marked CanBeRetried.
					case 407: case 408: case 502: case 503: case 504:
						return true;
					default:
						return false;
				}
			}
		}
		
		/// <summary>
		/// Indicates that the server responded as expected (status 200-ish)
		/// </summary>
		public bool IndicatesSuccess => Code >= 200 && Code <= 299;
		
		public static implicit operator int ( ResultCode d ) => d.Code;
		/// <summary>
		/// Goes through the map, so an unregistered number throws.
		/// </summary>
		public static implicit operator ResultCode( int d ) => d.ToResultCode();
		
		
		public static implicit operator string(ResultCode d) => d.Identifier;
		/// <summary>
		/// Gives null for an unknown identifier.
		/// </summary>
		public static implicit operator ResultCode(string d) => d.ToResultCodeFromString();
		
		public override string ToString()
		{
			// Only 200 prints as Success; 201, for example, prints "Error: Created".
			if (IsSuccessCode) return "Success";
			return "Error: " + Identifier;
		}
		
		public override bool Equals(System.Object obj)
		{
			if (obj == null)
				return false;
            
			ResultCode rc=obj as ResultCode;
			if (ReferenceEquals(rc, null))
				return false;
			// Identifier, message and flags are ignored, so a replaced map entry still equals the
			// property value.
			return Code.Equals(rc.Code);
		}

		public override int GetHashCode()
		{
			return Code.GetHashCode();
		}
		
		public static bool operator ==(ResultCode obj1, ResultCode obj2)
		{
			// Also covers both sides being null, which counts as equal.
			if (ReferenceEquals(obj1, obj2))
				return true;
            
			if (ReferenceEquals(obj1, null))
				return false;
            
			if (ReferenceEquals(obj2, null))
				return false;
            
			return (obj1.Code == obj2.Code);
		}
        
		public static bool operator !=(ResultCode b1, ResultCode b2)
		{
			return !(b1 == b2);
		}
	}
}
