/*
 * Extension helpers for UI. They set TextMeshPro text directly, with defaults or through I2
 * localization, force layout refreshes, and change alpha and button colours. They also guard
 * buttons against repeated taps and compute screen-space rectangles and visibility. The rest are
 * small DOTween helpers for fades, fill tweens and tween settings. SafeAddAsyncListener builds on
 * SafeAddListeners: it disables the button while its callback runs, and a coroutine re-enables it
 * once a check reports done. None of the methods keeps state between calls.
 */
using System;
using System.Collections;
using System.Linq;
using DG.Tweening;
using Fox.UI;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Events = UnityEngine.Events;

namespace Fox.Extensions
{
    public static class UIExtensions
    {
        /// <summary>
        /// value.ToString() throws on null; SetTextOrDefault handles missing values.
        /// </summary>
        public static void SetText(this TextMeshProUGUI text, object value)
        {
            text.text = value.ToString();
        }
        
        /// <summary>
        /// A null or empty value falls back to defaultValue; when that is also empty, the current
        /// text is left unchanged.
        /// </summary>
        public static void SetTextOrDefault(this TextMeshProUGUI text, object value, string defaultValue = null)
        {
            if (value != null && !String.IsNullOrEmpty(value.ToString()))
            {
                text.text = value.ToString();
            } else if (!String.IsNullOrEmpty(defaultValue))
            {
                text.text = defaultValue;
            }
        }
        
        /// <summary>
        /// Same rule with localization keys: the key is translated, else the default key, else
        /// nothing changes.
        /// </summary>
        public static void SetTranslatedOrDefault(this TextMeshProUGUI text, string key, string defaultKey = null)
        {
            if (key != null && !String.IsNullOrEmpty(key))
            {
                text.text = LocalizationManager.GetTranslation(key);
            } else if (!String.IsNullOrEmpty(defaultKey))
            {
                text.text = LocalizationManager.GetTranslation(defaultKey);
            }
        }
        
        public static void SetTextFormat(this TextMeshProUGUI text, string format, params object[] values)
        {
            text.text = string.Format(format, values);
        }
        
        public static void SetTextFormat(this TextMeshPro text, string format, params object[] values)
        {
            text.text = string.Format(format, values);
        }
        
        /// <summary>
        /// Forces a canvas update, then toggles the component off and on so it recalculates its
        /// layout.
        /// </summary>
        public static void ForceRefresh(this ContentSizeFitter fitter)
        {
            Canvas.ForceUpdateCanvases();
            fitter.enabled = false;
            fitter.enabled = true;
        }
        
        public static void ForceRefresh(this LayoutGroup group)
        {
            Canvas.ForceUpdateCanvases();
            group.enabled = false;
            group.enabled = true;
        }
        
        /// <summary>
        /// Color is a struct, so it is copied, changed and written back.
        /// </summary>
        public static void SetAlpha(this Graphic graphic, float alpha)
        {
            var color = graphic.color;
            color.a = alpha;
            graphic.color = color;
        }
        
        public static void SetAlpha(this Material material, float alpha)
        {
            var color = material.color;
            color.a = alpha;
            material.color = color;
        }
        
        /// <summary>
        /// Single-listener form of SafeAddListeners, so any listeners added earlier from code are
        /// removed.
        /// </summary>
        public static void SafeAddListener(this Button button, Events.UnityAction callback)
        {
            button.SafeAddListeners(callback);
        }
        
        /// <summary>
        /// Replaces any listeners and makes sure only the one from the callback parameter is in
        /// this prevents double taps and adding multiple calls
        /// </summary>
        public static void SafeAddAsyncListener(this Button button, Events.UnityAction callback,
            Func<bool> doneCheck = null)
        {
            // The button is made non-interactable before the callback. Without doneCheck it stays
            // disabled; with one, WaitForCallDone enables it again.
            button.SafeAddListener(() =>
            {
                button.interactable = false;
                callback.SafeInvoke();
                if (doneCheck != null)
                {
                    button.StartCoroutine(WaitForCallDone(button, doneCheck));
                }
            });
        }

        /// <summary>
        /// Starts a frame later and checks doneCheck at each end of frame. It leaves the loop once
        /// the check passes or the button is no longer active in the hierarchy, then makes the
        /// button interactable again.
        /// </summary>
        private static IEnumerator WaitForCallDone(Button btn, Func<bool> doneCheck)
        {
            yield return new WaitForEndOfFrame();

            while (!doneCheck())
            {
                yield return new WaitForEndOfFrame();
                if (!btn.gameObject.activeInHierarchy)
                {
                    break;
                }
            }

            btn.interactable = true;
        }

