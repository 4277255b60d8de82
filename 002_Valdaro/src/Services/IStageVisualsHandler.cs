using System;
using DG.Tweening;
using Fox.UI;
using Valdaro.Core;
using Valdaro.Gameplay;
using UnityEngine;

namespace Valdaro.Services
{
    /// <summary>
    /// Builds stage visuals and runs the visual handoff from one objective to the next.
    /// </summary>
    public interface IStageVisualsHandler
    {
        /// <summary>
        /// Raised with the tween driving the transition, so listeners can follow it.
        /// </summary>
        event Action<Tweener, TweenSetup> ObjectiveTransitionStarted;
        /// <summary>
        /// True while a transition runs; starting a second transition at that time is not covered
        /// by this contract.
        /// </summary>
        bool IsInTransition { get; }
        Transform LevelParent { get; }

        /// <summary>
        /// Runs the transition between the finished objective and the next one.
        /// </summary>
        /// <param name="session">The stage session containing the pending objective.</param>
        /// <param name="completedCallback">Callback receiving the new current objective.</param>
        void RunObjectiveTransition(IStageSession session, Action<IObjectiveSession> completedCallback);

        /// <summary>
        /// Resets the visual state and builds the stage visuals of a given stage.
        /// </summary>
        /// <param name="session"> The valdaro session using the stage visuals. </param>
        /// <param name="nextStage">Stage to build visuals for</param>
        void ResetVisuals(IValdaroSession session, Stage nextStage);

        /// <summary>
        /// Create the new the stage entity visuals, preparing them for the objective
        /// handoff transition. Sets pending Color and assigns the pending elements.
        /// </summary>
        /// <param name="stage">Stage to build visuals for</param>
        /// <param name="objectiveSession"> The session for the Pending objective.</param>
        void BuildStageVisuals(IObjectiveSession objectiveSession, Stage stage);

        /// <summary>
        /// Executes the objective handoff, switching current with pending.
        /// </summary>
        /// <param name="session">Pending objective session</param>
        /// <param name="isPending">Whether or not the objective is currently fading in</param>
        void SetupBuiltObjective(IObjectiveSession session, bool isPending);

        /// <summary>
        /// Prepares the stage visuals for the destruction of the given session.
        /// </summary>
        /// <param name="stageSession">The session that is being destroyed</param>
        void PrepareForStageDestroy(IStageSession stageSession);
    }
}
