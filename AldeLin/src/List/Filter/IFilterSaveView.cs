using System.Collections.Generic;

namespace AldeLin.List.Filter
{
    /// <summary>
    /// Declares the save-filter dialog, which exposes the entered name and the default flag.
    /// </summary>
    public interface IFilterSaveView : IViewBase
    {
        string Name { get; }
        bool IsDefault { get; }
        void Init(string name, bool isDefault, string description);
    }
}