        /// <summary>
        /// Replaces any listeners and makes sure only the ones from the params parameter
        /// </summary>
        public static void SafeAddListeners(this Button button, params Events.UnityAction[] callbacks)
        {
            // Removes only listeners added from code; persistent ones set in the inspector stay.
            // Null callbacks are skipped.
            button.onClick.RemoveAllListeners();

            foreach (var cb in callbacks.Where(cb => cb != null))
            {
                button.onClick.AddListener(cb);
            }
        }

        /// <summary>
        /// Projects the four world corners through the canvas camera and returns their pixel
        /// bounding box. The camera must be set, which an overlay canvas does not do. Because min
        /// starts at the screen size and max at zero, a rect lying wholly past an edge is clamped
        /// to that edge.
        /// </summary>
        public static Rect GetScreenSpacePixelRect(this RectTransform transform, Canvas canvas)
        {
            var worldCorners = new Vector3[4];
            transform.GetWorldCorners(worldCorners);
            var camera = canvas.worldCamera;
            
            float minX = Screen.width;
            float minY = Screen.height;
            float maxX = 0, maxY = 0;
            
            foreach (var worldCorner in worldCorners)
            {
                var screenPoint = camera.WorldToScreenPoint(worldCorner);
                minX = Mathf.Min(minX, screenPoint.x);
                minY = Mathf.Min(minY, screenPoint.y);
                maxX = Mathf.Max(maxX, screenPoint.x);
                maxY = Mathf.Max(maxY, screenPoint.y);
            }
            return new Rect(minX, minY, maxX - minX, maxY - minY);
        }
        
        /// <summary>
        /// Projects four of the box's eight corners, min, max and two that mix them, and returns
        /// their pixel bounding box with the same clamping as above.
        /// </summary>
        public static Rect ToScreenRect(this Bounds bounds, Camera camera)
        {
            var worldCorners = new System.Collections.Generic.List<Vector3>();
            worldCorners.Add(bounds.min);
            worldCorners.Add(bounds.max);
            worldCorners.Add(new Vector3(bounds.min.x, bounds.max.y, bounds.max.z));
            worldCorners.Add(new Vector3(bounds.max.x, bounds.min.y, bounds.max.z));
            
            float minX = Screen.width;
            float minY = Screen.height;
            float maxX = 0, maxY = 0;
            
            foreach (var worldCorner in worldCorners)
            {
                var screenPoint = camera.WorldToScreenPoint(worldCorner);
                minX = Mathf.Min(minX, screenPoint.x);
                minY = Mathf.Min(minY, screenPoint.y);
                maxX = Mathf.Max(maxX, screenPoint.x);
                maxY = Mathf.Max(maxY, screenPoint.y);
            }
            return new Rect(minX, minY, maxX - minX, maxY - minY);
        }
        
        /// <summary>
        /// For converting world space Rect into an Screen Space Rect
        /// </summary>
        public static Rect ToScreenRect(this Rect worldRect, Camera camera)
        {
            var worldCorners = new System.Collections.Generic.List<Vector3>();
            worldCorners.Add(worldRect.min);
            worldCorners.Add(worldRect.max);
            worldCorners.Add(new Vector3(worldRect.min.x, worldRect.max.y));
            worldCorners.Add(new Vector3(worldRect.max.x, worldRect.min.y));
            
            float minX = Screen.width;
            float minY = Screen.height;
            float maxX = 0, maxY = 0;
            
            foreach (var worldCorner in worldCorners)
            {
                var screenPoint = camera.WorldToScreenPoint(worldCorner);
                minX = Mathf.Min(minX, screenPoint.x);
                minY = Mathf.Min(minY, screenPoint.y);
                maxX = Mathf.Max(maxX, screenPoint.x);
                maxY = Mathf.Max(maxY, screenPoint.y);
            }
            return new Rect(minX, minY, maxX - minX, maxY - minY);
        }
        
        /// <summary>
        /// When using World Space Camera Mode accuracy can be off since it's unknown what Scale the UI is on
        /// </summary>
        /// <param name="canvas">Must be reference to the Root canvas, not a Canvas on a child</param>
        public static Rect GetPixelRect(this RectTransform transform, Canvas canvas)
        {
            return RectTransformUtility.PixelAdjustRect(transform, canvas);
        }
        
