/*
 * Gathers sound clip names as string constants, grouped into nested static classes for ambient,
 * cut-scene, in-game, lift, menu, passenger and pop-up sounds. Every constant is declared as
 * nameof of itself, so its value is exactly its own identifier text and never includes the names
 * of the enclosing classes. As a result, constants in different classes can share one value:
 * AudioClips.Lifts.Lift05.Arrive and AudioClips.Lifts.Arrive both evaluate to "Arrive". The
 * nesting separates these names only at compile time. Code that compares just the string value
 * cannot tell such constants apart.
 */
namespace Valdaro.Core
{
    /// <summary>
    /// Each value is const, so it is copied into calling code at compile time. Renaming a constant
    /// here changes its value, and callers in other assemblies keep the old text until they are
    /// rebuilt.
    /// </summary>
    public static class AudioClips
    {
        #region Game

        /// <summary>
        /// Ambient holds six names that each end in Environment; for example, TutorialEnvironment
        /// evaluates to "TutorialEnvironment".
        /// </summary>
        public static class Ambient
        {
            public const string TutorialEnvironment = nameof(TutorialEnvironment);
            public const string GoldMineEnvironment = nameof(GoldMineEnvironment);
            public const string SubwayEnvironment = nameof(SubwayEnvironment);
            public const string CarparkEnvironment = nameof(CarparkEnvironment);
            public const string WarehouseEnvironment = nameof(WarehouseEnvironment);
            public const string MallEnvironment = nameof(MallEnvironment);
        }

        /// <summary>
        /// CutScene has a single constant, CutSceneFinal, whose value is "CutSceneFinal".
        /// </summary>
        public static class CutScene
        {
            public const string CutSceneFinal = nameof(CutSceneFinal);
        }


