/*
 * Shows or hides the page by toggling the assigned Canvas's enabled flag, or, with no canvas, the
 * whole GameObject's active state.
 */
using UnityEngine;
namespace Core.UI
{
    public class SimpleMainMenuPage : MonoBehaviour, IMainMenuPage
    {
        public Canvas canvas;

        public virtual void Hide()
        {
            if (canvas != null)
                canvas.enabled = false;
            else
                gameObject.SetActive(false);
        }

        public virtual void Show()
        {
            if (canvas != null)
                canvas.enabled = true;
            else
                gameObject.SetActive(true);
        }
    }

}
