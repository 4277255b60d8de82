// Stand-in for DOTween's Tween, Tweener and Sequence (DG.Tweening): a tween counts its delay, then
// advances with game time each frame (TweenManager), eases, loops (Restart, Yoyo, Incremental),
// applies its value and fires its callbacks; a Sequence places nested tweens on a timeline.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using DG.Tweening.Core.Easing;
using UnityEngine;

namespace DG.Tweening
{
    public abstract class Tween
    {
        internal const float DefaultOvershoot = 1.70158f;

        internal bool active = true;
        internal bool isPlaying = true;
        internal bool isSequenced;
        internal bool isIndependentUpdate;
        internal bool autoKill = true;
        internal object target;

        internal float duration;
        internal int loops = 1;
        internal LoopType loopType = LoopType.Restart;
        internal Ease easeType = Ease.OutQuad;
        internal AnimationCurve easeCurve;
        internal float delay;
        internal bool isRelative;

        // Set at the first update: from then on delay, loops and relative/from settings are fixed.
        internal bool creationLocked;
        internal bool started;
        private float _delayElapsed;
        private bool _delayDone;
        private bool _playFired;
        private float _elapsed;
        private int _completedLoops;
        private bool _completeFired;
        private int _restartVersion;

        internal TweenCallback onStart;
        internal TweenCallback onPlay;
        internal TweenCallback onUpdate;
        internal TweenCallback onStepComplete;
        internal TweenCallback onComplete;

        internal Tween()
        {
            TweenManager.Add(this);
        }

        /// <summary>Stops the tween for good; with complete it first jumps to its end.</summary>
        public void Kill(bool complete = false)
        {
            if (!active)
            {
                return;
            }
            if (complete)
            {
                Complete();
            }
            MarkKilled();
        }

        internal virtual void MarkKilled()
        {
            active = false;
        }

        internal bool IsTargetDestroyed()
        {
            return target is UnityEngine.Object unityObject && unityObject == null;
        }

        // Reads the start values when the tween starts (after its delay).
        internal abstract void Startup();

        // Applies the tween at fraction (0..1) of loop loopIndex.
        internal abstract void Apply(int loopIndex, float fraction, bool forward);

        internal abstract void RewindToStart();

        internal float EaseFraction(float fraction)
        {
            if (easeCurve != null)
            {
                return easeCurve.Evaluate(fraction);
            }
            return EaseManager.Evaluate(easeType, null, fraction, 1f, DefaultOvershoot, 0f);
        }

        internal float LoopFraction(int loopIndex, float fraction)
        {
            return loopType == LoopType.Yoyo && loopIndex % 2 == 1 ? 1f - fraction : fraction;
        }

        private void StartIfNeeded()
        {
            if (started)
            {
                return;
            }
            started = true;
            creationLocked = true;
            Startup();
            onStart?.Invoke();
        }

        // One frame of a tween that is not inside a Sequence.
        internal void Update(float deltaTime)
        {
            if (!active || !isPlaying)
            {
                return;
            }
            if (IsTargetDestroyed())
            {
                MarkKilled();
                return;
            }
            creationLocked = true;
            if (!_delayDone)
            {
                _delayElapsed += deltaTime;
                if (_delayElapsed < delay)
                {
                    return;
                }
                deltaTime = _delayElapsed - delay;
                _delayDone = true;
            }
            StartIfNeeded();
            if (!active)
            {
                return;
            }
            if (!_playFired)
            {
                _playFired = true;
                onPlay?.Invoke();
                if (!active || !isPlaying)
                {
                    return;
                }
            }
            _elapsed += deltaTime;
            GotoElapsed();
        }

        private void GotoElapsed()
        {
            int version = _restartVersion;
            bool infinite = loops < 0;
            bool done;
            int loopIndex;
            float fraction;
            if (duration <= 0f)
            {
                done = true;
                loopIndex = infinite ? 0 : loops - 1;
                fraction = 1f;
            }
            else
            {
                done = !infinite && _elapsed >= duration * loops;
                loopIndex = done ? loops - 1 : (int)(_elapsed / duration);
                fraction = done ? 1f : (_elapsed - loopIndex * duration) / duration;
            }

            Apply(loopIndex, fraction, true);
            onUpdate?.Invoke();
            while (active && version == _restartVersion && _completedLoops < loopIndex)
            {
                _completedLoops++;
                onStepComplete?.Invoke();
            }
            if (!done || !active || version != _restartVersion)
            {
                return;
            }
            _completedLoops = loopIndex + 1;
            onStepComplete?.Invoke();
            if (!active || version != _restartVersion)
            {
                return;
            }
            onComplete?.Invoke();
            // A Restart from inside OnComplete keeps the tween alive.
            if (active && version == _restartVersion)
            {
                isPlaying = false;
                if (autoKill)
                {
                    MarkKilled();
                }
            }
        }

        // Moves a nested tween to time (after its start) on its Sequence's timeline.
        internal void GotoNested(float time, bool forward)
        {
            if (!active)
            {
                return;
            }
            if (IsTargetDestroyed())
            {
                active = false;
                return;
            }
            if (!started)
            {
                if (!forward)
                {
                    return;
                }
                StartIfNeeded();
                onPlay?.Invoke();
            }
            int nestedLoops = loops < 0 ? 1 : loops;
            float full = duration * nestedLoops;
            int loopIndex;
            float fraction;
            if (duration <= 0f)
            {
                loopIndex = forward ? nestedLoops - 1 : 0;
                fraction = forward ? 1f : 0f;
            }
            else if (time >= full)
            {
                loopIndex = nestedLoops - 1;
                fraction = 1f;
            }
            else
            {
                time = Math.Max(0f, time);
                loopIndex = (int)(time / duration);
                fraction = (time - loopIndex * duration) / duration;
            }

            Apply(loopIndex, fraction, forward);
            onUpdate?.Invoke();
            if (!forward)
            {
                _completedLoops = loopIndex;
                _completeFired = false;
                return;
            }
            while (active && _completedLoops < loopIndex)
            {
                _completedLoops++;
                onStepComplete?.Invoke();
            }
            if (time >= full && !_completeFired)
            {
                _completeFired = true;
                _completedLoops = nestedLoops;
                onStepComplete?.Invoke();
                onComplete?.Invoke();
            }
        }

