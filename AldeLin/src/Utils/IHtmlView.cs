/*
 * A view whose Init takes the HTML string it shows.
 */
namespace AldeLin.Utils
{
    public interface IHtmlView : IViewBase
    {
        void Init(string html);
    }
}
