/*
 * Declares the gift-code result codes. Each pairs a number with its name string, and each is an
 * expression-bodied property, so every access builds a new ResultCode.
 */
namespace Fox.Data
{
    public static partial class Errors
    {
        /// <summary>
        /// This part of the partial class uses codes 10 through 15.
        /// </summary>
        public static ResultCode GiftCodeMaxRedeemCountReached => new ResultCode(10, "GiftCodeMaxRedeemCountReached");
        public static ResultCode NoGiftsToRedeem => new ResultCode(11, "NoGiftsToRedeem");
        public static ResultCode GiftCodeNotFound => new ResultCode(12, "GiftCodeNotFound");
        public static ResultCode TryingToRedeemSentGift => new ResultCode(13, "TryingToRedeemSentGift");
        public static ResultCode NoGiftsToRedeemInCurrentTime => new ResultCode(14, "NoGiftsToRedeemInCurrentTime");
        public static ResultCode GiftCodeExpired => new ResultCode(15, "GiftCodeExpired");
    }
}
