/*
 * A pickup that, after Setup, runs on the game manager's session update and is collected when its
 * renderer bounds intersect the lift's bounds. If it is not collected, it expires after its expiry
 * time. Collection calls OnCollected, raises PickupCollected and destroys the object. Expiry
 * raises PickupExpired and destroys it. DestroyObject runs only once and unsubscribes from
 * updates. Setup has to come first because it wires up the game manager and session that the other
 * members use.
 */
using System;
using System.Collections;
using Fox;
using Fox.Extensions;
using JetBrains.Annotations;
using Valdaro.Core;
using UnityEngine;

namespace Valdaro.Gameplay
{
    public class GenericPickupItem<TPickupType, TPickupEventDataType> : NorreVio
        where TPickupType : IPickupBase where TPickupEventDataType : IPickupEventData, new()
    {
        [UsedImplicitly, SerializeField]
        protected Renderer _renderer;

        private TPickupType _pickup;

        public TPickupType Pickup => _pickup;
        /// <summary>
        /// Measured on session time; it turns negative once the expiry moment has passed.
        /// </summary>
        public float RemainingTime => _expiresAt - _session.ElapsedTime;
        
        public event Action<TPickupType, TPickupEventDataType> PickupCollected;
        public event Action<TPickupType> PickupExpired;

        private Services.IGameManager _gameManager;
        private IStageSession _session;
        
        private float _expiresAt;
        
        private bool _isDestroyed;
        private bool _triggered;

        public void Expire()
        {
            PickupExpired.SafeInvoke(_pickup);
            DestroyObject();
        }

        private void SessionUpdate(IStageSession session, float deltaTime)
        {
            // Visual updates keep running even after triggering, until the object unsubscribes.
            VisualUpdate(session, deltaTime);
            
            if (_triggered)
            {
                return;
            }

            if(!_renderer.bounds.Intersects(session.Lift.Bounds))
            {
                return;
            }

            Trigger();
        }

        private void Trigger()
        {
            // This guard means Consume runs at most once.
            if (_triggered)
            {
                return;
            }

            _triggered = true;
            Consume(new TPickupEventDataType());
        }

        protected virtual void VisualUpdate(IStageSession session, float deltaTime)
        {
        }

        /// <summary>
        /// Overrides can change what happens on collection; the base version raises the event and
        /// destroys the object immediately.
        /// </summary>
        protected virtual void Consume(TPickupEventDataType eventData)
        {
            RaiseCollectedEvent(eventData);
            DestroyObject();
        }

        protected void UnsuscribeFromUpdate()
        {
            _gameManager.SessionUpdate -= SessionUpdate;
        }

        protected void DestroyObject()
        {
            if (_isDestroyed)
            {
                return;
            }

            _isDestroyed = true;
            UnsuscribeFromUpdate();
                
            // The game object is destroyed after a 0.03 s delay.
            Destroy(gameObject, 0.03f);
        }
       
        public virtual void Setup(TPickupType pickup)
        {
            _gameManager = this.GetGameManager();
            _gameManager.SessionUpdate += SessionUpdate;

            _session = _gameManager.StageSession;
            
            _expiresAt = _session.ElapsedTime + pickup.ExpiryInSeconds;
            _pickup = pickup;

            // An expiry of zero or less starts no timer, so the pickup stays until it is collected
            // or Expire is called.
            if (pickup.ExpiryInSeconds > 0)
            {
                this.StartCoroutine(ExpireAsync, _pickup.ExpiryInSeconds);
            }
        }

        private IEnumerator ExpireAsync(int expiry)
        {
            yield return new WaitForGameSeconds(_gameManager.StageSession, expiry);
            Expire();
        }

        protected virtual void OnCollected(TPickupType pickup, TPickupEventDataType eventData)
        {
        }

        protected void RaiseCollectedEvent(TPickupEventDataType eventData)
        {
            OnCollected(_pickup, eventData);
            PickupCollected.SafeInvoke(_pickup, eventData);
        }
        
        [UsedImplicitly]
        protected virtual void OnDestroy()
        {
            // _gameManager is null if Setup was never called, in which case there is nothing to
            // unsubscribe.
            if (_gameManager != null)
            {
                _gameManager.SessionUpdate -= SessionUpdate;
            }
        }
    }
}