        /// <summary>
        /// Without a pivot, the default Vector2 (0,0) is used, which is the bottom-left corner.
        /// </summary>
        public static Sprite ToSprite(this Texture2D texture, Vector2? pivot = default)
        {
            return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), pivot.GetValueOrDefault());
        }
        
        /// <summary>
        /// Counts corners whose projected point lies inside the full screen rectangle;
        /// Rect.Contains reads only x and y, so depth is not checked.
        /// </summary>
        private static int CountCornersVisibleFrom(this RectTransform rectTransform, Camera camera)
        {
            Rect screenBounds = new Rect(0f, 0f, Screen.width, Screen.height); // Screen space bounds (assumes camera renders across the entire screen)
            Vector3[] worldCorners = new Vector3[4];
            rectTransform.GetWorldCorners(worldCorners);
            
            var visibleCorners = 0;
            foreach (var corner in worldCorners)
            {
                var screenPoint = camera.WorldToScreenPoint(corner);
                if (screenBounds.Contains(screenPoint))
                {
                    visibleCorners += 1;
                }
            }
            return visibleCorners;
        }
        
        public static bool IsFullyVisibleFrom(this RectTransform rectTransform, Camera camera)
        {
            return CountCornersVisibleFrom(rectTransform, camera) == 4; // True if all 4 corners are visible
        }
        
        public static bool IsVisibleFrom(this RectTransform rectTransform, Camera camera)
        {
            return CountCornersVisibleFrom(rectTransform, camera) > 0; // True if at least one corners is visible
        }

        /// <summary>
        /// Calls each item's selector with a delay and an index. Forward, item i gets baseDelay +
        /// i*spacing and index i+1, because count is incremented before the second argument is
        /// read. For three items with spacing 0.1, the delays are 0, 0.1 and 0.2 and the indices 1,
        /// 2 and 3; inverted, they are 0.3, 0.2 and 0.1 with indices 2, 1 and 0.
        /// </summary>
        public static void AnimateSequence<T>(this System.Collections.Generic.ICollection<T> collection, Func<T, Action<float, int>> selector, float spacing, float baseDelay = 0, bool invert = false)
        {
            var count = invert ? collection.Count : 0;
            foreach (var item in collection)
            {
                if (invert)
                {
                    selector(item)(baseDelay + (count--) * spacing, count);
                    continue;
                }
                selector(item)(baseDelay + (count++) * spacing, count);
            }
        }

        /// <summary>
        /// ColorBlock is a struct, so the whole block is read, changed and assigned back.
        /// </summary>
        public static void SetPressedColor(this Button button, Color color)
        {
            var colors = button.colors;
            colors.pressedColor = color;
            button.colors = colors;
        }
        
        public static void SetNormalColor(this Button button, Color color)
        {
            var colors = button.colors;
            colors.normalColor = color;
            button.colors = colors;
        }
        
        /// <summary>
        /// Returns null when the text already matches. Otherwise it fades out, swaps the text and
        /// fades back in, each half lasting duration; the returned tween covers only the fade-out.
        /// </summary>
        public static Tweener CrossFadeTo(this TextMeshProUGUI text, string newText, float duration = 0.12f)
        {
            if (text.text == newText)
            {
                return null;
            }
            return text.DOFade(0, duration).OnComplete(() =>
            {
                text.text = newText;
                text.DOFade(1, duration);
            });
        }
        
        /// <summary>
        /// Tweens UICircle.FillPercent to an int end value; SetTarget ties the tween to the circle
        /// so DOTween calls by target can find it.
        /// </summary>
        public static Tweener DOFillPercent(this UICircle target, int endValue, float duration)
        {
            return DOTween.To(() => target.FillPercent, x => target.FillPercent = x, endValue, duration).SetTarget(target);
        }
        
        
        /// <summary>
        /// Applies the setup's ease, delay, loop count and loop type to the same tween and returns
        /// it for chaining.
        /// </summary>
        public static Tweener ApplySettings(this Tweener tween, TweenSetup setup)
        {
            tween
                .SetEase(setup.Ease)
                .SetDelay(setup.Delay)
                .SetLoops(setup.LoopCount, setup.Loop);
            return tween;
        }
        
        public static Tweener AddDelay(this Tweener tween, float extraDelay)
        {
            // Adds to the delay the tween already has: 0.2 plus 0.3 gives 0.5.
            tween.SetDelay(tween.Delay() + extraDelay);
            return tween;
        }
    }
}
