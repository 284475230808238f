/*
 * Sets up a main-menu page that has no animation of its own.
 */
namespace Core.UI
{
    public class BasicAnimatingMainMenuPage : AnimatingMainMenuPage
    {
        protected override void BeginDeactivatingPage() {
            FinishedDeactivatingPage();
        }

        protected override void FinishedActivatingPage() {
        }
    }
}
