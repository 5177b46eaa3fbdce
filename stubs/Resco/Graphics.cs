// Stand-in for the Resco.Graphics namespace (Resco MobileForms); AldeLin.WinCE names it in using lines only.
namespace Resco.Graphics
{
    internal static class NamespaceHolder
    {
    }
}
