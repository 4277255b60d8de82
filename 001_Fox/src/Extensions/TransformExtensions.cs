/*
 * Extension methods on Transform for resetting the local pose, placing objects at viewport
 * positions, converting points between spaces, comparing forward directions, destroying children
 * and searching the hierarchy by name. Each one works directly on Unity's Transform and Camera
 * APIs and keeps no state between calls.
 */
using UnityEngine;
namespace Fox.Extensions
{
    public static class TransformExtensions
    {
        /// <summary>
        /// Zeroes local position and rotation; scale is set to one only when asked.
        /// </summary>
        public static void ResetLocal(this Transform tr, bool resetScale = false)
        {
            tr.localPosition = Vector3.zero;
            tr.localRotation = Quaternion.identity;
            if (resetScale)
            {
                tr.localScale   = new Vector3(1, 1, 1);
            }
        }

        public static void PlaceInScreenSpace(this Transform tr, float x, float y, Camera cam)
        {
            PlaceInScreenSpace(tr, new Vector2(x, y), cam);
        }

        /// <summary>
        /// Keeps the object's distance from the camera along world z and moves it to that viewport
        /// point, where 0,0 is bottom-left and 1,1 top-right; 0.5,0.5 centres it.
        /// </summary>
        public static void PlaceInScreenSpace(this Transform tr, Vector2 pos, Camera cam)
        {
            var dist = tr.position.z - cam.transform.position.z;
            tr.position = cam.ViewportToWorldPoint(new Vector3(pos.x, pos.y, dist));
        }

        public static Vector3 GetScreenSpacePosition(this Transform tr, Vector2 pos, Camera cam)
        {
            var dist = tr.position.z - cam.transform.position.z;
            return cam.ViewportToWorldPoint(new Vector3(pos.x, pos.y, dist));
        }

        /// <summary>
        /// Parents the pivot to the target for a moment and scales the target. It then moves the
        /// target back by however far the pivot moved, so the pivot stays fixed in world space. The
        /// pivot's old parent is restored afterwards.
        /// </summary>
        public static void ScaleAround(this Transform target, Transform pivot, Vector3 scale)
        {
            var parent = pivot.parent;
            var pos    = pivot.position;
            pivot.parent  = target;
            target.localScale = scale;
            target.position   += pos - pivot.position;
            pivot.parent = parent;
        }

        /// <summary>
        /// Converts world space positions into local offsets relative to a transform
        /// </summary>
        /// <param name="tr">Origin</param>
        /// <param name="other">Target</param>
        public static Vector3 ToLocalSpace(this Transform tr, Transform other)
        {
            return ToLocalSpace(tr, other.position, true);
        }
        
        /// <summary>
        /// Converts world space positions into local offsets relative to a transform
        /// </summary>
        /// <param name="tr"></param>       Origin
        /// <param name="otherPos"></param> Target
        /// <param name="scale"></param>    Scale always starts from the 0,0,0 corner, which means scale will mess with the results
        public static Vector3 ToLocalSpace(this Transform tr, Vector3 otherPos, bool scale = true)
        {
            // With scale on, the local point is multiplied component-wise by localScale. For
            // example, a point 2 units right of a transform scaled 2 gives local 1, then 2 after
            // scaling.
            var result = tr.InverseTransformPoint(otherPos);
            if (scale)
            {
                result.Scale(tr.localScale);
            }
            return result;
        }
        
        public static Vector3 ToWorldSpace(this Transform tr, Vector3 otherPos, bool scale = true)
        {
            // The same component-wise multiply by localScale is applied to the world-space result.
            var result = tr.TransformPoint(otherPos);
            if (scale)
            {
                result.Scale(tr.localScale);
            }
            return result;
        }
        
        /// <summary>
        /// Unsigned angle between the forward vectors, negated when the cross product's y is
        /// negative, which is when the other faces left around world up.
        /// </summary>
        public static float AngleTo(this Transform tr, Transform other)
        { 
            var absoluteAngle = Vector3.Angle (tr.forward, other.forward); 
            return Vector3.Cross(tr.forward, other.forward).y < 0 ? -absoluteAngle : absoluteAngle; 
        }

        public static float DotTo(this Transform tr, Transform other)
        {
            return Vector3.Dot(tr.forward, other.forward);
        }

        /// <summary>
        /// In play mode children are destroyed at the end of the frame, or at once with immediate;
        /// that path always takes child 0 because each destroy shrinks childCount.
        /// </summary>
        public static void DestroyAllChildren(this Transform tr, bool immediate = false)
        {
            if (Application.isPlaying)
            {
                if (immediate)
                {
                    while (tr.childCount > 0)
                    {
                        Object.DestroyImmediate(tr.GetChild(0).gameObject);
                    }
                    return;
                }

                foreach (Transform child in tr)
                {
                    Object.Destroy(child.gameObject);
                }
                return;
            }
            
#pragma warning disable 0618, CS0618, UNT0009 
            // In edit mode children are first collected into a list, so destroying them does not
            // disturb the iteration over the transform.
            var allChildren = new System.Collections.Generic.List<GameObject>();
            foreach (Transform child in tr)
            {
                allChildren.Add(child.gameObject);
            }
            
            foreach (GameObject child in allChildren)
            {
                Object.DestroyImmediate(child);
            }
#pragma warning restore 0618, CS0618, UNT0009 
        }
        
        //http://answers.unity3d.com/questions/23170/cant-use-transfindchild-for-nested-child-can-i-use.html
        public static Transform FindDeepChild(this Transform aParent, string aName)
        {
            var result = aParent.Find(aName);
            if (result != null)
            {
                return result;
            }
            
            foreach (Transform child in aParent) { 
                result = child.FindDeepChild(aName);
                if (result != null)
                {
                    return result;
                }
            }
            return null;
        }

        /// <summary>
        /// Searches below each ancestor in turn, from the direct parent up to the root, and returns
        /// the first match.
        /// </summary>
        public static Transform FindInParentHierarchy(this Transform target, string aName)
        {
            var parent = target.parent;
            while (parent != null)
            {
                var result = parent.FindDeepChild(aName);
                if (result != null)
                {
                    return result;
                }

                parent = parent.parent;
            }

            return null;
        }

        /// <summary>
        /// Climbs parents until it reaches a transform with none.
        /// </summary>
        public static Transform GetRootParent(this Transform target)
        {
            while (true)
            {
                if (target.parent == null)
                {
                    return target;
                }
                target = target.parent;
            }
        }
    }
}
