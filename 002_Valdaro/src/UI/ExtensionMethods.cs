/*
 * Helpers that attach pointer callbacks to an EventTrigger and animate integer text labels with
 * DOTween. The counting helpers tween the oldValue parameter itself toward newValue, rewrite the
 * label on every tween update, and call onUpdate only when the integer has changed since the last
 * call, so callers get one callback per shown step instead of one per frame.
 */
using System;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Valdaro.UI
{
    public static class ExtensionMethods
    {
        /// <summary>
        /// Every call adds a new entry, so calling it twice for the same event runs both listeners;
        /// the event data is cast to PointerEventData.
        /// </summary>
        public static void AddListener(this EventTrigger trigger, EventTriggerType eventType, System.Action<PointerEventData> listener)
        {
            var entry = new EventTrigger.Entry();
            entry.eventID = eventType;
            entry.callback.AddListener((data) => { listener((PointerEventData)data); });
            trigger.triggers.Add(entry);
        }

        public static void CountLabelToValue(this TextMeshProUGUI text, int oldValue, int newValue, float duration,
            float delay = 0.0f, bool useCommaFormatting = false, bool resizeBackground = false, string prefix = "", string appendix = "", Action onComplete = null, Action onUpdate = null)
        {
            // The tally is looked up on the label's parent only when resizeBackground is set;
            // otherwise it stays null and no resize happens.
            CoinTally tally = null;
            if (resizeBackground)
            {
                tally = text.transform.parent.GetComponent<CoinTally>();
            }
            // Last value reported through onUpdate; with values 0, 0, 1, 1, 2, 3 over successive
            // updates, onUpdate fires three times, for 1, 2 and 3.
            int currentValue = oldValue;
            if (!useCommaFormatting)
            {
                DOTween.To(() => oldValue,
                        val => oldValue = val, newValue, duration)
                    .OnUpdate(() =>
                    {
                        text.text = $"{prefix}{oldValue}{appendix}";
                        if (tally != null)
                        {
                            tally.UpdateRectSize();
                        }
                        if (currentValue != oldValue)
                        {
                            onUpdate?.Invoke();
                            currentValue = oldValue;
                        }
                    })
                    .SetDelay(delay)
                    .OnComplete(() =>
                    {
                        onComplete?.Invoke();
                    });
            }
            else
            {
                DOTween.To(() => oldValue, val => oldValue = val, newValue, duration).OnUpdate(() =>
                        {
                            // N0 inserts the current culture's group separators, and non-breaking
                            // space separators are turned into commas, so 1234567 shown as "1 234
                            // 567" becomes "1,234,567".
                            var output = oldValue.ToString("N0");
                            output = output.Replace("\u00A0", ",");
                            text.text = prefix + output + appendix;         
                            
                            if (tally != null)
                            {
                                tally.UpdateRectSize();
                            }
                            
                            if (currentValue != oldValue)
                            {
                                onUpdate?.Invoke();
                                currentValue = oldValue;
                            }
                        })
                        .SetDelay(delay)
                        .OnComplete(() =>
                        {
                            onComplete?.Invoke();
                        });
            }           
        }

        public static void CountTimeLabelToValue(this TextMeshProUGUI text, int oldValue, int newValue, float duration,
            float delay = 0.0f, bool useCommaFormatting = false, string prefix = "", string appendix = "", Action onComplete = null, Action onUpdate = null)
        {
            int currentValue = oldValue;
            DOTween.To(() => oldValue,
                    val => oldValue = val, newValue, duration).OnUpdate(() => {
                            // The 00 format pads to at least two digits: 5 shows as "05", while
                            // 123 stays "123".
                            text.text = prefix + oldValue.ToString("00") + appendix;
                            if (currentValue != oldValue)
                            {
                                onUpdate?.Invoke();
                                currentValue = oldValue;
                            }
                        })
                .SetDelay(delay)
                .OnComplete(() =>
                {
                    onComplete?.Invoke();
                });
        }
    }
}