        /// <summary>
        /// Game keeps its names in one flat list. C# rejects two members with the same name in one
        /// class, so every value within Game is distinct.
        /// </summary>
        public static class Game
        {
            public const string PowerUpFreezeActivate = nameof(PowerUpFreezeActivate);
            public const string PowerUpFreezeFreeze = nameof(PowerUpFreezeFreeze);
            public const string PowerUpFreezeUnfreeze = nameof(PowerUpFreezeUnfreeze);
            /// <summary>
            /// Numbered names carry the digit in the value itself: DeliveryAppear1 evaluates to
            /// "DeliveryAppear1", not "DeliveryAppear".
            /// </summary>
            public const string DeliveryAppear1 = nameof(DeliveryAppear1);
            public const string DeliveryTap1 = nameof(DeliveryTap1);
            public const string DeliveryDeadLifties = nameof(DeliveryDeadLifties);
            public const string PokerReelSpin = nameof(PokerReelSpin);
            public const string PokerReelBounceStop1 = nameof(PokerReelBounceStop1);
            public const string PokerReelBounceBlue = nameof(PokerReelBounceBlue);
            /// <summary>
            /// CheckpointSave and the later Checkpoint are separate constants with the values
            /// "CheckpointSave" and "Checkpoint", so choosing the wrong one yields a different
            /// string.
            /// </summary>
            public const string CheckpointSave = nameof(CheckpointSave);
            public const string ShareMilestoneFloor = nameof(ShareMilestoneFloor);
            public const string CupcakeArrive = nameof(CupcakeArrive);
            public const string CupcakeIdle = nameof(CupcakeIdle);
            public const string CupcakeThrust = nameof(CupcakeThrust);
            public const string ArcadeArrive = nameof(ArcadeArrive);
            public const string ArcadeIdle = nameof(ArcadeIdle);
            public const string ArcadeThrust = nameof(ArcadeThrust);
            public const string ArrowRelease = nameof(ArrowRelease);
            public const string ArrowUpPress = nameof(ArrowUpPress);
            public const string ArrowDownPress = nameof(ArrowDownPress);
            public const string SubwayTrainFast = nameof(SubwayTrainFast);
            public const string SubwayTrainSlow = nameof(SubwayTrainSlow);
            public const string PlayOnHeartFill = nameof(PlayOnHeartFill);
            /// <summary>
            /// Bomb, reverse and color-swap pickups each follow an Appear, Active, Disappear
            /// pattern, and ClappingMultiple sits between the reverse and color-swap groups.
            /// </summary>
            public const string PickUpBombAppear = nameof(PickUpBombAppear);
            public const string PickUpBombActive = nameof(PickUpBombActive);
            public const string PickUpBombDisappear = nameof(PickUpBombDisappear);
            public const string PickUpReverseAppear = nameof(PickUpReverseAppear);
            public const string PickUpReverseActive = nameof(PickUpReverseActive);
            public const string PickUpReverseDisappear = nameof(PickUpReverseDisappear);
            public const string ClappingMultiple = nameof(ClappingMultiple);
            public const string PickUpColorSwapAppear = nameof(PickUpColorSwapAppear);
            public const string PickUpColorSwapActive = nameof(PickUpColorSwapActive);
            public const string PickUpColorSwapDisappear = nameof(PickUpColorSwapDisappear);
            public const string ObjectiveCompleteLastBadgeAppear = nameof(ObjectiveCompleteLastBadgeAppear);
            public const string PickUpWatchAppear = nameof(PickUpWatchAppear);
            public const string PickUpLightningAppear = nameof(PickUpLightningAppear);
            public const string PickUpSnailAppear = nameof(PickUpSnailAppear);
            /// <summary>
            /// TimerCountUp and the later TimerCountdown differ in letter case as well as in
            /// wording: the values are "TimerCountUp" with a capital U and "TimerCountdown" with a
            /// lower-case d.
            /// </summary>
            public const string TimerCountUp = nameof(TimerCountUp);
            public const string PauseQuit = nameof(PauseQuit);
            public const string CarparkCarRampDrive = nameof(CarparkCarRampDrive);
            /// <summary>
            /// Lightning and snail pickups each get Collect, Active and End names here, while their
            /// Appear names are declared a few lines above.
            /// </summary>
            public const string PickUpLightningCollect = nameof(PickUpLightningCollect);
            public const string PickUpLightningActive = nameof(PickUpLightningActive);
            public const string PickUpLightningEnd = nameof(PickUpLightningEnd);
            public const string PickUpSnailCollect = nameof(PickUpSnailCollect);
            public const string PickUpSnailActive = nameof(PickUpSnailActive);
            public const string PickUpSnailEnd = nameof(PickUpSnailEnd);
            public const string LifeHeartBeat = nameof(LifeHeartBeat);
            /// <summary>
            /// CoinCountUpSingle here and CoinCountUpDouble at the end of this class are distinct
            /// from Menus.CoinCountUp, which evaluates to plain "CoinCountUp".
            /// </summary>
            public const string CoinCountUpSingle = nameof(CoinCountUpSingle);
            public const string StageCompleteFireworks = nameof(StageCompleteFireworks);
            public const string StageCompleteFireworksDull = nameof(StageCompleteFireworksDull);
            public const string TutorialUpArrow = nameof(TutorialUpArrow);
            public const string PassengerTimerExpiry = nameof(PassengerTimerExpiry);
            /// <summary>
            /// The drop-off series puts an underscore before the number, from PassengerDropOff_1 to
            /// PassengerDropOff_4. Numbers 2, 3 and 4 are each followed by a Complete variant such
            /// as "PassengerDropOff_2Complete", but number 1 has none.
            /// </summary>
            public const string PassengerDropOff_1 = nameof(PassengerDropOff_1);
            public const string PassengerDropOff_2 = nameof(PassengerDropOff_2);
            public const string PassengerDropOff_2Complete = nameof(PassengerDropOff_2Complete);
            public const string PassengerDropOff_3 = nameof(PassengerDropOff_3);
            public const string PassengerDropOff_3Complete = nameof(PassengerDropOff_3Complete);
            public const string PassengerDropOff_4 = nameof(PassengerDropOff_4);
            public const string PassengerDropOff_4Complete = nameof(PassengerDropOff_4Complete);
            /// <summary>
            /// Heart, coin and watch pickups each have Appear, Disappear and Trail names spread
            /// over the lines below. The watch's Appear name is declared earlier, next to the
            /// lightning and snail Appear names.
            /// </summary>
            public const string PickUpHeartAppear = nameof(PickUpHeartAppear);
            public const string PickUpCoinAppear = nameof(PickUpCoinAppear);
            public const string PickUpHeartDisappear = nameof(PickUpHeartDisappear);
            public const string PickUpCoinDisappear = nameof(PickUpCoinDisappear);
            public const string PickUpWatchDisappear = nameof(PickUpWatchDisappear);
            public const string PickUpHeartTrail = nameof(PickUpHeartTrail);
            public const string PickUpCoinTrail = nameof(PickUpCoinTrail);
            public const string PickUpWatchTrail = nameof(PickUpWatchTrail);
            public const string TimerCountdown = nameof(TimerCountdown);
            public const string ObjectiveCompleteBadgeAppear = nameof(ObjectiveCompleteBadgeAppear);
            public const string StageCompleteScoreCountUp = nameof(StageCompleteScoreCountUp);
            public const string StageCompleteScoreCountUpEnd = nameof(StageCompleteScoreCountUpEnd);
            public const string StageCompleteScoreCountUpFinalScore = nameof(StageCompleteScoreCountUpFinalScore);
            public const string GiftRotating = nameof(GiftRotating);
            public const string GiftReveal = nameof(GiftReveal);
            public const string GiftCollect = nameof(GiftCollect);
            public const string TutorialWave = nameof(TutorialWave);
            public const string StageCompleteScoreIn = nameof(StageCompleteScoreIn);
            public const string StageCompleteScoreOut = nameof(StageCompleteScoreOut);
            public const string RibbonBreak = nameof(RibbonBreak);
            public const string StageCompleteGiftSpin = nameof(StageCompleteGiftSpin);
            public const string StageCompleteGiftOpen = nameof(StageCompleteGiftOpen);
            /// <summary>
            /// UnPauseCountdown keeps its capital P, so its value is "UnPauseCountdown" and not
            /// "UnpauseCountdown".
            /// </summary>
            public const string UnPauseCountdown = nameof(UnPauseCountdown);
            /// <summary>
            /// ScoreScoreIn and ScoreScoreOut repeat the word Score in their values and are
            /// distinct from StageCompleteScoreIn and StageCompleteScoreOut above.
            /// </summary>
            public const string ScoreScoreIn = nameof(ScoreScoreIn);
            public const string ScoreScoreOut = nameof(ScoreScoreOut);
            public const string ObjectiveRewind = nameof(ObjectiveRewind);
            public const string Checkpoint = nameof(Checkpoint);
            public const string CoinCountUpDouble = nameof(CoinCountUpDouble);
        }

