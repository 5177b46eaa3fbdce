/*
 * View that shows open-source license text, all passed in one Init string.
 */
namespace AldeLin.About
{
    public interface IOpenSourceLicenseView : IViewBase
    {
        void Init(string licenses);
    }
}
