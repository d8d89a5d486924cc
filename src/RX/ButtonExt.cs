using System;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace RX
{
    public static class ButtonExt
    {
        /// <summary>
        /// A press on the button, or a finger sliding onto it while touching the screen (a swipe
        /// across several buttons hits each of them once).
        /// </summary>
        public static IObservable<PointerEventData> ButtonDownsOrEnters(this Button button)
        {
            return button.OnPointerDownAsObservable()
                .Merge(button.OnPointerEnterAsObservable().Where(_ => Input.touchCount > 0));
        }
    }
}
