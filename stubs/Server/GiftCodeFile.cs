// The game's server stand-in: the gift-code data file (giftcodes.json). Gifts are the game's
// CreateGiftBindingModel keyed by gift id; each code holds the game's CreateConfigurationBindingModel entries
// (which gift, from which thresholds, its weight and units); ShareGift is what a code made for a device to
// share gives. Times are UTC; a code is redeemable from ValidFrom until ExpiresAt (either may be left out).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Valdaro.Core.BindingModels;

namespace Valdaro.Server
{
    internal sealed class GiftCodeFile
    {
        public Dictionary<string, CreateGiftBindingModel> Gifts { get; set; } = new Dictionary<string, CreateGiftBindingModel>();

        public List<CreateConfigurationBindingModel> ShareGift { get; set; } = new List<CreateConfigurationBindingModel>();

        public int ShareCodeDays { get; set; } = 7;

        public List<GiftCode> Codes { get; set; } = new List<GiftCode>();

        public static GiftCodeFile Load(string path)
        {
            var file = JsonConvert.DeserializeObject<GiftCodeFile>(File.ReadAllText(path)) ?? throw new InvalidDataException($"{path} is empty");
            foreach (var configuration in file.Codes.SelectMany(c => c.Configurations).Concat(file.ShareGift))
            {
                if (!file.Gifts.ContainsKey(configuration.GiftId))
                {
                    throw new InvalidDataException($"{path}: a configuration names gift '{configuration.GiftId}', which is not in Gifts");
                }
            }
            return file;
        }
    }

    internal sealed class GiftCode
    {
        public string Id { get; set; }

        public string Code { get; set; }

        public DateTime? ValidFrom { get; set; }

        public DateTime? ExpiresAt { get; set; }

        /// <summary>The device that was given this code to share; it cannot redeem it itself.</summary>
        public string SenderDeviceId { get; set; }

        public List<CreateConfigurationBindingModel> Configurations { get; set; } = new List<CreateConfigurationBindingModel>();

        /// <summary>The devices (RedeemGiftBindingModel.UserId) that redeemed it; in memory only.</summary>
        [JsonIgnore]
        public HashSet<string> RedeemedBy { get; } = new HashSet<string>();
    }
}
