/*
 * A view contract extending IViewBase, initialised from one HTML string.
 */
#region Imports

using AldeLin.Utils;

#endregion Imports

namespace AldeLin.Utils
{
    public interface IHtmlView : IViewBase
    {
        void Init(string html);
    }
}
