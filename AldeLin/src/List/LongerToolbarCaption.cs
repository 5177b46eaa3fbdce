/*
 * Toolbar caption lengths, including a value for no support.
 */
namespace AldeLin.List
{
    public enum LongerToolbarCaption
    {
        Short,
        Longer,
        NotSupported
    }
}
