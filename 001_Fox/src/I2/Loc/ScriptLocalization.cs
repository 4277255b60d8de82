/*
 * Exposes the game's localized UI strings as static read-only properties, grouped into nested
 * static classes by the category prefix of each term key. Every getter passes one fixed key of the
 * form "Category/Term" to LocalizationManager.GetTranslation, with the same fixed trailing
 * arguments, and returns the result unchanged. No getter stores anything between calls, so each
 * read is a new lookup and follows whatever language the manager holds at that moment. The nested
 * classes share no state with each other and depend on no call order among themselves.
 */
using UnityEngine;

namespace I2.Loc
{
	/// <summary>
	/// An outer container with no fields, only nested classes. The nesting mirrors the key prefix,
	/// so ScriptLocalization.CoinStore.Free reads the term "CoinStore/Free". Each key is a string
	/// literal, so the compiler does not catch a term that is renamed or moved in the localization
	/// data. The literal here must be edited to match, or the getter will look up a term that no
	/// longer exists. To add a term, add a property whose literal is exactly the term's full path,
	/// prefix included.
	/// </summary>
	public static class ScriptLocalization
	{
		/// <summary>
		/// Holds strings for the central panel under the "CentralPanel/" prefix. Its Coins property
		/// reads "CentralPanel/Coins", which is a separate term from "CoinStore/Coins". The two can
		/// hold different text in the same language. Callers must pick the class whose prefix
		/// matches the term they mean, not just a property with the right name.
		/// </summary>
		public static class CentralPanel
		{
			public static string Coins
			{
				get
				{ 
					// Every getter in this class tree passes the same trailing arguments (true, 0,
					// true, false, null, null), and only the key differs. Changing those arguments
					// here changes how this one string is fetched. Any change meant to apply to
					// all strings has to be repeated in every getter, because no shared helper
					// holds them.
					var translation = LocalizationManager.GetTranslation("CentralPanel/Coins", true, 0, true, false, null, null);
					// The value goes back exactly as GetTranslation produced it. The getter adds
					// no fallback text, null check, trimming or caching. Whatever the manager
					// yields for this key reaches the caller untouched, including what it yields
					// for a term it cannot find.
					return translation;
				}
			}
			public static string Lifties
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("CentralPanel/Lifties", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string ValdaroCentral
			{
				get
				{ 
					// The key here is "CentralPanel/ValdaroCentral", spelled exactly as the
					// property name. The lookup is an exact string match on the literal. Renaming
					// only the property leaves the lookup unchanged, and editing only the literal
					// points the getter at a different term.
					var translation = LocalizationManager.GetTranslation("CentralPanel/ValdaroCentral", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string Locked
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("CentralPanel/Locked", true, 0, true, false, null, null);
					return translation;
				}
			}
		}

		/// <summary>
		/// Holds ten accessors, all under the "CoinStore/" prefix. They are independent: reading
		/// one never triggers or affects the lookup of another, so a screen may read them in any
		/// order and any number of times. Two of the names, Coins and Share, also appear in other
		/// classes with different keys.
		/// </summary>
		public static class CoinStore
		{
			public static string BestOffer
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("CoinStore/BestOffer", true, 0, true, false, null, null);
					return translation;
				}
			}
			/// <summary>
			/// This property has the same name as CentralPanel.Coins but reads "CoinStore/Coins".
			/// If both classes were brought in with using static, the bare name Coins would be
			/// ambiguous, so qualify it with its class.
			/// </summary>
			public static string Coins
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("CoinStore/Coins", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string Connect
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("CoinStore/Connect", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string Follow
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("CoinStore/Follow", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string Free
			{
				get
				{ 
					// Returns only the word or phrase stored for "CoinStore/Free". Any decision
					// about whether an item is actually free is made by the caller; this getter
					// holds no price or store state.
					var translation = LocalizationManager.GetTranslation("CoinStore/Free", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string GetSomeCoins
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("CoinStore/GetSomeCoins", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string Like
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("CoinStore/Like", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string RemoveAds
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("CoinStore/RemoveAds", true, 0, true, false, null, null);
					return translation;
				}
			}
			/// <summary>
			/// CoinStore.Share reads "CoinStore/Share", while Leaderboards.Share reads
			/// "Leaderboards/Share". They are two terms that can be translated differently, even
			/// though the property names match.
			/// </summary>
			public static string Share
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("CoinStore/Share", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string Watch
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("CoinStore/Watch", true, 0, true, false, null, null);
					return translation;
				}
			}
		}

		/// <summary>
		/// Holds eight message accessors under the "Errors/" prefix. They return text only.
		/// Deciding which error occurred and choosing the matching property happens outside this
		/// class, and no error code, exception or status value is involved here.
		/// </summary>
		public static class Errors
		{
			public static string GiftCodeExpired
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Errors/GiftCodeExpired", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string GiftCodeMaxRedeemCountReached
			{
				get
				{ 
					// The key is a single long term, "Errors/GiftCodeMaxRedeemCountReached". The
					// getter passes no count or limit into the lookup, so any number shown to the
					// player must already be part of the translated text or be added by the
					// caller.
					var translation = LocalizationManager.GetTranslation("Errors/GiftCodeMaxRedeemCountReached", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string GiftCodeNotFound
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Errors/GiftCodeNotFound", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string NoGiftsToRedeem
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Errors/NoGiftsToRedeem", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string NoGiftsToRedeemInCurrentTime
			{
				get
				{ 
					// This term is separate from "Errors/NoGiftsToRedeem" above. The caller
					// chooses between the two; nothing in these getters tells one case from the
					// other.
					var translation = LocalizationManager.GetTranslation("Errors/NoGiftsToRedeemInCurrentTime", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string NoInternet
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Errors/NoInternet", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string TryingToRedeemSentGift
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Errors/TryingToRedeemSentGift", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string UnknownError
			{
				get
				{ 
					// This term is looked up like every other key. It does not serve as a fallback
					// for the other Errors properties: if one of them finds no term, this string
					// is not substituted.
					var translation = LocalizationManager.GetTranslation("Errors/UnknownError", true, 0, true, false, null, null);
					return translation;
				}
			}
		}

		/// <summary>
		/// Holds twelve accessors under the "GameOverPanel/" prefix. The You property here reads
		/// "GameOverPanel/You" and is a separate term from TowerProgressPanel.You. Callers must use
		/// the class that owns the term they want.
		/// </summary>
		public static class GameOverPanel
		{
			public static string ChangeLift
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("GameOverPanel/ChangeLift", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string EndlessNewRecord
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("GameOverPanel/EndlessNewRecord", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string EndlessShareText
			{
				get
				{ 
					// The getter passes only the key, with no values. If the stored share text is
					// meant to include a score or floor, inserting that value is the caller's job
					// after this property returns.
					var translation = LocalizationManager.GetTranslation("GameOverPanel/EndlessShareText", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string EndlessYourRecord
			{
				get
				{ 
					// "GameOverPanel/EndlessYourRecord" and "GameOverPanel/EndlessNewRecord" are
					// two independent terms. The caller compares records and decides which to
					// show; these getters do no comparison.
					var translation = LocalizationManager.GetTranslation("GameOverPanel/EndlessYourRecord", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string GameOver
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("GameOverPanel/GameOver", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string KeepGoing
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("GameOverPanel/KeepGoing", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string Level
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("GameOverPanel/Level", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string LiftUnavailable
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("GameOverPanel/LiftUnavailable", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string TimeDepleted
			{
				get
				{ 
					// The getters for TimeDepleted, TooManyDead and the neighboring game-over
					// reasons each return one fixed term. The cause of the game over is chosen
					// elsewhere, and a property is then read to label it.
					var translation = LocalizationManager.GetTranslation("GameOverPanel/TimeDepleted", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string TooManyDead
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("GameOverPanel/TooManyDead", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string WatchAd
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("GameOverPanel/WatchAd", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string You
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("GameOverPanel/You", true, 0, true, false, null, null);
					return translation;
				}
			}
		}

		/// <summary>
		/// Holds the in-game panel strings under the "GamePanel/" prefix, with twenty-three
		/// accessors. As in every class here, each property is a plain pass-through of one literal
		/// key, so adding or removing one affects no other property.
		/// </summary>
		public static class GamePanel
		{
			public static string ClaimGiftButton
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("GamePanel/ClaimGiftButton", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string CoinsSubLabel
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("GamePanel/CoinsSubLabel", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string DeliveryPassengersDelivered
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("GamePanel/DeliveryPassengersDelivered", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string DoubleCoins
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("GamePanel/DoubleCoins", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string FeedbackHeadNoLifeLost
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("GamePanel/FeedbackHeadNoLifeLost", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string FeedbackTutorial
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("GamePanel/FeedbackTutorial", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string GetReward
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("GamePanel/GetReward", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string Hold
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("GamePanel/Hold", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string MenuButton
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("GamePanel/MenuButton", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string ObjectiveWindowDeliver
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("GamePanel/ObjectiveWindowDeliver", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string ObjectiveWindowLives
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("GamePanel/ObjectiveWindowLives", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string ObjectiveWindowTime
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("GamePanel/ObjectiveWindowTime", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string RandomFeedback
			{
				get
				{ 
					// The key is fixed, so for a given language this returns the same term every
					// time. Any variation in the feedback the player sees has to come from the
					// caller or from the stored text itself, not from this getter.
					var translation = LocalizationManager.GetTranslation("GamePanel/RandomFeedback", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string Skip
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("GamePanel/Skip", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string StatsFloorReached
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("GamePanel/StatsFloorReached", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string StatsPassengerDelivered
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("GamePanel/StatsPassengerDelivered", true, 0, true, false, null, null);
					return translation;
				}
			}
			/// <summary>
			/// StatsSurvivorsMultipleDeaths, StatsSurvivorsNoDead and StatsSurvivorsOneDead are
			/// three separate terms. Nothing here selects among them by a death count; the caller
			/// must read the one that fits the number it holds.
			/// </summary>
			public static string StatsSurvivorsMultipleDeaths
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("GamePanel/StatsSurvivorsMultipleDeaths", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string StatsSurvivorsNoDead
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("GamePanel/StatsSurvivorsNoDead", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string StatsSurvivorsOneDead
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("GamePanel/StatsSurvivorsOneDead", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string TimeBonus
			{
				get
				{ 
					// Returns the label text only. Any bonus amount shown next to it is not passed
					// into the lookup and must be supplied by the caller.
					var translation = LocalizationManager.GetTranslation("GamePanel/TimeBonus", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string TutorialPassengerDied
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("GamePanel/TutorialPassengerDied", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string YourHighestScore
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("GamePanel/YourHighestScore", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string YourScore
			{
				get
				{ 
					// "GamePanel/YourScore" and "GamePanel/YourHighestScore" are distinct terms.
					// Reading one never updates or caches the other.
					var translation = LocalizationManager.GetTranslation("GamePanel/YourScore", true, 0, true, false, null, null);
					return translation;
				}
			}
		}

		/// <summary>
		/// Holds nine accessors under the "GiftPanel/" prefix, used as labels. As everywhere in
		/// this tree, the getter does no lookup on any gift or code state.
		/// </summary>
		public static class GiftPanel
		{
			public static string Backspace
			{
				get
				{ 
					// Returns the text stored for "GiftPanel/Backspace". It is a label string, and
					// the getter performs no input handling.
					var translation = LocalizationManager.GetTranslation("GiftPanel/Backspace", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string FreeGift
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("GiftPanel/FreeGift", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string GiftCodes
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("GiftPanel/GiftCodes", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string GiftsHead
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("GiftPanel/GiftsHead", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string NextGiftIn
			{
				get
				{ 
					// Returns only the label text. The remaining time is not an argument to the
					// lookup, so the caller must append or insert it.
					var translation = LocalizationManager.GetTranslation("GiftPanel/NextGiftIn", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string Open
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("GiftPanel/Open", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string Redeem
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("GiftPanel/Redeem", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string RedeemYourCode
			{
				get
				{ 
					// The terms "GiftPanel/Redeem" and "GiftPanel/RedeemYourCode" are looked up
					// independently. Changing the wording of one in the localization data leaves
					// the other untouched.
					var translation = LocalizationManager.GetTranslation("GiftPanel/RedeemYourCode", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string SpinTheWheel
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("GiftPanel/SpinTheWheel", true, 0, true, false, null, null);
					return translation;
				}
			}
		}
		/// <summary>
		/// Holds language names under the "Languages/" prefix. The names themselves are translated
		/// terms: Languages.German reads "Languages/German" and returns that term in whichever
		/// language is current. Keys containing spaces or brackets map to identifiers with
		/// underscores, because those characters cannot appear in a C# name.
		/// </summary>
		public static class Languages
		{
			public static string Chinese__Simplified_
			{
				get
				{ 
					// This is a worked mapping from key to identifier. In the key "Chinese
					// (Simplified)", the space becomes "_", "(" becomes "_" and ")" becomes "_",
					// which gives Chinese__Simplified_. The literal keeps the original spaces and
					// brackets, and the lookup uses that literal, not the identifier.
					var translation = LocalizationManager.GetTranslation("Languages/Chinese (Simplified)", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string Danish
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Languages/Danish", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string Dutch
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Languages/Dutch", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string English
			{
				get
				{ 
					// This returns the term "Languages/English" in the current language. Reading
					// it does not switch the active language; the getter only reads.
					var translation = LocalizationManager.GetTranslation("Languages/English", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string Finnish
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Languages/Finnish", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string French
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Languages/French", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string German
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Languages/German", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string Greek
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Languages/Greek", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string Indonesian
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Languages/Indonesian", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string Italian
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Languages/Italian", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string Japanese
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Languages/Japanese", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string Korean
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Languages/Korean", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string Malay
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Languages/Malay", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string Norwegian
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Languages/Norwegian", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string Portugese
			{
				get
				{ 
					// The identifier and the key share the same spelling, "Portugese". The lookup
					// matches the literal exactly, so the key must keep that spelling unless the
					// term in the localization data is renamed with it.
					var translation = LocalizationManager.GetTranslation("Languages/Portugese", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string Portugese__Brazil_
			{
				get
				{ 
					// This follows the same mapping as Chinese__Simplified_. "Portugese (Brazil)"
					// becomes Portugese__Brazil_: one underscore for the space, one for "(" and
					// one for ")". It is a different term from Languages.Portugese, and each
					// returns its own text.
					var translation = LocalizationManager.GetTranslation("Languages/Portugese (Brazil)", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string Russian
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Languages/Russian", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string Spanish
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Languages/Spanish", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string Swedish
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Languages/Swedish", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string Thai
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Languages/Thai", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string Turkish
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Languages/Turkish", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string Vietnamese
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Languages/Vietnamese", true, 0, true, false, null, null);
					return translation;
				}
			}
		}

		/// <summary>
		/// Holds leaderboard strings under the "Leaderboards/" prefix. The properties make no
		/// network calls and hold no score data. They only look up text, so they behave the same
		/// whether or not any leaderboard service is reachable.
		/// </summary>
		public static class Leaderboards
		{
			public static string AutFailedIOS
			{
				get
				{ 
					// This getter has no platform check. It returns the
					// "Leaderboards/AutFailedIOS" term on any platform where it is read, and any
					// restriction to one platform lies with the caller.
					var translation = LocalizationManager.GetTranslation("Leaderboards/AutFailedIOS", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string ConnectNow
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Leaderboards/ConnectNow", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string Floor
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Leaderboards/Floor", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string FloorTime
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Leaderboards/FloorTime", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string Friends
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Leaderboards/Friends", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string Global
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Leaderboards/Global", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string InviteFriends
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Leaderboards/InviteFriends", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string Lederboards
			{
				get
				{ 
					// The identifier and key both read "Lederboards", letter for letter. Renaming
					// the property alone leaves the lookup unchanged, and renaming the literal
					// alone points at a different term than "Leaderboards/Lederboards".
					var translation = LocalizationManager.GetTranslation("Leaderboards/Lederboards", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string LoadingScores
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Leaderboards/LoadingScores", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string Month
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Leaderboards/Month", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string NoConnection
			{
				get
				{ 
					// This term and Errors.NoInternet are separate keys under different prefixes.
					// They can carry different wording, and reading one never falls back to the
					// other.
					var translation = LocalizationManager.GetTranslation("Leaderboards/NoConnection", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string NoScoresYet
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Leaderboards/NoScoresYet", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string Player
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Leaderboards/Player", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string PrivateProfileHeader
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Leaderboards/PrivateProfileHeader", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string PrivateProfileText
			{
				get
				{ 
					// "Leaderboards/PrivateProfileHeader" and "Leaderboards/PrivateProfileText"
					// are independent lookups. A caller showing both makes two calls to the
					// manager.
					var translation = LocalizationManager.GetTranslation("Leaderboards/PrivateProfileText", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string Reset
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Leaderboards/Reset", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string Score
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Leaderboards/Score", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string Share
			{
				get
				{ 
					// Leaderboards.Share reads "Leaderboards/Share", a different term from
					// CoinStore.Share. Keep the class qualifier when both could be in scope.
					var translation = LocalizationManager.GetTranslation("Leaderboards/Share", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string SingleScore
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Leaderboards/SingleScore", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string Time
			{
				get
				{ 
					// "Leaderboards/Time" and "Leaderboards/FloorTime" are distinct terms. The
					// getter passes no time value, so any formatted duration has to be built by
					// the caller.
					var translation = LocalizationManager.GetTranslation("Leaderboards/Time", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string WhereIsEveryone
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Leaderboards/WhereIsEveryone", true, 0, true, false, null, null);
					return translation;
				}
			}
		}

		/// <summary>
		/// Holds a name and a description term for each lift number that has accessors here: 1, 2,
		/// 3, 5, 6, 10, 11, 12, 13, 14, 16, 21, 23 and 24. A lift term not listed has no property
		/// in this class and must be looked up by its key string directly. The properties are
		/// ordered by plain string comparison of their keys, not by lift number.
		/// </summary>
		public static class Lifts
		{
			/// <summary>
			/// This is a worked example of the ordering. "Lift10Description" comes before
			/// "Lift1Description" because the two first differ at the sixth character, where '0'
			/// sorts before 'D'. For the same reason the 10–16 block precedes lift 1, and the 21–24
			/// block precedes lift 2.
			/// </summary>
			public static string Lift10Description
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Lifts/Lift10Description", true, 0, true, false, null, null);
					return translation;
				}
			}
			/// <summary>
			/// Each lift has two independent terms, Name and Description. Within a pair,
			/// Description comes first because 'D' sorts before 'N'. Reading the name does not
			/// fetch the description.
			/// </summary>
			public static string Lift10Name
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Lifts/Lift10Name", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string Lift11Description
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Lifts/Lift11Description", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string Lift11Name
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Lifts/Lift11Name", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string Lift12Description
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Lifts/Lift12Description", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string Lift12Name
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Lifts/Lift12Name", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string Lift13Description
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Lifts/Lift13Description", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string Lift13Name
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Lifts/Lift13Name", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string Lift14Description
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Lifts/Lift14Description", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string Lift14Name
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Lifts/Lift14Name", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string Lift16Description
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Lifts/Lift16Description", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string Lift16Name
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Lifts/Lift16Name", true, 0, true, false, null, null);
					return translation;
				}
			}
			/// <summary>
			/// Lift 1 comes after lift 16 in this list, as the string ordering shown above
			/// predicts. Declaration order has no effect at runtime, so new lifts can be inserted
			/// anywhere without changing any lookup.
			/// </summary>
			public static string Lift1Description
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Lifts/Lift1Description", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string Lift1Name
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Lifts/Lift1Name", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string Lift21Description
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Lifts/Lift21Description", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string Lift21Name
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Lifts/Lift21Name", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string Lift23Description
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Lifts/Lift23Description", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string Lift23Name
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Lifts/Lift23Name", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string Lift24Description
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Lifts/Lift24Description", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string Lift24Name
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Lifts/Lift24Name", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string Lift2Description
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Lifts/Lift2Description", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string Lift2Name
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Lifts/Lift2Name", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string Lift3Description
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Lifts/Lift3Description", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string Lift3Name
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Lifts/Lift3Name", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string Lift5Description
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Lifts/Lift5Description", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string Lift5Name
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Lifts/Lift5Name", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string Lift6Description
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Lifts/Lift6Description", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string Lift6Name
			{
				get
				{ 
					// This is the last lift accessor. It reads "Lifts/Lift6Name" like the others,
					// as a direct pass-through.
					var translation = LocalizationManager.GetTranslation("Lifts/Lift6Name", true, 0, true, false, null, null);
					return translation;
				}
			}
		}	
		
		/// <summary>
		/// Holds main menu strings under the "MainPanel/" prefix. The declarations are not strictly
		/// alphabetical (ValdaroKing precedes NoAds). Order only affects how the source reads,
		/// never which term a getter returns.
		/// </summary>
		public static class MainPanel
		{
			public static string Capacity
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("MainPanel/Capacity", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string EndlessModeLabel
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("MainPanel/EndlessModeLabel", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string GiftTutorialHead
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("MainPanel/GiftTutorialHead", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string GiftTutorialText
			{
				get
				{ 
					// "MainPanel/GiftTutorialHead" and "MainPanel/GiftTutorialText" are fetched
					// separately. A heading and its body can therefore be updated in the
					// localization data without touching this code, as long as the keys stay the
					// same.
					var translation = LocalizationManager.GetTranslation("MainPanel/GiftTutorialText", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string HighestFloor
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("MainPanel/HighestFloor", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string ValdaroKing
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("MainPanel/ValdaroKing", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string NoAds
			{
				get
				{ 
					// Returns only the label for "MainPanel/NoAds". The getter reads no purchase
					// or ad state.
					var translation = LocalizationManager.GetTranslation("MainPanel/NoAds", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string Play
			{
				get
				{ 
					// MainPanel.Play reads "MainPanel/Play", while StageCompletedPanel.Play reads
					// "StageCompletedPanel/Play". They are two terms that can be worded
					// differently.
					var translation = LocalizationManager.GetTranslation("MainPanel/Play", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string Speed
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("MainPanel/Speed", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string TowerModeLabel
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("MainPanel/TowerModeLabel", true, 0, true, false, null, null);
					return translation;
				}
			}
		}

		/// <summary>
		/// Holds miscellaneous strings under the "Misc/" prefix: tutorial steps, character names,
		/// loading labels and share dialog text. None of these properties depends on another.
		/// </summary>
		public static class Misc
		{
			public static string Back
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Misc/Back", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string EndlessHowToPlay
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Misc/EndlessHowToPlay", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string EndlessTutorial01
			{
				get
				{ 
					// The four EndlessTutorial keys carry two-digit suffixes 01 to 04, so string
					// order and numeric order agree for them, unlike the lift and PrePermission
					// keys. Each step is still its own property, and the caller must map a step
					// index to the right one.
					var translation = LocalizationManager.GetTranslation("Misc/EndlessTutorial01", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string EndlessTutorial02
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Misc/EndlessTutorial02", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string EndlessTutorial03
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Misc/EndlessTutorial03", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string EndlessTutorial04
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Misc/EndlessTutorial04", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string Loading
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Misc/Loading", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string LoadingLabelImage
			{
				get
				{ 
					// The name suggests an image, but the getter returns a string: the text stored
					// for "Misc/LoadingLabelImage". Any use of that string to pick or load an
					// asset happens in the caller.
					var translation = LocalizationManager.GetTranslation("Misc/LoadingLabelImage", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string LoadingLabelImageFG
			{
				get
				{ 
					// This is a separate term from "Misc/LoadingLabelImage", read independently.
					// The caller decides how the two values relate.
					var translation = LocalizationManager.GetTranslation("Misc/LoadingLabelImageFG", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string NameBlue
			{
				get
				{ 
					// Each NameX property reads its own "Misc/NameX" term. The color word in the
					// key is part of the literal only, and no color value is involved in the
					// lookup.
					var translation = LocalizationManager.GetTranslation("Misc/NameBlue", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string NameGreen
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Misc/NameGreen", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string NameOrange
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Misc/NameOrange", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string NameOrange2
			{
				get
				{ 
					// "Misc/NameOrange2" is a distinct term from "Misc/NameOrange". The two can
					// return different text, and neither falls back to the other.
					var translation = LocalizationManager.GetTranslation("Misc/NameOrange2", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string NamePurple
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Misc/NamePurple", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string NameYellow
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Misc/NameYellow", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string PrizeWheel
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Misc/PrizeWheel", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string ShareCancel
			{
				get
				{ 
					// ShareCancel, ShareHead, ShareOK and ShareText are four separate lookups.
					// Showing a full share dialog means reading all the needed properties, one
					// manager call each.
					var translation = LocalizationManager.GetTranslation("Misc/ShareCancel", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string ShareHead
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Misc/ShareHead", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string ShareOK
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Misc/ShareOK", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string ShareText
			{
				get
				{ 
					// Misc.ShareText reads "Misc/ShareText", a different term from
					// PassengerUnlockedPanel.ShareText. Qualify it by class wherever both are in
					// scope.
					var translation = LocalizationManager.GetTranslation("Misc/ShareText", true, 0, true, false, null, null);
					return translation;
				}
			}
		}

		/// <summary>
		/// Holds six accessors under the "PassengerUnlockedPanel/" prefix. The getters take no
		/// passenger argument, so the name of any unlocked passenger must be added by the caller
		/// around the returned text.
		/// </summary>
		public static class PassengerUnlockedPanel
		{
			public static string ComingSoon
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("PassengerUnlockedPanel/ComingSoon", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string Continue
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("PassengerUnlockedPanel/Continue", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string IJustUnlocked
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("PassengerUnlockedPanel/IJustUnlocked", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string NewValdaroUnlocked
			{
				get
				{ 
					// "PassengerUnlockedPanel/NewValdaroUnlocked" and
					// "PassengerUnlockedPanel/NewPassenger" are separate terms. The caller chooses
					// which headline applies.
					var translation = LocalizationManager.GetTranslation("PassengerUnlockedPanel/NewValdaroUnlocked", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string NewPassenger
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("PassengerUnlockedPanel/NewPassenger", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string ShareText
			{
				get
				{ 
					// PassengerUnlockedPanel.ShareText is a distinct term from Misc.ShareText,
					// keyed under this class's own prefix.
					var translation = LocalizationManager.GetTranslation("PassengerUnlockedPanel/ShareText", true, 0, true, false, null, null);
					return translation;
				}
			}
		}

		/// <summary>
		/// Holds settings and pause menu labels under the "PausePanel/" prefix. The getters only
		/// return label text and read or change no setting such as music, effects or language.
		/// </summary>
		public static class PausePanel
		{
			public static string Credits
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("PausePanel/Credits", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string Effects
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("PausePanel/Effects", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string Music
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("PausePanel/Music", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string Paused
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("PausePanel/Paused", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string Rate
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("PausePanel/Rate", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string ResetUser
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("PausePanel/ResetUser", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string Restore
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("PausePanel/Restore", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string ResumeButton
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("PausePanel/ResumeButton", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string SelectLanguage
			{
				get
				{ 
					// Returns the label for "PausePanel/SelectLanguage" in the current language.
					// Once the active language changes, the next read of this property returns the
					// new language's text, because nothing is cached here.
					var translation = LocalizationManager.GetTranslation("PausePanel/SelectLanguage", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string Settings
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("PausePanel/Settings", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string SwapControls
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("PausePanel/SwapControls", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string Vibro
			{
				get
				{ 
					// The key is "PausePanel/Vibro", matching the property name exactly. It
					// follows the same pass-through pattern as every other accessor.
					var translation = LocalizationManager.GetTranslation("PausePanel/Vibro", true, 0, true, false, null, null);
					return translation;
				}
			}
		}

		/// <summary>
		/// This is the largest group, keyed under "Popups/". The terms fall into families by name:
		/// ads, bios, checkpoint, credits, gifts, in-app purchases, native rating, pickups,
		/// power-ups, pre-permission, quit, rate, reset user and tutorial. Each popup part (head,
		/// text, buttons) is a separate property, so a popup is assembled by several independent
		/// lookups.
		/// </summary>
		public static class Popups
		{
			public static string AdsFailedCancel
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Popups/AdsFailedCancel", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string AdsFailedHead
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Popups/AdsFailedHead", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string AdsFailedRetry
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Popups/AdsFailedRetry", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string AdsTFailedext
			{
				get
				{ 
					// The identifier copies the key "Popups/AdsTFailedext" letter for letter.
					// Because lookup is by exact string, changing the spelling on either side
					// alone breaks the link between this property and the term.
					var translation = LocalizationManager.GetTranslation("Popups/AdsTFailedext", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string BioBlueInfo
			{
				get
				{ 
					// Each Bio property reads its own "Popups/BioXInfo" term. BioGotIt is a
					// separate button label that is not tied to any one bio.
					var translation = LocalizationManager.GetTranslation("Popups/BioBlueInfo", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string BioGotIt
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Popups/BioGotIt", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string BioGreenInfo
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Popups/BioGreenInfo", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string BioOrangeInfo
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Popups/BioOrangeInfo", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string BioOrangeSchoolInfo
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Popups/BioOrangeSchoolInfo", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string BioPurpleInfo
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Popups/BioPurpleInfo", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string BioYellowCarInfo
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Popups/BioYellowCarInfo", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string BioYellowForkliftInfo
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Popups/BioYellowForkliftInfo", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string CheckpointSaveCancel
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Popups/CheckpointSaveCancel", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string CheckpointSaveOK
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Popups/CheckpointSaveOK", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string CheckpointSavePopupHead
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Popups/CheckpointSavePopupHead", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string CheckpointSavePopupText
			{
				get
				{ 
					// "Popups/CheckpointSavePopupText" and "Popups/CheckpointSavePopupTextSecond"
					// are two terms. A caller that shows both must read both properties.
					var translation = LocalizationManager.GetTranslation("Popups/CheckpointSavePopupText", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string CheckpointSavePopupTextSecond
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Popups/CheckpointSavePopupTextSecond", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string CreditsEulaText
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Popups/CreditsEulaText", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string CreditsEulaURL
			{
				get
				{ 
					// The value is whatever the localization data stores for this term, so it can
					// differ from one language to another. The getter does not check that the
					// string is a well-formed address before returning it.
					var translation = LocalizationManager.GetTranslation("Popups/CreditsEulaURL", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string CreditsHead
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Popups/CreditsHead", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string CreditsPrivacyText
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Popups/CreditsPrivacyText", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string CreditsPrivacyURL
			{
				get
				{ 
					// As with CreditsEulaURL, the returned text is taken straight from the current
					// language's term, with no validation.
					var translation = LocalizationManager.GetTranslation("Popups/CreditsPrivacyURL", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string CreditsText
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Popups/CreditsText", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string FirstGiftTitle
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Popups/FirstGiftTitle", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string GameModesIntroHead
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Popups/GameModesIntroHead", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string GameModesIntroSubhead1
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Popups/GameModesIntroSubhead1", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string GameModesIntroSubhead2
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Popups/GameModesIntroSubhead2", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string GameModesIntroText1
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Popups/GameModesIntroText1", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string GameModesIntroText2
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Popups/GameModesIntroText2", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string GiftReceivedHead
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Popups/GiftReceivedHead", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string GiftReceivedText
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Popups/GiftReceivedText", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string IAPFailedButton
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Popups/IAPFailedButton", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string IAPFailedHead
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Popups/IAPFailedHead", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string IAPFailedText
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Popups/IAPFailedText", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string IAPSuccessButton
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Popups/IAPSuccessButton", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string IAPSuccessHead
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Popups/IAPSuccessHead", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string IAPSuccessText
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Popups/IAPSuccessText", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string NativeEnjoying
			{
				get
				{
					// The space before the argument list in these Native getters is only
					// formatting. The call and its arguments are the same as in every other
					// accessor.
					var translation = LocalizationManager.GetTranslation ("Popups/NativeEnjoying", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string NativeHelpSupport
			{
				get
				{
					var translation = LocalizationManager.GetTranslation ("Popups/NativeHelpSupport", true, 0, true, false, null, null);
					return translation;
				}
			}

			public static string NativeLater
			{
				get
				{
					var translation = LocalizationManager.GetTranslation ("Popups/NativeLater", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string NativeRateCancel
			{
				get
				{
					var translation = LocalizationManager.GetTranslation ("Popups/NativeRateCancel", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string NativeRateOK
			{
				get
				{
					var translation = LocalizationManager.GetTranslation ("Popups/NativeRateOK", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string NativeRateRemindMeLater
			{
				get
				{
					var translation = LocalizationManager.GetTranslation ("Popups/NativeRateRemindMeLater", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string NativeRateText
			{
				get
				{
					var translation = LocalizationManager.GetTranslation ("Popups/NativeRateText", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string NativeRateTitle
			{
				get
				{
					var translation = LocalizationManager.GetTranslation ("Popups/NativeRateTitle", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string NativeTapStar
			{
				get
				{
					// This ends the Native family. Like the rest, each of these properties maps
					// one key to one call and returns the result directly.
					var translation = LocalizationManager.GetTranslation ("Popups/NativeTapStar", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string PickupCollectedCoins
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Popups/PickupCollectedCoins", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string PickupCollectedColorwheel
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Popups/PickupCollectedColorwheel", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string PickupCollectedGift
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Popups/PickupCollectedGift", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string PickupCollectedHead
			{
				get
				{ 
					// The PickupCollected terms are separate for each pickup kind (coins,
					// colorwheel, gift, lightning, lives, reverse, snail, time), with their own
					// Head and HeadGift terms. The caller picks the property that matches the
					// collected item.
					var translation = LocalizationManager.GetTranslation("Popups/PickupCollectedHead", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string PickupCollectedHeadGift
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Popups/PickupCollectedHeadGift", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string PickupCollectedLightning
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Popups/PickupCollectedLightning", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string PickupCollectedLives
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Popups/PickupCollectedLives", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string PickupCollectedReverse
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Popups/PickupCollectedReverse", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string PickupCollectedSnail
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Popups/PickupCollectedSnail", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string PickupCollectedTime
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Popups/PickupCollectedTime", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string PowerUpCollectedDiscardButton
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Popups/PowerUpCollectedDiscardButton", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string PowerUpCollectedHead
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Popups/PowerUpCollectedHead", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string PowerUpCollectedSendButton
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Popups/PowerUpCollectedSendButton", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string PowerUpCollectedShareEmailSubject
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Popups/PowerUpCollectedShareEmailSubject", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string PowerUpCollectedShareImageUrl
			{
				get
				{ 
					// The text stored for this term is returned as is, per language. Any use of it
					// as an address for an image is up to the caller, and the getter performs no
					// fetch.
					var translation = LocalizationManager.GetTranslation("Popups/PowerUpCollectedShareImageUrl", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string PowerUpCollectedShareText
			{
				get
				{ 
					// "Popups/PowerUpCollectedShareText", "...ShareTitle" and
					// "...ShareEmailSubject" are three separate terms. A share action that needs
					// all three must read all three.
					var translation = LocalizationManager.GetTranslation("Popups/PowerUpCollectedShareText", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string PowerUpCollectedShareTitle
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Popups/PowerUpCollectedShareTitle", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string PowerUpCollectedText
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Popups/PowerUpCollectedText", true, 0, true, false, null, null);
					return translation;
				}
			}
			/// <summary>
			/// The PrePermission terms come in four families (Cancel, Head, Submit, Text), each
			/// with the same seven suffixes: 20, 25, 3, 5, 50, 6 and 75. That makes twenty-eight
			/// properties. A caller showing one popup must read all four families with the same
			/// suffix to get matching parts.
			/// </summary>
			public static string PrePermissionCancel20
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Popups/PrePermissionCancel20", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string PrePermissionCancel25
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Popups/PrePermissionCancel25", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string PrePermissionCancel3
			{
				get
				{ 
					// This is a worked example of the ordering. "PrePermissionCancel3" sorts after
					// "PrePermissionCancel25" because the first differing character is '3' against
					// '2'. Likewise "5" precedes "50", which precedes "6". That string ordering
					// explains the sequence 20, 25, 3, 5, 50, 6, 75.
					var translation = LocalizationManager.GetTranslation("Popups/PrePermissionCancel3", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string PrePermissionCancel5
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Popups/PrePermissionCancel5", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string PrePermissionCancel50
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Popups/PrePermissionCancel50", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string PrePermissionCancel6
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Popups/PrePermissionCancel6", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string PrePermissionCancel75
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Popups/PrePermissionCancel75", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string PrePermissionHead20
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Popups/PrePermissionHead20", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string PrePermissionHead25
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Popups/PrePermissionHead25", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string PrePermissionHead3
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Popups/PrePermissionHead3", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string PrePermissionHead5
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Popups/PrePermissionHead5", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string PrePermissionHead50
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Popups/PrePermissionHead50", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string PrePermissionHead6
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Popups/PrePermissionHead6", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string PrePermissionHead75
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Popups/PrePermissionHead75", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string PrePermissionSubmit20
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Popups/PrePermissionSubmit20", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string PrePermissionSubmit25
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Popups/PrePermissionSubmit25", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string PrePermissionSubmit3
			{
				get
				{ 
					// The Submit family follows the same suffix order as Cancel and Head. Each
					// suffix key is independent, so a missing translation for one suffix does not
					// affect the others.
					var translation = LocalizationManager.GetTranslation("Popups/PrePermissionSubmit3", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string PrePermissionSubmit5
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Popups/PrePermissionSubmit5", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string PrePermissionSubmit50
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Popups/PrePermissionSubmit50", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string PrePermissionSubmit6
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Popups/PrePermissionSubmit6", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string PrePermissionSubmit75
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Popups/PrePermissionSubmit75", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string PrePermissionText20
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Popups/PrePermissionText20", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string PrePermissionText25
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Popups/PrePermissionText25", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string PrePermissionText3
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Popups/PrePermissionText3", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string PrePermissionText5
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Popups/PrePermissionText5", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string PrePermissionText50
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Popups/PrePermissionText50", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string PrePermissionText6
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Popups/PrePermissionText6", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string PrePermissionText75
			{
				get
				{ 
					// This is the last PrePermission term, "Popups/PrePermissionText75". It pairs
					// with Cancel75, Head75 and Submit75 only through the shared suffix in the
					// key; nothing in the code links them.
					var translation = LocalizationManager.GetTranslation("Popups/PrePermissionText75", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string QuitAreYouSure
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Popups/QuitAreYouSure", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string QuitGameCancelButton
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Popups/QuitGameCancelButton", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string QuitGameHead
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Popups/QuitGameHead", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string QuitGameOKButton
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Popups/QuitGameOKButton", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string QuitGameText
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Popups/QuitGameText", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string QuitGameUnsavedText
			{
				get
				{ 
					// "Popups/QuitGameUnsavedText" and "Popups/QuitGameText" are alternative
					// terms. Choosing between them is left to the caller, since these getters have
					// no knowledge of save state.
					var translation = LocalizationManager.GetTranslation("Popups/QuitGameUnsavedText", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string QuitValdaroText
			{
				get
				{ 
					// This is a third quit message term, separate from QuitGameText and
					// QuitGameUnsavedText, under the same "Popups/" prefix.
					var translation = LocalizationManager.GetTranslation("Popups/QuitValdaroText", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string RatePopupCancelButton
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Popups/RatePopupCancelButton", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string RatePopupHead
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Popups/RatePopupHead", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string RatePopupOKButton
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Popups/RatePopupOKButton", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string RatePopupText
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Popups/RatePopupText", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string RemoveAdsPopupHead
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Popups/RemoveAdsPopupHead", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string RemoveAdsPopupOpenStoreButton
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Popups/RemoveAdsPopupOpenStoreButton", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string ResetUserButton
			{
				get
				{ 
					// ResetUserButton, the ResetUserConfirm terms and the ResetUser head and text
					// are all independent lookups. Reading them changes no user data; they return
					// text only.
					var translation = LocalizationManager.GetTranslation("Popups/ResetUserButton", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string ResetUserConfirmCancel
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Popups/ResetUserConfirmCancel", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string ResetUserConfirmHead
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Popups/ResetUserConfirmHead", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string ResetUserConfirmOK
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Popups/ResetUserConfirmOK", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string ResetUserConfirmText
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Popups/ResetUserConfirmText", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string ResetUserHead
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Popups/ResetUserHead", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string ResetUserText
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Popups/ResetUserText", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string Restart
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Popups/Restart", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string SlappyAdsFreeInstall
			{
				get
				{ 
					// The SlappyAds terms are read like any other. The getter only returns the
					// stored text and does nothing else with it.
					var translation = LocalizationManager.GetTranslation("Popups/SlappyAdsFreeInstall", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string SlappyAdsReviews
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Popups/SlappyAdsReviews", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string TopFloorRecordHead
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Popups/TopFloorRecordHead", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string TopFloorRecordHeadFloor
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Popups/TopFloorRecordHeadFloor", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string TopFloorRecordShareFloor
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Popups/TopFloorRecordShareFloor", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string TopFloorShareSheetText
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Popups/TopFloorShareSheetText", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string TutorialButton
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Popups/TutorialButton", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string TutorialStep1Head
			{
				get
				{ 
					// Each tutorial step has its own Head and Text term, numbered 1 to 3.
					// Single-digit suffixes sort the same way as numbers, so this group appears in
					// step order.
					var translation = LocalizationManager.GetTranslation("Popups/TutorialStep1Head", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string TutorialStep1Text
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Popups/TutorialStep1Text", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string TutorialStep2Head
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Popups/TutorialStep2Head", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string TutorialStep2Text
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Popups/TutorialStep2Text", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string TutorialStep3Head
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Popups/TutorialStep3Head", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string TutorialStep3Text
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Popups/TutorialStep3Text", true, 0, true, false, null, null);
					return translation;
				}
			}
		}

		/// <summary>
		/// Holds four accessors under the "PowerUps/" prefix, covering a freeze tip, the gift
		/// headline and sublabel, and a not-owned notice. They hold no ownership or inventory
		/// state.
		/// </summary>
		public static class PowerUps
		{
			public static string FreezePowerUpTip
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("PowerUps/FreezePowerUpTip", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string FreezeReceivedAsGiftHeadline
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("PowerUps/FreezeReceivedAsGiftHeadline", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string FreezeReceivedAsGiftSublabel
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("PowerUps/FreezeReceivedAsGiftSublabel", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string PowerUpNotOwned
			{
				get
				{ 
					// Returns the notice text only. Whether a power-up is actually owned is
					// decided elsewhere before this property is read.
					var translation = LocalizationManager.GetTranslation("PowerUps/PowerUpNotOwned", true, 0, true, false, null, null);
					return translation;
				}
			}
		}

		/// <summary>
		/// Holds stage-end strings under the "StageCompletedPanel/" prefix. Play here is a
		/// different term from MainPanel.Play, as the key prefixes show.
		/// </summary>
		public static class StageCompletedPanel
		{
			public static string Congratulations
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("StageCompletedPanel/Congratulations", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string EndPanelText
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("StageCompletedPanel/EndPanelText", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string EndPopButton
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("StageCompletedPanel/EndPopButton", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string EndPopText
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("StageCompletedPanel/EndPopText", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string IAmKingPanelImage
			{
				get
				{ 
					// Like Misc.LoadingLabelImage, this returns a string for
					// "StageCompletedPanel/IAmKingPanelImage". Any asset selection based on it
					// happens in the caller.
					var translation = LocalizationManager.GetTranslation("StageCompletedPanel/IAmKingPanelImage", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string IAmKingShareImage
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("StageCompletedPanel/IAmKingShareImage", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string IAmKingShareText
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("StageCompletedPanel/IAmKingShareText", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string NextStage
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("StageCompletedPanel/NextStage", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string Play
			{
				get
				{ 
					// StageCompletedPanel.Play reads "StageCompletedPanel/Play". It is not shared
					// with MainPanel.Play, so the two labels can be translated independently.
					var translation = LocalizationManager.GetTranslation("StageCompletedPanel/Play", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string StageCompleted
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("StageCompletedPanel/StageCompleted", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string StageReached
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("StageCompletedPanel/StageReached", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string YouAreKing
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("StageCompletedPanel/YouAreKing", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string YouAreNowKing
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("StageCompletedPanel/YouAreNowKing", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string YouBeat
			{
				get
				{ 
					// The getter passes no name or score, so anything the stored text refers to
					// must be filled in by the caller.
					var translation = LocalizationManager.GetTranslation("StageCompletedPanel/YouBeat", true, 0, true, false, null, null);
					return translation;
				}
			}
		}

		/// <summary>
		/// Holds stage names under the "Stages/" prefix. Keys with spaces map to identifiers with
		/// underscores, as in the Languages class.
		/// </summary>
		public static class Stages
		{
			public static string Carpark
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Stages/Carpark", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string Gold_Mine
			{
				get
				{ 
					// This is a worked mapping. The key "Gold Mine" has one space, which becomes
					// the single underscore in Gold_Mine. The literal keeps the space, and the
					// lookup uses it.
					var translation = LocalizationManager.GetTranslation("Stages/Gold Mine", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string Mall
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Stages/Mall", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string Museum
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Stages/Museum", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string Office
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Stages/Office", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string School
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Stages/School", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string Subway
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Stages/Subway", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string Tutorial
			{
				get
				{ 
					// "Stages/Tutorial" is an ordinary stage-name term. It is looked up the same
					// way as every other stage.
					var translation = LocalizationManager.GetTranslation("Stages/Tutorial", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string Warehouse
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("Stages/Warehouse", true, 0, true, false, null, null);
					return translation;
				}
			}
		}

		/// <summary>
		/// Holds seven accessors under the "TowerProgressPanel/" prefix. Like every class here, it
		/// only maps names to keys and returns translated text.
		/// </summary>
		public static class TowerProgressPanel
		{
			public static string GetToTheTop
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("TowerProgressPanel/GetToTheTop", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string GotIt
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("TowerProgressPanel/GotIt", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string ValdaroTown
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("TowerProgressPanel/ValdaroTown", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string Save
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("TowerProgressPanel/Save", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string Subheader
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("TowerProgressPanel/Subheader", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string TowerOne
			{
				get
				{ 
					var translation = LocalizationManager.GetTranslation("TowerProgressPanel/TowerOne", true, 0, true, false, null, null);
					return translation;
				}
			}
			public static string You
			{
				get
				{ 
					// TowerProgressPanel.You reads "TowerProgressPanel/You", a separate term from
					// GameOverPanel.You. The two can carry different wording, so use the class
					// whose panel the text belongs to.
					var translation = LocalizationManager.GetTranslation("TowerProgressPanel/You", true, 0, true, false, null, null);
					return translation;
				}
			}
		}
	}
}
