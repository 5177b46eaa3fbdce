/*
 * Menu contract that receives a menu command together with an MNRect.
 */
#region Imports


#endregion Imports

namespace AldeLin.ViewModelController
{
    public interface IMainMenu
    {
        void OnMenuCommand(MNRect rect);
    }
}