        #endregion


        #region Lifts

        /// <summary>
        /// Lifts declares ThrustUp, Idle and Arrive at its own level and again inside each per-lift
        /// class. Every copy with the same identifier has the same value, so Lifts.Lift01.Idle
        /// equals Lifts.Idle, which is "Idle".
        /// </summary>
        public static class Lifts
        {
            public const string ThrustUp = nameof(ThrustUp);
            public const string Idle = nameof(Idle);
            public const string Arrive = nameof(Arrive);

            /// <summary>
            /// The per-lift classes are Lift01, 02, 05, 06, 10 through 14, 16, 21 and 23. A lift
            /// number with no class here has no constant of its own.
            /// </summary>
            public static class Lift01
            {
                public const string ThrustUp = nameof(ThrustUp);
                public const string Arrive = nameof(Arrive);
                public const string Idle = nameof(Idle);
            }

            public static class Lift02
            {
                public const string ThrustUp = nameof(ThrustUp);
                public const string Arrive = nameof(Arrive);
                public const string Idle = nameof(Idle);
            }

            public static class Lift05
            {
                public const string ThrustUp = nameof(ThrustUp);
                public const string Arrive = nameof(Arrive);
                public const string Idle = nameof(Idle);
            }

            public static class Lift06
            {
                public const string ThrustUp = nameof(ThrustUp);
                public const string Arrive = nameof(Arrive);
                public const string Idle = nameof(Idle);
            }

