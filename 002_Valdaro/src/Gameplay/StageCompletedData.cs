/*
 * Results for a finished stage, read live from the session's current stage instead of being
 * stored, so each value reflects whatever stage the session holds at the time of reading. The base
 * class carries an optional gift; StageOutroCompletedData leaves it unset and adds coin awards.
 */
using System;
using Valdaro.Core;

namespace Valdaro.Gameplay
{
    public class StageCompletedData : IStageCompletedData
    {
        public IValdaroSession Session { get; set; }
        public int DeadPassengers => StageSession.DeadPassengers;

        public int FloorBonus => StageSession.FloorBonus;

        public int TimeBonus => StageSession.TimeBonus;

        public int DeliveredPassengersBonus => StageSession.DeliveredPassengersBonus;

        public int DeadPassengersBonus => StageSession.DeadPassengersBonus;

        public GiftItem Gift { get; private set; }
        /// <summary>
        /// Every stage statistic goes through this, so the session's current stage must be non-null
        /// when they are read.
        /// </summary>
        public IStageSession StageSession => Session.CurrentStage;
        public bool HasGiftToClaim => Gift != null;

        /// <summary>
        /// Elapsed seconds become a TimeSpan; 125.5 gives 2 minutes 5.5 seconds.
        /// </summary>
        public TimeSpan TimeToComplete => TimeSpan.FromSeconds(StageSession.ElapsedTime);

        public int PassengersDelivered => StageSession.PassengersDelivered.Count;

        public int Score => Session.Score;

        private GameConstants Constants => ContentManager.GameConstants;
        public bool WasFinalStage => !Session.HasMoreStages;

        protected StageCompletedData(IValdaroSession session)
        {
            Session = session;
        }

        public StageCompletedData(IValdaroSession session, GiftItem gift) : this(session)
        {
            Gift = gift;
        }
    }

    public class StageOutroCompletedData : StageCompletedData
    {
        /// <summary>
        /// With no awarded gift this is 0; otherwise the coins double when the gift was doubled,
        /// e.g. 50 becomes 100.
        /// </summary>
        public int AwardedCoins => StageSession.AwardedGift == null ? 0 :
            StageSession.AwardedGift.AwardedCoins *
            (StageSession.GiftWasDoubled ? 2 : 1);

        public bool HasCoinAward => AwardedCoins > 0;

        public StageOutroCompletedData(IValdaroSession session) : base(session)
        {
        }
    }
}
