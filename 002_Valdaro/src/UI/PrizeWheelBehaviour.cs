/*
 * Spins a physics-driven wheel of eight prize slots and reports the slot under the needle once the
 * wheel stops. Start lays out a prize transform for each slot. Spin holds the Rigidbody2D at a
 * fixed angular velocity for a random time, and then FixedUpdate lets rising drag slow it while
 * checking each step for rest. Collisions raise NeedleTicked, and the resting slot is raised
 * through SpinFinished as its gift.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fox;
using Fox.Extensions;
using JetBrains.Annotations;
using Valdaro.Gameplay;
using Valdaro.Core;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Valdaro.UI {
public class PrizeWheelBehaviour : NorreVio {
    [UsedImplicitly, SerializeField] private Transform _needleTransform;
    [UsedImplicitly, SerializeField] private List<LiftPrize> _prizeSprites;
    [UsedImplicitly, SerializeField] private Transform _coinPrize;
    private const int AngularVelocity = 400;
    private const string PrizeName = "PrizeWheelSlot";
    private Rigidbody2D _rb;
    /// <summary>
    /// Set by each Spin and cleared when the result is reported, so SpinFinished fires once per
    /// spin.
    /// </summary>
    private bool _isSpinning;

    private bool _isEngineOn;
    private bool _checking;
    private float _initialRotation;

    public event Action<IGift> SpinFinished;

    public event Action NeedleTicked;

    public void Spin() {
      ApplySpeed();
    }

    [UsedImplicitly]
    private void Start() {
      _rb = GetComponent<Rigidbody2D>();
      this.GetGameManager();
      // Slot i uses gift id PrizeWheelSlot plus i. An unclaimable slot gets a coin clone, and any
      // other slot uses its single matching inspector entry.
      for (var i = 0; i < 8; i++) {
        var gift = ContentManager.Gifts.GetItemById(PrizeName + i);
        Transform prizeTransform;
        if (this.GetGameManager().GetActualLiftToClaim(gift) == null) {
          prizeTransform = Instantiate(_coinPrize, _coinPrize.parent);
        }
        else {
          prizeTransform = _prizeSprites.Single(p => p.GiftId == gift.Id).Transform;
        }

        prizeTransform.localRotation = Quaternion.Euler(0, 0, 270); // 270 means point 90 outside of the wheel
        prizeTransform.localPosition = new Vector3(4, 0, prizeTransform.localPosition.z);
        // 22.5 = I'm looking at where the position of the reward pin
        prizeTransform.RotateAround(prizeTransform.parent.position, Vector3.forward, 22.5f + (45 * i));
      }
    }

    [UsedImplicitly]
    private void OnCollisionEnter2D(Collision2D col) {
      NeedleTicked?.Invoke();
    }

    [UsedImplicitly]
    private void FixedUpdate() {
      if (_isEngineOn) {
        // constant angular velocity
        _rb.angularVelocity = AngularVelocity;
      }

      CheckIfFinished();
      // Drag is 5·(speed/400 − 1)^20: 0 at 400, about 0.000005 at 200 and 5 at rest, so braking
      // only bites near the end.
      _rb.angularDrag = Mathf.Pow(Mathf.Abs(_rb.angularVelocity) / AngularVelocity - 1, 20f) * 5f;
    }

    private void ApplySpeed() {
      _isSpinning = true;
      _isEngineOn = true;
      Delay(Random.Range(1.8f, 3.6f), () => { _isEngineOn = false; });
    }

    private void CheckIfFinished() {
      if (_rb.angularVelocity > -1f && _rb.angularVelocity < 1f) {
        var eulerAngles = _needleTransform.rotation.eulerAngles;
        var rot = eulerAngles.z;
        if (rot < 0) { // we want positves only (so I know everything about this system
          // all entering "positives only" will translates into 359 being 1 degree to the right
          rot += 360;
        }

        // While the wheel is nearly still, a needle angle between 310 and 326 gets an impulse that
        // moves the wheel off that band.
        if (rot > 314 && rot < 326) {
          _rb.AddTorque(-45, ForceMode2D.Impulse);
          return;
        }

        if (rot > 310 && rot <= 314) {
          _rb.AddTorque(45, ForceMode2D.Impulse);
          return;
        }

        if (_isSpinning && Mathf.Approximately(_rb.angularVelocity, 0)) {
          _isSpinning = false;

          var a = transform.rotation.eulerAngles.z + 270; // the first prize line is top down
          //"normalize" angle to between 0 and 360
          a = (720 - a) % 360; // see prev comment
          // Example: a wheel z of 0 gives a = 270, then (720 − 270) % 360 = 90, and 90 / 45 picks
          // PrizeWheelSlot2.
          var gift = ContentManager.Gifts.GetItemById(PrizeName + (int)(a / 45));
          SpinFinished?.Invoke(gift);

        }
      }
    }


    [Serializable]
    public class LiftPrize {
      [GiftId] public string GiftId;
      public Transform Transform;
    }
}
}
