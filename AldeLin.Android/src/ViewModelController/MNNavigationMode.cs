/*
 * Four navigation modes; New is zero and so the default value.
 */
#region Imports


#endregion Imports

namespace AldeLin.ViewModelController
{
    public enum MNNavigationMode
    {
        New,
        Back,
        Forward,
        Refresh
    }
}
