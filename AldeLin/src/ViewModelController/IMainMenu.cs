/*
 * Receives a main-menu command together with its MNRect.
 */
namespace AldeLin.ViewModelController
{
    public interface IMainMenu
    {
        void OnMenuCommand(MNRect rect);
    }
}
