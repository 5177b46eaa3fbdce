/*
 * Three paging modes; MultiOneVisible is zero and so the default.
 */
namespace AldeLin.Utils
{
    public enum PagingType
    {
        MultiOneVisible,
        MultiMoreVisible,
        Single
    }
}
