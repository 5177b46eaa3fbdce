// Stand-in for the Resco.Graphics namespace (Resco MobileForms); 003 names it in using lines only.
namespace Resco.Graphics
{
    internal static class NamespaceHolder
    {
    }
}
