/*
 * Orientation values passed to IToolbarView; None is zero and the default.
 */
#region Imports


#endregion Imports

namespace AldeLin.ViewModelController
{
    public enum MNOrientation
    {
        None,
        Landscape,
        Portrait
    }
}