        internal float NestedSpan => duration * (loops < 0 ? 1 : loops);

        internal void Complete()
        {
            if (!active)
            {
                return;
            }
            creationLocked = true;
            _delayDone = true;
            StartIfNeeded();
            if (!active)
            {
                return;
            }
            // With infinite loops, this stub applies the end of the current loop, fires OnComplete
            // and kills the tween. DOTween's Complete has no effect on a tween with infinite
            // loops.
            if (loops < 0)
            {
                Apply(_completedLoops, 1f, true);
                onUpdate?.Invoke();
                onComplete?.Invoke();
                MarkKilled();
                return;
            }
            _elapsed = duration * loops;
            GotoElapsed();
        }

        internal void DoPause()
        {
            isPlaying = false;
        }

        internal void DoPlay()
        {
            if (!active || isPlaying)
            {
                return;
            }
            isPlaying = true;
            _playFired = false;
        }

        internal void DoRewind()
        {
            if (!active)
            {
                return;
            }
            if (started)
            {
                RewindToStart();
            }
            _elapsed = 0f;
            _completedLoops = 0;
            _completeFired = false;
            _delayElapsed = 0f;
            _delayDone = false;
            _playFired = false;
            isPlaying = false;
            _restartVersion++;
        }

        internal void DoRestart()
        {
            if (!active)
            {
                return;
            }
            DoRewind();
            isPlaying = true;
        }
    }

    public abstract class Tweener : Tween
    {
        internal override void Apply(int loopIndex, float fraction, bool forward)
        {
            float eased = EaseFraction(LoopFraction(loopIndex, fraction));
            ApplyEased(loopIndex, eased);
        }

        internal override void RewindToStart()
        {
            ApplyEased(0, 0f);
        }

        internal abstract void ApplyEased(int loopIndex, float eased);

        // Makes the tween run from its end value (or current value plus it) back to the current value.
        internal virtual void SetFrom(bool relative)
        {
            throw new NotSupportedException("From is not supported on this tween");
        }
    }

    public sealed class Sequence : Tween
    {
        private sealed class Entry
        {
            public Tween Tween;
            public float Start;
            public float End;
        }

        private readonly List<Entry> _entries = new List<Entry>();
        private float _lastInsertTime;
        private float _position;
        private int _loopIndex;

        internal Sequence()
        {
            easeType = Ease.Linear;
        }

        internal bool CanAdd(Tween tween)
        {
            return active && !creationLocked && tween != null && tween.active && !tween.isSequenced && tween != this;
        }

        internal void Add(Tween tween, float time)
        {
            tween.isSequenced = true;
            tween.isPlaying = true;
            float start = time + tween.delay;
            tween.delay = 0f;
            var entry = new Entry { Tween = tween, Start = start, End = start + tween.NestedSpan };
            _entries.Add(entry);
            _lastInsertTime = time;
            duration = Math.Max(duration, entry.End);
        }

        internal void AddInterval(float interval)
        {
            _lastInsertTime = duration;
            duration += interval;
        }

        internal float LastInsertTime => _lastInsertTime;

        internal override void MarkKilled()
        {
            base.MarkKilled();
            foreach (var entry in _entries)
            {
                entry.Tween.MarkKilled();
            }
        }

        internal override void Startup()
        {
        }

        internal override void Apply(int loopIndex, float fraction, bool forward)
        {
            float target = EaseFraction(LoopFraction(loopIndex, fraction)) * duration;
            if (!forward)
            {
                Render(_position, target);
                _position = target;
                _loopIndex = loopIndex;
                return;
            }
            while (_loopIndex < loopIndex && active)
            {
                bool yoyo = loopType == LoopType.Yoyo;
                float loopEnd = yoyo && _loopIndex % 2 == 1 ? 0f : duration;
                Render(_position, loopEnd);
                _loopIndex++;
                if (yoyo)
                {
                    _position = loopEnd;
                }
                else
                {
                    Render(loopEnd, 0f);
                    _position = 0f;
                }
            }
            Render(_position, target);
            _position = target;
        }

        internal override void RewindToStart()
        {
            Render(_position, 0f);
            _position = 0f;
            _loopIndex = 0;
        }

        // Brings the nested tweens from timeline position from to position to, in time order.
        private void Render(float from, float to)
        {
            if (to >= from)
            {
                for (int i = 0; i < _entries.Count && active; i++)
                {
                    var entry = _entries[i];
                    if (entry.Start <= to && entry.End >= from)
                    {
                        entry.Tween.GotoNested(to - entry.Start, true);
                    }
                }
            }
            else
            {
                for (int i = _entries.Count - 1; i >= 0 && active; i--)
                {
                    var entry = _entries[i];
                    if (entry.Start <= from && entry.End >= to)
                    {
                        entry.Tween.GotoNested(to - entry.Start, false);
                    }
                }
            }
        }
    }
}
