/*
 * Toolbar view contract told of orientation changes through an MNOrientation value.
 */
#region Imports


#endregion Imports

namespace AldeLin.ViewModelController
{
    public interface IToolbarView
    {
        void OnOrientationChanged(MNOrientation orientation);
    }
}
