/*
 * Drags a row of items sideways with the mouse, lets it coast under drag, then snaps the row so
 * the nearest item sits on the starting x. Setup records the start position, the items and two
 * callbacks, and can jump to an initial item through SelectItem. Update runs only while the
 * component is enabled, which Start prevents and Resume allows, and it reads _startPos, so Setup
 * must come first. Each frame Update turns mouse movement into velocity, moves and clamps the
 * root, and finds the nearest item. It then tweens the highlight onto that item and reports the
 * change. Once the speed falls below the threshold with the button released, it tweens the row
 * into place and SettledOnItem reports the item. Pause and Resume freeze and restart all tweens,
 * while Disable kills them and forgets the items.
 */
using System;
using System.Linq;
using Fox;
using Fox.Extensions;
using Fox.UI;
using JetBrains.Annotations;
using UnityEngine;
using DG.Tweening;

namespace Valdaro.UI
{
    public class ItemScroller<T> : NorreVio where T : IScrollableItem
    {
        /// <summary>
        /// Converts mouse movement in pixels into root movement per frame after dividing by 100;
        /// with 1, a 50-pixel drag in one frame gives a velocity of 0.5.
        /// </summary>
        [UsedImplicitly][SerializeField] private float _speed = 1f;
        /// <summary>
        /// Each frame the velocity is multiplied by (_drag / 100) raised to the frame time, which
        /// keeps the decay independent of frame rate. With 0.5 the velocity keeps 0.005 of itself
        /// per second, about 0.92 per frame at 60 frames per second.
        /// </summary>
        [UsedImplicitly][SerializeField] private float _drag = 0.5f;
        /// <summary>
        /// Horizontal speed below which coasting counts as stopped and snapping starts.
        /// </summary>
        [UsedImplicitly][SerializeField] private float _stopSpeedThreshold = 0.035f;
        [UsedImplicitly][SerializeField] private Transform _scrollRoot;
        [UsedImplicitly][SerializeField] private TweenSetup _highlightMoveTweenSetup;
        [UsedImplicitly][SerializeField] private TweenSetup _highlightScaleTweenSetup;
        [UsedImplicitly][SerializeField] private TweenSetup _itemSelectionTweenSetup;   
        [UsedImplicitly][SerializeField] private TweenSetup _snappingTweenSetup;
        
        public float Speed
        {
            get => _speed;
            set => _speed = value;
        }

        /// <summary>
        /// The item nearest the start x, as found by the last Update; it is default until the first
        /// scan, so no snap can happen earlier.
        /// </summary>
        private T _currentObject;
        private Vector3 _delta = Vector3.zero;
        private T[] _items;
        private Vector3 _velocity;
        private Vector3 _lastPos = Vector3.zero;
        /// <summary>
        /// Set when a snap tween starts; it halts movement and highlighting until the mouse is
        /// pressed again or the component is disabled.
        /// </summary>
        private bool _stopped;
        /// <summary>
        /// Lowest allowed root x, the negative local x of the last item; with the last item at
        /// local x 4, the root is clamped between -4 and 0.
        /// </summary>
        private float _minPosLimit;
        /// <summary>
        /// Null until the first Setup; after that its x is the point that items are centered on.
        /// </summary>
        private Vector3? _startPos;
        /// <summary>
        /// The item highlighted last; comparing against it lets the highlight tweens run only when
        /// the nearest item changes.
        /// </summary>
        private T _lastObject;
        /// <summary>
        /// The item reported by the last settle, so repeated snaps onto the same item raise the
        /// settled callback only once.
        /// </summary>
        private T _lastSettledObject;
        private Action<T> _changeCallback;
        private float _zStartPos;
        private float _yStartPos;
        /// <summary>
        /// True while SelectItem's tween runs; Update does nothing meanwhile, so drag and snap
        /// logic cannot fight that tween.
        /// </summary>
        private bool _isMovingToCurrent;
        private Action<T> _settledCallback;
        /// <summary>
        /// An endless bobbing sequence on the highlighted item; it is replaced on each highlight
        /// change and killed in OnDisable.
        /// </summary>
        private Sequence _hoverLoop;

        [UsedImplicitly]
        private void Start()
        {
            // Keeps Update from running before Setup has set _startPos and the items; Resume turns
            // it back on.
            enabled = false;
        }

