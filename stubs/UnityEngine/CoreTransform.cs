// Stand-in for UnityEngine.Transform and RectTransform: the parent/child hierarchy with local and world
// position, rotation and scale; RectTransform holds its anchors and size (no layout is computed).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        [NonSerialized] internal readonly List<Transform> Children = new List<Transform>();
        [NonSerialized] private Transform _parent;

        public Vector3 localPosition { get; set; } = Vector3.zero;

        public Quaternion localRotation { get; set; } = Quaternion.identity;

        public Vector3 localScale { get; set; } = Vector3.one;

        public Transform parent
        {
            get => _parent;
            set => SetParent(value, true);
        }

        public Transform root => _parent == null ? this : _parent.root;

        public int childCount => Children.Count;

        public Vector3 position
        {
            get => _parent == null ? localPosition : _parent.TransformPoint(localPosition);
            set => localPosition = _parent == null ? value : _parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => _parent == null ? localRotation : _parent.rotation * localRotation;
            set => localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }

        public Vector3 lossyScale => _parent == null ? localScale : Vector3.Scale(_parent.lossyScale, localScale);

        public Vector3 right => rotation * Vector3.right;

        public Vector3 up => rotation * Vector3.up;

        public Vector3 forward => rotation * Vector3.forward;

        public Vector3 TransformPoint(Vector3 point)
        {
            var local = localPosition + localRotation * Vector3.Scale(localScale, point);
            return _parent == null ? local : _parent.TransformPoint(local);
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            var local = _parent == null ? point : _parent.InverseTransformPoint(point);
            var p = Quaternion.Inverse(localRotation) * (local - localPosition);
            return new Vector3(Div(p.x, localScale.x), Div(p.y, localScale.y), Div(p.z, localScale.z));
        }

        private static float Div(float a, float b) => b == 0f ? 0f : a / b;

        public void SetParent(Transform newParent) => SetParent(newParent, true);

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            if (newParent == _parent)
                return;
            var wasActive = gameObject.activeInHierarchy;
            var pos = position;
            var rot = rotation;
            var scale = lossyScale;
            _parent?.Children.Remove(this);
            _parent = newParent;
            if (newParent != null)
            {
                newParent.Children.Add(this);
                gameObject.SceneHandle = newParent.root.gameObject.SceneHandle;
            }
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                var ps = _parent == null ? Vector3.one : _parent.lossyScale;
                localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
            if (gameObject.activeInHierarchy != wasActive)
                Engine.ActiveChanged(gameObject, !wasActive);
        }

        public Transform GetChild(int index) => Children[index];

        public int GetSiblingIndex() => _parent == null ? 0 : _parent.Children.IndexOf(this);

        public void SetSiblingIndex(int index)
        {
            if (_parent == null)
                return;
            _parent.Children.Remove(this);
            _parent.Children.Insert(Math.Max(0, Math.Min(index, _parent.Children.Count)), this);
        }

        public void SetAsFirstSibling() => SetSiblingIndex(0);

        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        public Transform Find(string path)
        {
            var current = this;
            foreach (var part in path.Split('/'))
            {
                current = current.Children.FirstOrDefault(c => c.name == part);
                if (current == null)
                    return null;
            }
            return current;
        }

        public void Translate(float x, float y, float z, Space relativeTo = Space.Self)
        {
            var translation = new Vector3(x, y, z);
            position += relativeTo == Space.World ? translation : rotation * translation;
        }

        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            var dir = worldPosition - position;
            if (dir != Vector3.zero)
                rotation = Quaternion.LookRotation(dir, worldUp);
        }

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            var turn = Quaternion.AngleAxis(angle, axis);
            position = point + turn * (position - point);
            rotation = turn * rotation;
        }

        /// <summary>
        /// This stub iterates a copy of the child list, so children added, removed or reordered
        /// during the loop don't change this pass. Unity's enumerator reads the live children by
        /// index.
        /// </summary>
        public IEnumerator GetEnumerator() => Children.ToList().GetEnumerator();
    }

    public enum Space
    {
        World,
        Self
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);

        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);

        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);

        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

        /// <summary>
        /// In this stub this is just the x and y of localPosition. In Unity it is the pivot's
        /// offset from the anchor reference point, which depends on the anchors, the pivot and the
        /// parent's size.
        /// </summary>
        public Vector2 anchoredPosition
        {
            get => new Vector2(localPosition.x, localPosition.y);
            set => localPosition = new Vector3(value.x, value.y, localPosition.z);
        }

        /// <summary>
        /// The rect always has the size of sizeDelta, placed by the pivot: pivot (0.5, 0.5) with
        /// size (100, 100) gives x and y from -50 to 50. Unity derives the size from sizeDelta plus
        /// the anchored span of the parent.
        /// </summary>
        public Rect rect => new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);

        public void ForceUpdateRectTransforms()
        {
        }

        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            var r = rect;
            fourCornersArray[0] = TransformPoint(new Vector3(r.xMin, r.yMin, 0f));
            fourCornersArray[1] = TransformPoint(new Vector3(r.xMin, r.yMax, 0f));
            fourCornersArray[2] = TransformPoint(new Vector3(r.xMax, r.yMax, 0f));
            fourCornersArray[3] = TransformPoint(new Vector3(r.xMax, r.yMin, 0f));
        }
    }
}
