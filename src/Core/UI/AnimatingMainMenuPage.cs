/*
 * A menu page that animates in and out: Show activates it and then finishes activating; Hide
 * begins deactivating, and FinishedDeactivatingPage turns it off.
 */
using UnityEngine;

namespace Core.UI
{
    public abstract class AnimatingMainMenuPage : MonoBehaviour, IMainMenuPage
    {
        public void Show()
        {
            gameObject.SetActive(true);
            FinishedActivatingPage();
        }

        public void Hide()
        {
            BeginDeactivatingPage();
        }

        protected abstract void BeginDeactivatingPage();

        protected abstract void FinishedActivatingPage();

        protected void FinishedDeactivatingPage()
        {
            gameObject.SetActive(false);
        }
    }
}