        public void Setup([NotNull] System.Collections.Generic.IEnumerable<T> items, 
            T currentItem = default, [CanBeNull] Action<T> changeCallback = null, [CanBeNull] Action<T> settledCallback = null)
        {
            // The first call stores the root's full position; later calls keep that x and take the
            // current y and z, so the centering point never drifts sideways between setups.
            _startPos = _startPos == null
                ? _scrollRoot.position
                : new Vector3(_startPos.Value.x, _scrollRoot.position.y, _scrollRoot.position.z);

            _items = items.ToArray();
            // Treats the last item as the furthest along x and needs at least one item.
            _minPosLimit = -_items[_items.Length - 1].Transform.localPosition.x;
            _zStartPos = _items[0].Transform.localPosition.z;
            _yStartPos = _items[0].Transform.localPosition.y;
            _changeCallback = changeCallback;
            _settledCallback = settledCallback;
            // Compared with null, so when no item is given the row stays where it is.
            if (currentItem != null)
            {
                SelectItem(currentItem);
            }
        }

        public void SelectItem(T item)
        {
            Vector3 startPos = _startPos.Value;
            // The distance the root must move for the item to land on the start x; with start x 0
            // and the item at x 2.5, the root moves by -2.5.
            float xDist = (startPos.x - item.Transform.position.x);
            float destination = _scrollRoot.position.x + xDist;
            float duration = _itemSelectionTweenSetup.Duration;
            
            //Animate center container 
            if (duration > 0)
            {
                // A positive duration animates the move and blocks Update until OnComplete clears
                // the flag; zero or less places the root at once.
                _isMovingToCurrent = true;
                    
                _scrollRoot.DOLocalMoveX(destination, duration)
                    .OnComplete(() => _isMovingToCurrent = false)
                    .ApplySettings(_itemSelectionTweenSetup);

                return;
            }
            
            _scrollRoot.position = new Vector3(destination, startPos.y, startPos.z);
        }

        public void Disable()
        {
            if (_items == null)
                return;

            // Clearing both keeps a later Setup from treating a stale item as already highlighted.
            _currentObject = default;
            _lastObject = default;

            enabled = false;

            foreach (var item in _items)
            {
                item.Transform.DOKill();
            }

            // With _items null, Pause, Resume and a second Disable return immediately until Setup
            // runs again.
            _items = null;

            // Killing a DOTween tween this way does not run its OnComplete, so the flag is reset
            // by hand.
            _scrollRoot.DOKill();
            _isMovingToCurrent = false;
        }

        public void Pause()
        {
            if (_items == null)
                return;

            // Unlike Disable, this keeps the items and position, so Resume continues where the row
            // stopped.
            enabled = false;

            foreach (var item in _items)
            {
                item.Transform.DOPause();
            }

            _scrollRoot.DOPause();
        }

        public void Resume()
        {
            if (_items == null)
                return;

            enabled = true;

            foreach (var item in _items)
            {
                item.Transform.DOPlay();
            }

            _scrollRoot.DOPlay();
        }

        [UsedImplicitly]
        private void OnDisable()
        {
            // Lets a fresh enable move and snap again instead of staying frozen by an earlier
            // snap.
            _stopped = false;

            _hoverLoop?.Kill();
        }