            public static class Lift10
            {
                public const string ThrustUp = nameof(ThrustUp);
                public const string Arrive = nameof(Arrive);
                public const string Idle = nameof(Idle);
            }

            public static class Lift11
            {
                public const string ThrustUp = nameof(ThrustUp);
                public const string Arrive = nameof(Arrive);
                public const string Idle = nameof(Idle);
            }

            /// <summary>
            /// Lift12 and Lift13 declare no Idle, so code naming Lifts.Lift12.Idle does not
            /// compile; Lifts.Idle gives the same "Idle" string.
            /// </summary>
            public static class Lift12
            {
                public const string ThrustUp = nameof(ThrustUp);
                public const string Arrive = nameof(Arrive);
            }

            public static class Lift13
            {
                public const string ThrustUp = nameof(ThrustUp);
                public const string Arrive = nameof(Arrive);
            }

            public static class Lift14
            {
                public const string ThrustUp = nameof(ThrustUp);
                public const string Arrive = nameof(Arrive);
                public const string Idle = nameof(Idle);
            }

            public static class Lift16
            {
                public const string ThrustUp = nameof(ThrustUp);
                public const string Arrive = nameof(Arrive);
                public const string Idle = nameof(Idle);
            }

            public static class Lift21
            {
                public const string ThrustUp = nameof(ThrustUp);
                public const string Arrive = nameof(Arrive);
                public const string Idle = nameof(Idle);
            }

            /// <summary>
            /// Lift23 is the only lift class without ThrustUp; it has just Arrive and Idle.
            /// </summary>
            public static class Lift23
            {
                public const string Arrive = nameof(Arrive);
                public const string Idle = nameof(Idle);
            }
        }

        #endregion


        #region Menus

