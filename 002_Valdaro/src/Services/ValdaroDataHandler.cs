/*
 * Connects the game to a remote data server for gift codes: it fetches a code to share, redeems
 * codes, and remembers which codes this run has redeemed. The user id is the device's unique
 * identifier, set once anonymous initialization finishes. A successful redemption records its
 * short code and raises GiftRedeemed before the caller's callback runs. The data set is left
 * uninitialized.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Fox;
using Fox.Data;
using Fox.Extensions;
using JetBrains.Annotations;
using Valdaro;
using Valdaro.Core;
using Valdaro.Core.BindingModels;
using Valdaro.Core.ViewModels;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Valdaro.Services
{
    /// <summary>
    /// This conncects to a remote server.
    /// </summary>
    public class ValdaroDataHandler : DataHandler<ValdaroDataSet, DataHandlerBase.AccessTokenData, DataHandlerBase.RefreshToken>, IGiftCodeService
    {
        /// <summary>
        /// Instance falls back to a scene search the first time and caches what it finds.
        /// </summary>
        private static ValdaroDataHandler _instance;
        /// <summary>
        /// The list lives only in memory, so it covers redemptions made since this object was
        /// created.
        /// </summary>
        private readonly List<string> _usedGiftCodes = new List<string>();
        [UsedImplicitly, SerializeField]
        private bool _fakeOtherUser;

        private string _uniqueId;
        public event Action<IGiftView> GiftRedeemed;

        public static ValdaroDataHandler Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = FindObjectOfType<ValdaroDataHandler>();
                }

                return _instance;
            }
        }

        protected override void AnonymousInitDone()
        {
            // UserId stays null until anonymous initialization completes.
            _uniqueId = SystemInfo.deviceUniqueIdentifier;
        }

        public override string UserId
        {
            get { return _uniqueId; }
        }

        private string RedeemingUser
        {
            // In the editor with _fakeOtherUser set, every call yields a new GUID, so each
            // redemption looks like it comes from a different user.
            get { return !Application.isEditor || !_fakeOtherUser ? UserId : Guid.NewGuid().ToString(); }
        }

        protected override void InitializeDataSet(ValdaroDataSet dataSet, IDictionary<string, object> parameters)
        {
        }

        public void GetGiftToShare(Action<int, IGiftCodeView> callback)
        {
            // The share request identifies the caller by device id.
            var p = new Dictionary<string, object> {{"deviceId", UserId}};
            GetDataResult<GiftCodeViewModel>("GiftCodes/GetGiftToShare", p,
                result =>
                {
                    LogResult(nameof(GetGiftToShare), result);
                    // The callback receives the most detailed status code and the gift code data,
                    // whether or not the request succeeded.
                    callback.SafeInvoke(
                        result.MostDetailedStatusCode,
                        result.Data);
                },
                false, null, true);
        }

        public void RedeemGift(string giftCodeId, string shortGiftCode, Action<int, IGiftView> callback)
        {
            // Both thresholds are sent as 0, and the app's client id goes along with the redeeming
            // user.
            var model = new RedeemGiftBindingModel
            {
                GiftCodeId = giftCodeId,
                PrimaryThreshold = 0,
                SecondaryThreshold = 0,
                UserId = RedeemingUser,
                AppId = ClientId,
                ShortGiftCode = shortGiftCode
            };
            PostObject<GiftViewModel>("GiftCodes/RedeemGift", model,
                result =>
                {
                    LogResult(nameof(RedeemGift), result);
                    // Only a successful redemption records the code and raises GiftRedeemed. The
                    // callback always runs afterwards.
                    if (result.Succeeded)
                    {
                        _usedGiftCodes.Add(model.ShortGiftCode);
                        GiftRedeemed.SafeInvoke(result.Data);
                    }

                    callback.SafeInvoke(result.MostDetailedStatusCode, result.Data);
                },
                true, null, false);
        }

        public bool CanUseGiftCode(string giftCode)
        {
            // A code counts as usable unless this run has already redeemed it successfully.
            return !_usedGiftCodes.Contains(giftCode);
        }
    }
}
