/*
 * Button binding: a button keeps one listener, so binding again replaces the old one. The interval
 * form drops clicks that come sooner than the interval after the last accepted one.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Core.Utilities
{
    public static class UIUtils
    {
        public static void BindBtnListener(this Button btn, UnityAction action)
        {
            btn.onClick.RemoveAllListeners();
            btn.onClick.AddListener(action);
        }

        public static void BindBtnListenerWithInterval(this Button btn, float interval, UnityAction action)
        {
            float lastClick = float.NegativeInfinity;
            BindBtnListener(btn, () =>
            {
                if (Time.realtimeSinceStartup - lastClick < interval) return;
                lastClick = Time.realtimeSinceStartup;
                action();
            });
        }
    }
}