        /// <summary>
        /// Menus lists menu and interface names, and each value is again equal to its identifier.
        /// </summary>
        public static class Menus
        {
            public const string PrizeWheelStart = nameof(PrizeWheelStart);
            /// <summary>
            /// Underscores are kept in the values as well: PrizeWheelSnareRoll_Loop evaluates to
            /// "PrizeWheelSnareRoll_Loop".
            /// </summary>
            public const string PrizeWheelSnareRoll_Loop = nameof(PrizeWheelSnareRoll_Loop);
            public const string PrizeWheelPin1 = nameof(PrizeWheelPin1);
            public const string PrizeWheelWin = nameof(PrizeWheelWin);
            /// <summary>
            /// GiftOpen_PopsSingles1 to 3 and PlayOptionsSingles1 and 2 are separate numbered
            /// constants, and nothing in this class chooses among them.
            /// </summary>
            public const string GiftOpen_PopsSingles1 = nameof(GiftOpen_PopsSingles1);
            public const string GiftOpen_PopsSingles2 = nameof(GiftOpen_PopsSingles2);
            public const string GiftOpen_PopsSingles3 = nameof(GiftOpen_PopsSingles3);
            public const string PlayOptionsSingles1 = nameof(PlayOptionsSingles1);
            public const string PlayOptionsSingles2 = nameof(PlayOptionsSingles2);
            public const string TowerReveal = nameof(TowerReveal);
            public const string GameOverMenu = nameof(GameOverMenu);
            public const string TowerProgress = nameof(TowerProgress);
            public const string PassengerUnlockHeadingAppear = nameof(PassengerUnlockHeadingAppear);
            public const string PassengerUnlockCharacterAppear = nameof(PassengerUnlockCharacterAppear);
            public const string StageCompletedHeadingAppear = nameof(StageCompletedHeadingAppear);
            public const string StageCompletedLiftsAppear = nameof(StageCompletedLiftsAppear);
            public const string GiftClaim = nameof(GiftClaim);
            public const string DailyGiftOpen = nameof(DailyGiftOpen);
            public const string DailyGiftClaim = nameof(DailyGiftClaim);
            public const string CoinCountUp = nameof(CoinCountUp);
            public const string CoinCountUpEnd = nameof(CoinCountUpEnd);
            /// <summary>
            /// CounterUp and CounterUpEnd pair up like CoinCountUp and CoinCountUpEnd above, and
            /// each End name is a constant of its own.
            /// </summary>
            public const string CounterUp = nameof(CounterUp);
            public const string CounterUpEnd = nameof(CounterUpEnd);
            public const string TransitionZoomIn = nameof(TransitionZoomIn);
            public const string TransitionZoomOut = nameof(TransitionZoomOut);
            public const string MainMenuIconsAppear = nameof(MainMenuIconsAppear);
            public const string UpgradeSpeed = nameof(UpgradeSpeed);
            public const string UpgradeCapacity = nameof(UpgradeCapacity);
            public const string MainMenuPlay = nameof(MainMenuPlay);
            public const string CoinStoreOpen = nameof(CoinStoreOpen);
            /// <summary>
            /// The LiftTransition and LiftSelector names share no value with the Lifts class, whose
            /// only strings are "ThrustUp", "Idle" and "Arrive".
            /// </summary>
            public const string LiftTransitionPlayIn = nameof(LiftTransitionPlayIn);
            public const string LiftTransitionLiftsIn = nameof(LiftTransitionLiftsIn);
            public const string LiftTransitionLiftAttributesIn = nameof(LiftTransitionLiftAttributesIn);
            public const string LiftSelectorSwipe = nameof(LiftSelectorSwipe);
            public const string LiftSelectorCapacity = nameof(LiftSelectorCapacity);
            public const string LiftSelectorSpeed = nameof(LiftSelectorSpeed);
            public const string ButtonTap = nameof(ButtonTap);
            public const string ButtonBackTap = nameof(ButtonBackTap);
            public const string PopUpOpen = nameof(PopUpOpen);
            public const string PopUpClose = nameof(PopUpClose);
        }

        #endregion


        #region Passengers

        /// <summary>
        /// Passengers declares eight general names and then one class per color. The color classes
        /// reuse many of these identifiers, so Passengers.Blue.Alert and Passengers.Alert both
        /// evaluate to "Alert".
        /// </summary>
        public static class Passengers
        {
            public const string Alert = nameof(Alert);
            public const string Explode1 = nameof(Explode1);
            public const string Explode2 = nameof(Explode2);
            public const string Explode3 = nameof(Explode3);
            public const string RunLeft = nameof(RunLeft);
            public const string RunRight = nameof(RunRight);
            public const string WalkLeft = nameof(WalkLeft);
            public const string WalkRight = nameof(WalkRight);

            /// <summary>
            /// Blue has all eight general names plus RunJump, RunSkipLeft, RunSkipRight and
            /// TutorialPoint.
            /// </summary>
            public static class Blue
            {
                public const string Explode1 = nameof(Explode1);
                public const string Explode2 = nameof(Explode2);
                public const string Explode3 = nameof(Explode3);
                public const string Alert = nameof(Alert);
                public const string WalkLeft = nameof(WalkLeft);
                public const string WalkRight = nameof(WalkRight);
                public const string RunLeft = nameof(RunLeft);
                public const string RunRight = nameof(RunRight);
                public const string RunJump = nameof(RunJump);
                public const string RunSkipLeft = nameof(RunSkipLeft);
                public const string RunSkipRight = nameof(RunSkipRight);
                public const string TutorialPoint = nameof(TutorialPoint);
            }

