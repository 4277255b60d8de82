// The game's server stand-in: the gift-code routes ValdaroDataHandler calls.
// GET  /api/giftcodes/getgifttoshare?deviceId=... -> HttpResult<GiftCodeViewModel>: the device's code to share
//      (made on first ask, or again once the old one expired; it gives the file's ShareGift).
// POST /api/giftcodes/redeemgift, body RedeemGiftBindingModel -> HttpResult<GiftViewModel>: the gift, or status
//      400 with the code of 002_Valdaro/src/Fox/Data/Errors.cs in ErrorData.InternalCode: 12 unknown code,
//      15 expired, 14 not yet valid, 13 the redeemer's own shared code, 10 already redeemed by this device,
//      11 no gift of the code fits the redeemer (thresholds, ReceivedGifts).
// A request that carries an Authorization header must carry a valid bearer token from /token (else 401).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Fox.Data;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Valdaro.Core.BindingModels;
using Valdaro.Core.ViewModels;
using Valdaro.Services;

namespace Valdaro.Server
{
    internal sealed class GiftCodeService
    {
        private readonly GiftCodeFile _file;
        private readonly TokenService _tokens;
        private readonly string _appId;
        private readonly object _lock = new object();

        public GiftCodeService(GiftCodeFile file, TokenService tokens, string appId)
        {
            _file = file;
            _tokens = tokens;
            _appId = appId;
        }

        public async Task GetGiftToShareAsync(HttpContext context)
        {
            if (!_tokens.IsAuthorized(context.Request))
            {
                await Unauthorized(context);
                return;
            }
            string deviceId = context.Request.Query[ApiParameters.GiftCodes.DeviceId];
            if (string.IsNullOrEmpty(deviceId))
            {
                await Wire.WriteAsync(context, 400, Wire.Invalid(ApiParameters.GiftCodes.DeviceId, "The deviceId field is required."));
                return;
            }

            GiftCode code;
            lock (_lock)
            {
                var now = DateTime.UtcNow;
                code = _file.Codes.FirstOrDefault(c => c.SenderDeviceId == deviceId && !(c.ExpiresAt < now));
                if (code == null)
                {
                    code = new GiftCode
                    {
                        Id = Guid.NewGuid().ToString(),
                        Code = NewShortCode(),
                        ExpiresAt = now.AddDays(_file.ShareCodeDays),
                        SenderDeviceId = deviceId,
                        Configurations = _file.ShareGift.ToList()
                    };
                    _file.Codes.Add(code);
                }
            }
            await Wire.WriteAsync(context, 200, HttpResult<GiftCodeViewModel>.Successful(200, new GiftCodeViewModel { Id = code.Id, Code = code.Code }));
        }

        public async Task RedeemGiftAsync(HttpContext context)
        {
            if (!_tokens.IsAuthorized(context.Request))
            {
                await Unauthorized(context);
                return;
            }
            RedeemGiftBindingModel model;
            using (var reader = new StreamReader(context.Request.Body, Encoding.UTF8))
            {
                try
                {
                    model = JsonConvert.DeserializeObject<RedeemGiftBindingModel>(await reader.ReadToEndAsync());
                }
                catch (JsonException e)
                {
                    await Wire.WriteAsync(context, 400, Wire.Invalid("body", e.Message));
                    return;
                }
            }
            var result = model == null ? Wire.Invalid("body", "A RedeemGiftBindingModel body is required.") : Redeem(model);
            await Wire.WriteAsync(context, result.ResponseCode, result);
        }

        private HttpResult Redeem(RedeemGiftBindingModel model)
        {
            if (string.IsNullOrEmpty(model.UserId))
            {
                return Wire.Invalid(nameof(model.UserId), "The UserId field is required.");
            }
            if (model.AppId != _appId)
            {
                return Wire.Invalid(nameof(model.AppId), $"The app '{model.AppId}' is not known.");
            }
            if (string.IsNullOrEmpty(model.GiftCodeId) && string.IsNullOrEmpty(model.ShortGiftCode))
            {
                return Wire.Invalid(nameof(model.ShortGiftCode), "A GiftCodeId or ShortGiftCode is required.");
            }

            lock (_lock)
            {
                var now = DateTime.UtcNow;
                // The id (from a link) finds the code, and a short code given with it must be that code's; the
                // short code alone (typed on the pad) finds it otherwise.
                var code = _file.Codes.FirstOrDefault(c => !string.IsNullOrEmpty(model.GiftCodeId)
                    ? c.Id == model.GiftCodeId && (string.IsNullOrEmpty(model.ShortGiftCode) || SameCode(c.Code, model.ShortGiftCode))
                    : SameCode(c.Code, model.ShortGiftCode));
                if (code == null)
                {
                    return Wire.Failed(400, Errors.GiftCodeNotFound, "The gift code was not found.");
                }
                if (code.ExpiresAt < now)
                {
                    return Wire.Failed(400, Errors.GiftCodeExpired, "The gift code has expired.");
                }
                if (code.ValidFrom > now)
                {
                    return Wire.Failed(400, Errors.NoGiftsToRedeemInCurrentTime, "The gift code cannot be redeemed yet.");
                }
                if (code.SenderDeviceId == model.UserId)
                {
                    return Wire.Failed(400, Errors.TryingToRedeemSentGift, "A gift you sent cannot be redeemed by yourself.");
                }
                if (code.RedeemedBy.Contains(model.UserId))
                {
                    return Wire.Failed(400, Errors.GiftCodeMaxRedeemCountReached, "The gift code has already been redeemed.");
                }

                var received = model.ReceivedGifts ?? new string[0];
                var eligible = code.Configurations
                    .Where(c => c.Weight > 0 && c.PrimaryThreshold <= model.PrimaryThreshold && c.SecondaryThreshold <= model.SecondaryThreshold && !received.Contains(c.GiftId))
                    .ToList();
                if (eligible.Count == 0)
                {
                    return Wire.Failed(400, Errors.NoGiftsToRedeem, "There are no gifts to redeem with this code.");
                }

                var configuration = PickByWeight(eligible);
                var gift = _file.Gifts[configuration.GiftId];
                code.RedeemedBy.Add(model.UserId);
                return HttpResult<GiftViewModel>.Successful(200, new GiftViewModel
                {
                    Id = configuration.GiftId,
                    Type = gift.Type,
                    InGameCurrency = gift.InGameCurrency,
                    GiftName = gift.GiftName,
                    UnitsGiven = configuration.UnitsGiven
                });
            }
        }

        private static bool SameCode(string code, string shortCode)
        {
            return string.Equals(code, shortCode?.Trim(), StringComparison.OrdinalIgnoreCase);
        }

        private static CreateConfigurationBindingModel PickByWeight(List<CreateConfigurationBindingModel> configurations)
        {
            var roll = RandomNumberGenerator.GetInt32(configurations.Sum(c => c.Weight));
            foreach (var configuration in configurations)
            {
                roll -= configuration.Weight;
                if (roll < 0)
                {
                    return configuration;
                }
            }
            return configurations.Last();
        }

        /// <summary>Six characters the game's code pad can type (0-9, A-F), not used by another code.</summary>
        private string NewShortCode()
        {
            string code;
            do
            {
                code = RandomNumberGenerator.GetInt32(0x1000000).ToString("X6");
            }
            while (_file.Codes.Any(c => SameCode(c.Code, code)));
            return code;
        }

        private static Task Unauthorized(HttpContext context)
        {
            return Wire.WriteAsync(context, 401, HttpResult.Failed(new ApiErrorData { Message = "Authorization has been denied for this request." }, 401));
        }
    }
}
