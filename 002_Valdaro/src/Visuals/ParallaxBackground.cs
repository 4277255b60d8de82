using System;
using System.Collections.Generic;
using DG.Tweening;
using JetBrains.Annotations;
using UnityEngine;

namespace Valdaro.Visuals
{
    /// <summary>
    /// Moves its layers by a share of the attached transform's vertical movement, so that far layers
    /// drift at another pace than the stage. Reset brings the layers back to where they started.
    /// </summary>
    public class ParallaxBackground : MonoBehaviour
    {
        [Serializable]
        public class Layer
        {
            public Transform Transform;

            /// <summary>
            /// Share of the attached transform's movement, e.g. 0.5 moves the layer half as far.
            /// </summary>
            public float Factor;
        }

        [UsedImplicitly, SerializeField]
        private List<Layer> _layers = new List<Layer>();

        private Transform _target;
        private float _direction = 1f;
        private float _lastTargetY;
        private float[] _startY;

        [UsedImplicitly]
        private void Awake()
        {
            StoreStartPositions();
        }

        /// <summary>
        /// Follows target from now on. invert is for a target that moves the stage itself rather than
        /// the view (e.g. the scrolling animation root), so the layers move against it.
        /// </summary>
        public void Attach(Transform target, bool invert)
        {
            _target = target;
            _direction = invert ? -1f : 1f;
            _lastTargetY = target.position.y;
        }

        /// <summary>
        /// Moves the layers back to their start over duration seconds, at once for 0.
        /// </summary>
        public void Reset(float duration)
        {
            StoreStartPositions();

            for (int i = 0; i < _layers.Count; i++)
            {
                Transform layer = _layers[i].Transform;
                layer.DOKill();

                if (duration <= 0f)
                {
                    Vector3 position = layer.localPosition;
                    position.y = _startY[i];
                    layer.localPosition = position;
                }
                else
                {
                    layer.DOLocalMoveY(_startY[i], duration);
                }
            }

            if (_target != null)
            {
                _lastTargetY = _target.position.y;
            }
        }

        [UsedImplicitly]
        private void LateUpdate()
        {
            if (_target == null)
            {
                return;
            }

            float delta = _target.position.y - _lastTargetY;
            _lastTargetY = _target.position.y;

            if (delta == 0f)
            {
                return;
            }

            foreach (Layer layer in _layers)
            {
                layer.Transform.localPosition += new Vector3(0f, delta * layer.Factor * _direction, 0f);
            }
        }

        private void StoreStartPositions()
        {
            if (_startY != null && _startY.Length == _layers.Count)
            {
                return;
            }

            _startY = new float[_layers.Count];
            for (int i = 0; i < _layers.Count; i++)
            {
                _startY[i] = _layers[i].Transform.localPosition.y;
            }
        }
    }
}