            /// <summary>
            /// Green also has all eight general names plus WalkJump, RunForwardRoll, RunKiss and
            /// CelebrationJump.
            /// </summary>
            public static class Green
            {
                public const string Explode1 = nameof(Explode1);
                public const string Explode2 = nameof(Explode2);
                public const string Explode3 = nameof(Explode3);
                public const string Alert = nameof(Alert);
                public const string WalkLeft = nameof(WalkLeft);
                public const string WalkRight = nameof(WalkRight);
                public const string RunLeft = nameof(RunLeft);
                public const string RunRight = nameof(RunRight);
                public const string WalkJump = nameof(WalkJump);
                public const string RunForwardRoll = nameof(RunForwardRoll);
                public const string RunKiss = nameof(RunKiss);
                public const string CelebrationJump = nameof(CelebrationJump);
            }

            /// <summary>
            /// Orange has a single unnumbered Explode instead of Explode1 to Explode3, so
            /// Passengers.Orange.Explode1 does not exist. Its value "Explode" matches no general
            /// constant.
            /// </summary>
            public static class Orange
            {
                public const string Explode = nameof(Explode);
                public const string Alert = nameof(Alert);
                public const string WalkLeft = nameof(WalkLeft);
                public const string WalkRight = nameof(WalkRight);
                public const string RunLeft = nameof(RunLeft);
                public const string RunRight = nameof(RunRight);
                public const string RunBellyFlop = nameof(RunBellyFlop);
                public const string CelebrationDance = nameof(CelebrationDance);
                public const string RunHandsUp = nameof(RunHandsUp);
            }

            /// <summary>
            /// Purple has no walk names. It adds Celebration, which differs from Green's
            /// CelebrationJump and Orange's CelebrationDance.
            /// </summary>
            public static class Purple
            {
                public const string Explode1 = nameof(Explode1);
                public const string Explode2 = nameof(Explode2);
                public const string Explode3 = nameof(Explode3);
                public const string RunLeft = nameof(RunLeft);
                public const string RunRight = nameof(RunRight);
                public const string Alert = nameof(Alert);
                public const string Celebration = nameof(Celebration);
            }

            /// <summary>
            /// Yellow has only Alert, Explode1, Explode2 and Drive, with no Explode3 and no walk or
            /// run name.
            /// </summary>
            public static class Yellow
            {
                public const string Alert = nameof(Alert);
                public const string Explode1 = nameof(Explode1);
                public const string Explode2 = nameof(Explode2);
                public const string Drive = nameof(Drive);
            }
        }

        #endregion


        #region PopUps

        /// <summary>
        /// PopUps holds two numbered series, ObjectivePopUpValdaroAppear1 to 6 and
        /// ObjectivePopUpHeartAppear1 to 3, and each number is a separate constant.
        /// </summary>
        public static class PopUps
        {
            public const string ObjectivePopUpValdaroAppear1 = nameof(ObjectivePopUpValdaroAppear1);
            public const string ObjectivePopUpValdaroAppear2 = nameof(ObjectivePopUpValdaroAppear2);
            public const string ObjectivePopUpValdaroAppear3 = nameof(ObjectivePopUpValdaroAppear3);
            public const string ObjectivePopUpValdaroAppear4 = nameof(ObjectivePopUpValdaroAppear4);
            public const string ObjectivePopUpValdaroAppear5 = nameof(ObjectivePopUpValdaroAppear5);
            public const string ObjectivePopUpValdaroAppear6 = nameof(ObjectivePopUpValdaroAppear6);

            public const string ObjectivePopUpHeartAppear1 = nameof(ObjectivePopUpHeartAppear1);
            public const string ObjectivePopUpHeartAppear2 = nameof(ObjectivePopUpHeartAppear2);
            public const string ObjectivePopUpHeartAppear3 = nameof(ObjectivePopUpHeartAppear3);
        }

        #endregion
    }
}
