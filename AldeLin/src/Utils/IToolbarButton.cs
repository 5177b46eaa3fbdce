using AldeLin.ViewModelController;

namespace AldeLin.Utils
{
    /// <summary>
    /// Toolbar button holding an MNMenuItem, set through InitItem or SetItem.
    /// </summary>
    public interface IToolbarButton
    {
        MNMenuItem Item { get; }
        void InitItem(MNMenuItem item);
        void SetItem(MNMenuItem item);
    }
}