        [UsedImplicitly]
        private void Update()
        {
            
            if (_isMovingToCurrent)
                return;
            
            // The held state, true on every frame the button is down, unlike the press check
            // below.
            var mouseClicked = Input.GetMouseButton(0);
            
            
            var startPos = _startPos.Value;
            
            // Item centering
            // Check if speed is under threshold and we don't hold down the mouse
            if (_currentObject != null 
                && !_stopped 
                && !mouseClicked 
                && Mathf.Abs(_velocity.x) < _stopSpeedThreshold)
            {
                // The flag is set before the tween starts so this block runs once per stop; a new
                // press clears it.
                _stopped = true;

                float targetDiff = startPos.x - _currentObject.Transform.position.x;
                float destination = _scrollRoot.position.x + targetDiff;
                _scrollRoot.DOLocalMoveX(destination, _snappingTweenSetup.Duration)
                    .ApplySettings(_snappingTweenSetup)
                    .OnComplete(SettledOnItem);
            }
            
            // A fresh press clears the stop and resets the reference point so the first delta is
            // zero. It also kills any running snap tween, so the row can be grabbed mid-snap.
            if (Input.GetMouseButtonDown(0))
            {
                _stopped = false;
                _lastPos = Input.mousePosition;
                _scrollRoot.DOKill();
            }

            // Calculate velocity
            if (mouseClicked)
            {
                _delta = Input.mousePosition - _lastPos;
                // Velocity is the last frame's mouse movement scaled down; releasing the button
                // keeps that value for coasting.
                _velocity = _delta * (_speed / 100f);
                _lastPos = Input.mousePosition;
            }

            // After a snap has begun, the root is left to the tween.
            if (_stopped)
                return;

            // Apply velocity
            _scrollRoot.Translate(_velocity.x, 0, 0);

            // Limiting position
            _scrollRoot.position = new Vector3(Mathf.Clamp(_scrollRoot.position.x, _minPosLimit, 0f),
                _scrollRoot.position.y,
                startPos.z);

            // Drag            
            _velocity *= Mathf.Pow(_drag / 100.0f, Time.deltaTime);
            
            // Hightlight current object
            T current = _items[0];
            // Walks the items in order and stops at the first one that is further from the start x
            // than the one before. This assumes item x positions rise or fall steadily along the
            // array; with distances 3, 1, 2 it picks the second item.
            float lastDiff = float.MaxValue;

            foreach (var item in _items)
            {
                float diff = Mathf.Abs(startPos.x - item.Transform.position.x);

                if (diff >= lastDiff)
                    break;

                current = item;
                lastDiff = diff;
            }

            _currentObject = current;

            // Highlight tweens and the change callback run only when the nearest item changes.
            if (_currentObject.Equals(_lastObject))
                return;

            // The previous item returns to its default scale and its starting y and z.
            if (_lastObject != null)
            {
                _lastObject.Transform.DOScale(_lastObject.DefaultScale, _highlightScaleTweenSetup.Duration)
                    .ApplySettings(_highlightScaleTweenSetup);
                _lastObject.Transform.DOLocalMoveZ(_zStartPos, _highlightMoveTweenSetup.Duration)
                    .ApplySettings(_highlightMoveTweenSetup);
                _lastObject.Transform.DOLocalMoveY(_yStartPos, _highlightMoveTweenSetup.Duration)
                    .ApplySettings(_highlightMoveTweenSetup);
            }

            // The new item scales by the scale setup's FloatValue and moves toward negative z by
            // the move setup's FloatValue; a FloatValue of 1.2 enlarges it by 20 percent.
            var startScale = _currentObject.DefaultScale * _highlightScaleTweenSetup.FloatValue;
            _currentObject.Transform.DOScale(startScale, _highlightScaleTweenSetup.Duration)
                .ApplySettings(_highlightScaleTweenSetup);
            _currentObject.Transform.DOLocalMoveZ(_zStartPos - _highlightMoveTweenSetup.FloatValue, _highlightMoveTweenSetup.Duration)
                .ApplySettings(_highlightMoveTweenSetup);
            
            _hoverLoop?.Kill();
            _hoverLoop = DOTween.Sequence();
        
            // Loops forever: the item rises 0.02 in 0.5 s, drops to 0.02 below rest in 1 s, then
            // returns to rest in 0.5 s, for two seconds per cycle.
            _hoverLoop.SetLoops(-1, LoopType.Restart);
            _hoverLoop.Append(_currentObject.Transform.DOLocalMoveY(_yStartPos + 0.02f, 0.5f).SetEase(Ease.OutSine));
            _hoverLoop.Append(_currentObject.Transform.DOLocalMoveY(_yStartPos - 0.02f, 1f).SetEase(Ease.InOutSine));
            _hoverLoop.Append(_currentObject.Transform.DOLocalMoveY(_yStartPos , 0.5f).SetEase(Ease.InSine)); 


            _lastObject = _currentObject;
            _changeCallback.SafeInvoke(_currentObject);
        }

        private void SettledOnItem()
        {
            // The snap tween can finish on the same item many times, but only a settle on a
            // different item from last time reaches the callback.
            if (!_currentObject.Equals(_lastSettledObject))
            {
                _settledCallback.SafeInvoke(_currentObject);
            }

            _lastSettledObject = _currentObject;
        }
    }
}
