// Stand-in for Sharpnado.Presentation.Forms' ShadowType: where a tab bar draws its shadow.
namespace Sharpnado.Presentation.Forms
{
    public enum ShadowType
    {
        None,
        Top,
        Bottom
    }
}
