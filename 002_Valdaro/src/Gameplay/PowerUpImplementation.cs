/*
 * Base for in-game power-ups that moves each instance through Pending, Active, then Completed or
 * Wasted, raising StateChanged on each real change. Activate binds the session and current
 * objective and sets Pending. Consume records the objective's elapsed time and sets Active.
 * CompleteInSeconds waits game seconds, completes, then polls IsReadyToBeDestroyed each frame
 * before destroying the object. RemainingTime is measured from ConsumedAt against the objective's
 * elapsed time.
 */
using System;
using System.Collections;
using Fox.Extensions;
using Valdaro.Core;
using Object = UnityEngine.Object;

namespace Valdaro.Gameplay
{
    public abstract class PowerUpImplementation : GameComponent, IInGamePowerUp
    {
        public enum PowerUpState
        {
            Pending = 0,
            Active = 1,
            Completed = 2,
            Wasted = 3
        }

        protected abstract float PowerUpDuration { get; }
        public PowerUpState State { get; private set; }
        public float? ConsumedAt { get; private set; }
        public bool HasBeenConsumed => ConsumedAt.HasValue;
        public bool IsActiveOrPending => State == PowerUpState.Pending || State == PowerUpState.Active;
        public event Action<PowerUpState, PowerUpState> StateChanged;
        public IPowerUp Type { get; private set; }

        /// <summary>
        /// Before consumption the full duration is reported; with duration 10, consumed at 4 and
        /// elapsed 7, the result is 7.
        /// </summary>
        public float RemainingTime =>
            ConsumedAt == null ? PowerUpDuration : PowerUpDuration - (ObjectiveSession.ElapsedTime - ConsumedAt.Value);

        protected bool IsDestroyed { get; private set; }
        protected IStageSession Session { get; private set; }

        public override string ToString()
        {
            return $"{Type.Id}: {State}";
        }

        protected virtual bool IsReadyToBeDestroyed { get; set; }


        protected virtual void Consume()
        {
            ConsumedAt = ObjectiveSession.ElapsedTime;
            SetState(PowerUpState.Active);
        }

        protected void CompleteInSeconds(float delay)
        {
            StartCoroutine(CompleteAsync, delay);
        }

        protected virtual void Complete()
        {
            // A power-up completed without ever being consumed ends as Wasted rather than
            // Completed.
            SetState(HasBeenConsumed ? PowerUpState.Completed : PowerUpState.Wasted);
        }

        private IEnumerator CompleteAsync(float delay)
        {
            yield return new WaitForGameSeconds(Session, delay);
            Complete();
            // Subclasses delay destruction by keeping IsReadyToBeDestroyed false; the check runs
            // once per frame.
            while (!IsReadyToBeDestroyed)
                yield return null;
            DestroyNow();
        }

        private void SetState(PowerUpState state)
        {
            var previousState = State;
            // Setting the current state again is ignored, so listeners see only actual
            // transitions.
            if (state == previousState) return;
            State = state;
            StateChanged.SafeInvoke(state, previousState);
        }

        public virtual void Activate(IStageSession session, IPowerUp powerUp)
        {
            Session = session;
            ObjectiveSession = session.CurrentObjective;
            Type = powerUp;
            SetState(PowerUpState.Pending);
        }

        public void DestroyNow()
        {
            // Repeated calls do nothing. An Active power-up is completed first, so listeners see
            // its final state before the object is destroyed.
            if (IsDestroyed) return;
            if (State == PowerUpState.Active) Complete();
            IsDestroyed = true;
            Object.Destroy(gameObject);
        }
    }
}
