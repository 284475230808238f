/*
 * A page of a menu that can be shown and hidden.
 */
namespace Core.UI
{
    public interface IMainMenuPage
    {
        void Show();
        void Hide();
    }
}
