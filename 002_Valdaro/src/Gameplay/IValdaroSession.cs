/*
 * Defines the overall game session across stages. It exposes elapsed time, game bounds, settings,
 * constants, the camera and a coroutine runner, plus the current, previous and next stages. It
 * also carries the score and its bonus parts, revive rules and stage unlock status.
 * CreateNextStageSession takes the last played Objective and returns an IStageSession.
 */
using System.Collections.Generic;

using Valdaro.Core;
using Valdaro.User;
using Valdaro.Visuals;

using UnityEngine;

namespace Valdaro.Gameplay
{
    public interface IValdaroSession
    {
        float ElapsedTime { get; }
        
        Rect GameBounds { get; }

        IUserSettings UserSettings { get; }

        GameConstants Constants { get; }

        IGameCamera GameCamera { get; }

        Fox.NorreVio CoroutineRunner { get; }

        LiftConstants LiftConstants { get; }

        PassengerConstants PassengerConstants { get; }
        Stage NextStage { get; }

        IStageSession CurrentStage { get; }

        bool IsCompleted { get; }
        float ProgressionInTower { get; }
        IStageSession PreviousStage { get; }

        int Score { get; }

        bool HasMoreStages { get; }

        IEnumerable<IStageSession> CompletedSessions { get; }
        IEnumerable<IStageSession> Sessions { get; }
        int CurrentReviveCost { get; }
        bool CanReviveUsingCoins { get; }
        /// <summary>
        /// StageUnlockStatus maps a string key to a bool flag.
        /// </summary>
        Dictionary<string, bool> StageUnlockStatus { get; }
        int DeadPassengers { get; }
        int FloorBonus { get; }
        int TimeBonus { get; }
        int DeliveredPassengersBonus { get; }
        int DeadPassengersBonus { get; }
        bool CanShareGiftCode { get; }

        IStageSession CreateNextStageSession(Objective lastPlayedObjective);


        /// <summary>
        /// CanReviveUsingMethod takes both a ReviveMethod and a FailReason, so the answer for one
        /// method can depend on the reason.
        /// </summary>
        bool CanReviveUsingMethod(ReviveMethod method, FailReason failReason);

        bool CanReviveUsingAds(FailReason reason);

        void ConfirmPickup(IPickup pickup);
    }
}
